// Stand-in for the Unity engine (UnityEngine): plain objects, a flat 2D layout of RectTransforms, and a frame loop that
// the host drives. No rendering: GUI keeps the last frame's calls so the host can print what was drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool m_destroyed;
        public string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj) { if (obj != null) EngineLoop.Doomed.Add(obj); }

        // Clones the hierarchy with its components; references to objects inside the original hierarchy are pointed at
        // their clones, the rest (assets, outside objects) are shared.
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            // The clone keeps the source's name here, while Unity adds "(Clone)" to it. Awake is
            // also not called on the cloned behaviours, whereas Unity calls it on the clones of an
            // active object.
            GameObject copy = CloneTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            copy.transform.SetParent(parent, worldPositionStays);
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>(true)) EngineLoop.Register(behaviour);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.m_components)
                if (!(component is Transform)) map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in source.transform) CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every field except delegates and [NonSerialized] ones is copied, private
                    // ones included. Unity copies only serialized fields, meaning public ones or
                    // ones marked [SerializeField].
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    object value = field.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var clone)) value = clone;
                    field.SetValue(to, value);
                }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components) if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here, and no behaviour gets OnEnable or OnDisable, which Unity
        /// sends when an object's active state changes.
        /// </summary>
        public void SetActive(bool value) => m_activeSelf = value;

        internal Component Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        // As the engine does, Awake runs at once.
        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type, true));
            if (component is MonoBehaviour behaviour) EngineLoop.Register(behaviour);
            // Awake runs here even when the object is inactive, unlike Unity, which delays Awake
            // until the object first becomes active.
            EngineLoop.Call(component, "Awake");
            return component;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) found.AddRange(m_components.OfType<T>());
            foreach (Transform child in transform) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition;

        public Transform parent => m_parent;
        public virtual Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + localPosition;
            set => localPosition = m_parent == null ? value : value - m_parent.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
            if (worldPositionStays) position = world;
        }

        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.m_parent) if (t == other) return true;
            return false;
        }

        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    // Plain 2D: no rotation or scale; anchoredPosition places the pivot relative to the anchors in the parent's rect.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;

        public Vector2 size
        {
            get
            {
                if (!(parent is RectTransform p)) return sizeDelta;
                Vector2 ps = p.size;
                return new Vector2(ps.x * (anchorMax.x - anchorMin.x), ps.y * (anchorMax.y - anchorMin.y)) + sizeDelta;
            }
        }

        private Vector2 AnchorPoint()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            Vector2 ps = p.size;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(ps.x * (ax - p.pivot.x), ps.y * (ay - p.pivot.y));
        }

        public override Vector3 localPosition
        {
            get => AnchorPoint() + anchoredPosition;
            set => anchoredPosition = (Vector2)value - AnchorPoint();
        }

        // Bottom-left, top-left, top-right, bottom-right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector2 min = (Vector2)position - new Vector2(pivot.x * size.x, pivot.y * size.y), max = min + size;
            corners[0] = min;
            corners[1] = new Vector2(min.x, max.y);
            corners[2] = max;
            corners[3] = new Vector2(max.x, min.y);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour { }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public float scaleFactor = 1f;
        public Camera worldCamera;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent) root = t.gameObject.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }

    public static class RectTransformUtility
    {
        // Overlay canvases: world space is screen pixels.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and no rotation or scale is undone, and the result is always
            // true. For non-overlay canvases Unity projects through the camera, and it returns
            // false when the point cannot reach the rect's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed here, while Unity reports the actual window or display resolution.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>
        /// This reads the stopwatch on every access, so it advances within a frame. Unity's
        /// unscaledTime stays fixed for the whole frame.
        /// </summary>
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    // The host's side of the engine (stand-in only): it sets the input state and runs frames.
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Object> Doomed = new List<Object>();

        internal static void Register(MonoBehaviour behaviour) { if (!Behaviours.Contains(behaviour)) Behaviours.Add(behaviour); }

        internal static void Call(object target, string method) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);

        public static void RunFrame()
        {
            // Each enabled, active behaviour gets one Update, one LateUpdate and one OnGUI call
            // here, and Start is never called. Unity calls Start before a behaviour's first Update
            // and calls OnGUI once per GUI event, often several times a frame.
            foreach (var step in new[] { "Update", "LateUpdate" }) Each(step);
            GUI.Drawn.Clear();
            Each("OnGUI");
            Input.EndFrame();
            while (Doomed.Count > 0)
            {
                var doomed = Doomed.ToList();
                Doomed.Clear();
                foreach (var obj in doomed) Kill(obj);
            }
        }

        private static void Each(string step)
        {
            foreach (var behaviour in Behaviours.ToList())
                if (behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy) Call(behaviour, step);
        }

        // Destroys every object at once, as quitting does.
        public static void Quit()
        {
            foreach (var behaviour in Behaviours.ToList()) Kill(behaviour.gameObject);
            Behaviours.Clear();
            Doomed.Clear();
        }

        private static void Kill(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) Kill(child.gameObject);
                foreach (var component in go.m_components.ToList()) Kill(component);
                go.transform.SetParent(null, false);
                go.m_destroyed = true;
                return;
            }
            if (obj is Component component2)
            {
                if (component2 is MonoBehaviour behaviour) { Call(behaviour, "OnDestroy"); Behaviours.Remove(behaviour); }
                component2.gameObject.m_components.Remove(component2);
            }
            obj.m_destroyed = true;
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Before = new HashSet<KeyCode>();
        public static Vector2 mouseDelta { get; private set; }

        public static void SetKey(KeyCode key, bool down) { if (down) Held.Add(key); else Held.Remove(key); }
        public static void MoveMouse(Vector2 delta) => mouseDelta += delta;

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !Before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Held.Contains(key) && Before.Contains(key);

        internal static void EndFrame()
        {
            Before.Clear();
            Before.UnionWith(Held);
            mouseDelta = Vector2.zero;
        }
    }

    public enum KeyCode
    {
        /// <summary>
        /// These members are numbered in order from zero and cover only some keys. Unity's KeyCode
        /// has many more keys, with fixed values that are not consecutive.
        /// </summary>
        None, Backspace, Tab, Return, Escape, Space,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        Mouse0, Mouse1, Mouse2, Mouse3, Mouse4,
    }
}
