/*
 * Stand-in for the game engine (UnityEngine): objects, components, transforms, coroutines and the
 * few static services the plug-in reads, with only the members that the plug-in, the stand-in game
 * and the example host call. Engine.RunFrame is the stand-in's own: it plays the engine's frame loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool destroyed;
        /// <summary>
        /// As in the engine, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b) => (a is null || a.destroyed) && (b is null || b.destroyed) || ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Destroys at once: a GameObject's components first, each behaviour getting OnDestroy while
        /// its children still exist, then its children.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target is GameObject gameObject)
            {
                Transform node = gameObject.transform;
                foreach (Component component in gameObject.components.Where(component => component != node).ToArray()) Destroy(component);
                foreach (Transform child in node.children.ToArray()) Destroy(child.gameObject);
                node.SetParent(null, false);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
                if (component is MonoBehaviour behaviour) { behaviour.Send("OnDestroy"); MonoBehaviour.live.Remove(behaviour); }
            }
            target.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        private bool active = true;
        public string name;
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components.Where(type => type != typeof(RectTransform))) AddComponent(type);
        }
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// As in the engine, deactivating stops the coroutines of each behaviour it hides and sends
        /// that behaviour OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            MonoBehaviour[] hidden = value ? Array.Empty<MonoBehaviour>() : transform.GetComponentsInChildren<MonoBehaviour>().Where(behaviour => behaviour.isActiveAndEnabled).ToArray();
            active = value;
            // Reactivating sends no OnEnable and restarts nothing, unlike Unity, which sends
            // OnEnable to each behaviour that becomes active again.
            foreach (MonoBehaviour behaviour in hidden) { behaviour.routines.Clear(); behaviour.Send("OnDisable"); }
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        private Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        /// <summary>
        /// This object and its descendants, depth first; inactive objects are skipped unless asked for.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => Walk(transform).Where(node => includeInactive || node.gameObject.activeInHierarchy).SelectMany(node => node.gameObject.components.OfType<T>()).ToArray();
        private static IEnumerable<Transform> Walk(Transform node) => node.children.SelectMany(Walk).Prepend(node);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> live = new();
        internal readonly List<Routine> routines = new();
        public MonoBehaviour() => live.Add(this);
        internal void Send(string message) => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        /// <summary>
        /// The coroutine starts even on an inactive object, unlike Unity, which refuses and logs an
        /// error. It also returns nothing where Unity returns a Coroutine.
        /// </summary>
        public void StartCoroutine(string methodName) => Start(methodName, (IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
        /// <summary>
        /// As in the engine, a stopped enumerator is dropped without being disposed, so its finally
        /// blocks don't run.
        /// </summary>
        public void StopCoroutine(string methodName) => routines.RemoveAll(routine => routine.name == methodName);
        private void Start(string name, IEnumerator routine)
        {
            var entry = new Routine { name = name };
            entry.stack.Push(routine);
            routines.Add(entry);
            if (!Step(entry)) routines.Remove(entry);
        }
        internal void Resume()
        {
            foreach (Routine routine in routines.ToArray()) if (routines.Contains(routine) && !Step(routine)) routines.Remove(routine);
        }
        /// <summary>
        /// Runs a coroutine to its next pause. A yielded IEnumerator runs to its end first, and a
        /// WaitForSecondsRealtime holds it until the real-time clock passes. False once it has ended.
        /// </summary>
        private static bool Step(Routine routine)
        {
            while (routine.stack.Count > 0)
            {
                if (Time.realtimeSinceStartup < routine.resumeAt) return true;
                IEnumerator top = routine.stack.Peek();
                if (!top.MoveNext()) { routine.stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) routine.stack.Push(inner);
                else if (top.Current is WaitForSecondsRealtime wait) { routine.resumeAt = Time.realtimeSinceStartup + wait.seconds; return true; }
                else return true;
            }
            return false;
        }
        internal sealed class Routine
        {
            internal string name;
            internal readonly Stack<IEnumerator> stack = new();
            internal float resumeAt;
        }
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    public static class Engine
    {
        /// <summary>
        /// One frame: the frame count and the real-time clock advance, coroutines resume, then
        /// LateUpdate runs on every active, enabled behaviour.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.frameCount++;
            Time.realtimeSinceStartup += seconds;
            foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray()) if (behaviour != null && behaviour.gameObject.activeInHierarchy) behaviour.Resume();
            foreach (MonoBehaviour behaviour in MonoBehaviour.live.ToArray()) if (behaviour != null && behaviour.isActiveAndEnabled) behaviour.Send("LateUpdate");
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new(1, 1, 1);
        public Transform parent => parentTransform;
        /// <summary>
        /// Keeps the local values, as the engine does when worldPositionStays is false.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }
        public void SetAsLastSibling() => SetParent(parentTransform, false);
        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, vector);
            return parentTransform == null ? local : parentTransform.TransformVector(local);
        }
        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }
        public Vector3 InverseTransformVector(Vector3 vector) => Unscale(Quaternion.Inverse(localRotation) * (parentTransform == null ? vector : parentTransform.InverseTransformVector(vector)));
        public Vector3 InverseTransformPoint(Vector3 point) => Unscale(Quaternion.Inverse(localRotation) * ((parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPosition));
        private Vector3 Unscale(Vector3 vector) => new(vector.x / localScale.x, vector.y / localScale.y, vector.z / localScale.z);
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// Setting anchoredPosition moves nothing in this stub; only localPosition places an
        /// object. In Unity, anchoredPosition drives the local position.
        /// </summary>
        public Vector2 anchorMin = new(.5f, .5f), anchorMax = new(.5f, .5f), pivot = new(.5f, .5f), anchoredPosition, sizeDelta;
        /// <summary>
        /// The size is sizeDelta plus the part of the parent's size between the anchors, placed
        /// around the pivot.
        /// </summary>
        public Rect rect
        {
            get
            {
                Rect outer = parent is RectTransform area ? area.rect : default;
                float width = sizeDelta.x + outer.width * (anchorMax.x - anchorMin.x), height = sizeDelta.y + outer.height * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool blocksRaycasts = true, interactable = true;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => default;
        public static implicit operator Vector3(Vector2 vector) => new(vector.x, vector.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 right => new(1, 0, 0);
        public static Vector3 up => new(0, 1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 operator *(Vector3 vector, float factor) => new(vector.x * factor, vector.y * factor, vector.z * factor);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion Inverse(Quaternion rotation) => new(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        public static Vector3 operator *(Quaternion rotation, Vector3 vector)
        {
            var axis = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 twice = Vector3.Cross(axis, vector) * 2;
            return vector + twice * rotation.w + Vector3.Cross(axis, twice);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 center => new(x + width / 2, y + height / 2);
        public float xMax => x + width;
    }

    public struct Color
    {
        public float r, g, b;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// This clock only advances in Engine.RunFrame, unlike Unity, which reads real elapsed
        /// time.
        /// </summary>
        internal static float realtimeSinceStartup;
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed numbers, unlike Unity, which reports the actual screen size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public static class Application
    {
        /// <summary>
        /// This is a fixed string, unlike Unity, which returns the project's version.
        /// </summary>
        public static string version => "1.0";
    }

    public static class GUIUtility
    {
        /// <summary>
        /// This is a plain field that never touches the system clipboard, unlike Unity.
        /// </summary>
        public static string systemCopyBuffer;
    }
}

namespace UnityEngine.Events
{
    public sealed class UnityEvent
    {
        private Action listeners;
        public void AddListener(Action call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}
