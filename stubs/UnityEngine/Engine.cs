// Stand-in for the Unity player's frame loop, messages, coroutines, cloning and scene loading (Unity engine, not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    // Not Unity API: the host and the tests drive the engine through this class.
    public static class Engine
    {
        /// <summary>
        /// FrameStep is the fixed deltaTime of every Step here, so Time.deltaTime never varies,
        /// unlike Unity, where it follows the real length of each frame.
        /// </summary>
        public static float FrameStep = 1f / 30f;
        public static bool Quit;
        public static bool BuildingScene { get; private set; }
        public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed).ToList();

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        internal static double time, levelStart;
        internal static float delta;
        static int frame;
        static bool inFrame;
        static string pendingScene;

        public static void Step()
        {
            inFrame = true;
            frame++;
            delta = FrameStep;
            time += FrameStep;
            foreach (Component c in components.ToArray())
                if (!c.started && c.awoken && Live(c) && !Doomed(c))
                {
                    c.started = true;
                    if (Send(c, "Start") is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
            foreach (Component c in components.ToArray())
                if (c.started && Live(c)) Send(c, "Update");
            RunCoroutines();
            foreach (Component c in components.ToArray())
                if (c.started && Live(c)) Send(c, "LateUpdate");
            for (int i = 0; i < destroyQueue.Count; i++)
                if (destroyQueue[i].at <= time + 1e-6)
                {
                    Object o = destroyQueue[i].obj;
                    destroyQueue.RemoveAt(i--);
                    DestroyNow(o);
                }
            inFrame = false;
            if (pendingScene == null) return;
            string scene = pendingScene;
            pendingScene = null;
            LoadScene(scene);
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f && !Quit; t += FrameStep) Step();
        }

        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.tr._parent == null) DestroyNow(go);
            objects.Clear();
            components.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            time = levelStart = 0;
            delta = 0;
            frame = 0;
            inFrame = BuildingScene = Quit = false;
            pendingScene = null;
            PlayerPrefs.Forget();
        }

        // Destroyed this frame (e.g. a duplicate singleton in its Awake): it gets no Start, as in Unity.
        static bool Doomed(Component c)
        {
            foreach (var d in destroyQueue)
                if (d.at <= time + 1e-6)
                    for (Transform t = c.transform; t != null; t = t._parent)
                        if (ReferenceEquals(d.obj, c) || ReferenceEquals(d.obj, t.go)) return true;
            return false;
        }

        static bool Live(Component c) => !c.destroyed && (!(c is Behaviour b) || b.enabled) && c.go.activeInHierarchy;

        // ---- messages: the most-derived declaration of the name, public or private ----
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static object Send(Component c, string message, params object[] args)
        {
            Type type = c.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo m))
            {
                Type[] sig = args.Select(a => a.GetType()).ToArray();
                for (Type t = type; m == null && t != typeof(Component) && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, sig, null);
                messages[(type, message)] = m;
            }
            if (m == null) return null;
            try
            {
                return m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        public static void SendApplicationPause(bool pause)
        {
            foreach (Component c in components.ToArray())
                if (c.awoken && Live(c)) Send(c, "OnApplicationPause", pause);
        }

        // ---- activation ----
        internal static void Activate(Component c)
        {
            if (!c.awoken)
            {
                if (BuildingScene) return;
                c.awoken = true;
                Send(c, "Awake");
            }
            if (!c.enabledCalled && Live(c))
            {
                c.enabledCalled = true;
                Send(c, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Send(c, "OnDisable");
        }

        internal static void ActivityChanged(GameObject go, bool wasActive)
        {
            if (go.activeInHierarchy == wasActive) return;
            if (wasActive) DeactivateTree(go);
            else ActivateTree(go);
        }

        static void ActivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (!c.destroyed && go.activeInHierarchy) Activate(c);
            foreach (Transform t in go.tr.children.ToArray())
                if (t.go.active) ActivateTree(t.go);
        }

        static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Deactivate(c);
                foreach (Coroutine co in coroutines)
                    if (ReferenceEquals(co.owner, c)) co.done = true;
            }
            foreach (Transform t in go.tr.children.ToArray())
                if (t.go.active) DeactivateTree(t.go);
        }

        // Unity's serializer leaves serialized list, array and string fields empty, not null.
        internal static void SetSerializerDefaults(Component c)
        {
            foreach (FieldInfo f in Fields(c.GetType()))
            {
                if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.GetValue(c) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(c, "");
                else if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(t));
            }
        }

        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Instance fields declared below Component (the engine's own bookkeeping excluded).
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] fs)) return fs;
            var list = new List<FieldInfo>();
            for (Type t = type; t != typeof(Component) && t != typeof(Transform) && t != null; t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
            return fieldCache[type] = list.ToArray();
        }

        // ---- coroutines ----
        internal static void Advance(Coroutine co)
        {
            co.lastFrame = frame;
            while (!co.done)
            {
                if (co.stack.Count == 0)
                {
                    co.done = true;
                    foreach (Coroutine w in coroutines.ToArray())
                        if (w.waitFor == co && !w.done && !w.owner.destroyed && w.owner.go.activeInHierarchy)
                        {
                            w.waitFor = null;
                            Advance(w);
                        }
                    return;
                }
                IEnumerator e = co.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                switch (e.Current)
                {
                    case WaitForSeconds w:
                        co.waitUntil = time + w.seconds - 1e-6;
                        return;
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.done) continue;
                        co.waitFor = other;
                        return;
                    // Any other yielded value, null included, resumes on the next Step; Unity's
                    // WaitForEndOfFrame, if yielded here, would likewise wait a whole Step instead
                    // of resuming later in the same frame.
                    default:
                        return;
                }
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if (co.lastFrame == frame || time < co.waitUntil) continue;
                if (co.waitFor != null)
                {
                    if (!co.waitFor.done) continue;
                    co.waitFor = null;
                }
                Advance(co);
            }
            coroutines.RemoveAll(co => co.done);
        }

        // ---- destruction ----
        internal static void Destroy(Object obj, float t)
        {
            if (obj != null) destroyQueue.Add((obj, t > 0 ? time + t : double.MinValue));
        }

        internal static void DestroyNow(Object obj)
        {
            // Passing a Transform does nothing here, while Unity logs an error that a Transform
            // component cannot be destroyed and the GameObject should be destroyed instead.
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) DeactivateTree(go);
                DestroyTree(go);
                go.tr._parent?.children.Remove(go.tr);
            }
            else if (obj is Component c && !(c is Transform))
            {
                Deactivate(c);
                if (c.awoken) Send(c, "OnDestroy");
                c.go.components.Remove(c);
                components.Remove(c);
                c.destroyed = true;
            }
            else if (!(obj is Transform)) obj.destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
                components.Remove(c);
            }
            foreach (Transform t in go.tr.children.ToArray()) DestroyTree(t.go);
            go.destroyed = true;
            objects.Remove(go);
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, Action<Transform> place = null)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                Object o = original.CloneShallow();
                o.name = original.name + "(Clone)";
                return o;
            }
            GameObject src = original as GameObject ?? ((Component)original).go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(src, map);
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
                if (!(c is Transform))
                    foreach (FieldInfo f in Fields(c.GetType()))
                    {
                        // Every instance field declared below Component is carried over by the
                        // shallow copy and then remapped, private, non-serialized and delegate
                        // fields included, unlike Unity's Instantiate, which copies only
                        // serialized fields and leaves the rest at the values the new instance
                        // starts with.
                        object v = f.GetValue(c), nv = Remap(v, map);
                        if (!ReferenceEquals(v, nv)) f.SetValue(c, nv);
                    }
            root.name = src.name + "(Clone)";
            if (parent != null)
            {
                root.tr._parent = parent;
                parent.children.Add(root.tr);
            }
            place?.Invoke(root.tr);
            if (root.activeInHierarchy) ActivateTree(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = (GameObject)src.CloneShallow();
            g.dontDestroy = false;
            g.components = new List<Component>();
            map[src] = g;
            objects.Add(g);
            foreach (Component c in src.components)
            {
                var k = (Component)c.CloneShallow();
                k.go = g;
                k.awoken = k.started = k.enabledCalled = false;
                g.components.Add(k);
                map[c] = k;
                if (k is Transform t)
                {
                    g.tr = t;
                    t._parent = null;
                    t.children = new List<Transform>();
                }
                else components.Add(k);
            }
            foreach (Transform child in src.tr.children)
            {
                Transform t = CloneTree(child.go, map).tr;
                t._parent = g.tr;
                g.tr.children.Add(t);
            }
            return g;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o:
                    return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    var arr = (Array)a.Clone();
                    if (!a.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when l.GetType().IsGenericType && l.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(l.GetType());
                    foreach (object e in l) list.Add(Remap(e, map));
                    return list;
                case UnityEventBase ev:
                    return ev.CloneRemapped(d => Remap(d, map));
                case Delegate d when d.Target is Object t && map.ContainsKey(t):
                    return Delegate.CreateDelegate(d.GetType(), map[t], d.Method);
                default:
                    return v;
            }
        }

        // ---- scenes ----
        internal static void LoadScene(string name)
        {
            // A call made outside Step loads the scene at once and one made inside a frame waits
            // only until the end of that Step, whereas Unity's SceneManager.LoadScene never loads
            // within the calling frame.
            if (inFrame)
            {
                pendingScene = name;
                return;
            }
            // Scenes are built by code here: the static parameterless Build of a type named
            // Scenes.<name>Scene creates the objects, where Unity reads a scene added to the
            // build.
            Type scene = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("Scenes." + name + "Scene")).FirstOrDefault(t => t != null);
            MethodInfo build = scene?.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null);
            if (build == null)
            {
                Debug.Log($"Scene '{name}' is not built yet");
                return;
            }
            foreach (GameObject go in objects.ToArray())
                if (go.tr._parent == null && !go.dontDestroy) DestroyNow(go);
            levelStart = time;
            inFrame = BuildingScene = true;
            try
            {
                build.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            finally
            {
                BuildingScene = false;
            }
            foreach (Component c in components.ToArray())
                if (!c.awoken && !c.destroyed && c.go.activeInHierarchy) Activate(c);
            inFrame = false;
        }
    }
}
