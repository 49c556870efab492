// Stand-in for smaller UnityEngine types: yield instructions, assets, camera, canvas, curves, input enums (Unity engine, not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal double waitUntil;
        internal Coroutine waitFor;
        internal bool done;
        internal int lastFrame = -1;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;

        public static Camera main =>
            Engine.components.OfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.activeInHierarchy);

        /// <summary>
        /// Neither method projects, unlike Unity: screen x and y become world x and y, the ray
        /// starts at the camera's z and points along +z, and ScreenToWorldPoint adds the given z to
        /// the camera's z.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, pos.y, transform.position.z), Vector3.forward);
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, transform.position.z + position.z);
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Returns the point's x and y unchanged and ignores the camera, unlike Unity.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }

    public sealed class Canvas : Behaviour { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float s = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, s, s), new Keyframe(timeEnd, valueEnd, s, s));
        }

        // Cubic Hermite between the keys around time, clamped to the first and last key.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (time > b.time) continue;
                float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent
                    + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Always opaque white; Unity blends the gradient's color keys.
        /// </summary>
        public Color Evaluate(float time) => new Color(1, 1, 1, 1);
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color color) =>
            $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";
        static int Byte(float f) => Mathf.RoundToInt(Mathf.Clamp01(f) * 255);
    }

    public enum KeyCode { Escape = 27, Space = 32, D = 100 }
    public enum TouchPhase { Began = 0 }
    public enum DeviceOrientation { Unknown = 0, FaceUp = 5, FaceDown = 6 }
    public enum Space { World = 0 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }
}
