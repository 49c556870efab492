// Stand-in for UnityEngine.Events (Unity engine, not available here).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<Delegate> calls = new List<Delegate>();

        /// <summary>
        /// Clears every listener here; Unity's RemoveAllListeners removes only listeners added at
        /// runtime and keeps persistent ones set in the Inspector.
        /// </summary>
        public void RemoveAllListeners() => calls.Clear();

        // Instantiate: the clone gets its own listener list, targets inside the clone remapped.
        internal UnityEventBase CloneRemapped(Func<object, object> remap)
        {
            var e = (UnityEventBase)MemberwiseClone();
            e.calls = calls.Select(d => (Delegate)remap(d)).ToList();
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke()
        {
            foreach (UnityAction a in calls.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in calls.ToArray()) a(arg0);
        }
    }
}
