// Stand-in for UnityEngine (Unity engine core): GameObject with components, active state, tags, layers and lifecycle messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list whose first entry is its Transform. AddComponent
    /// creates components by reflection, sets Component.pendingOwner so the constructor sees its
    /// owner, and adds the types named by RequireComponent. SetActive and DestroyNow walk the
    /// hierarchy through RefreshHierarchy, so each component's RefreshState sends Awake, OnEnable
    /// and OnDisable. Objects that are not templates go into a static live list, which Find and the
    /// tag searches scan.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static int suspendMessages;
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true, dontDestroyOnLoad, isTemplate;
        internal Scene sceneValue;
        Transform transformValue;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isTemplate = Resources.buildingTemplate;
            if (!isTemplate) { live.Add(this); sceneValue = SceneManager.GetActiveScene(); }
            transformValue = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transformValue.gameObjectValue = this;
            this.components.Add(transformValue);
            foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform => transformValue;
        public GameObject gameObject => this;
        public Scene scene => dontDestroyOnLoad ? SceneManager.dontDestroyScene : sceneValue;
        /// <summary>
        /// Any string is stored as the tag, and null or empty becomes "Untagged"; Unity reports an
        /// error when a tag is not defined in the project.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        public int layer { get; set; }
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && (transformValue.parent == null || transformValue.parent.gameObject.activeInHierarchy);
        public bool isStatic { get; set; }
        public bool CompareTag(string tag) => tagValue == tag;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            activeSelfValue = value;
            RefreshHierarchy();
        }

        // Brings every component of this object and its children to the state its activity asks for (Awake/OnEnable/OnDisable).
        internal void RefreshHierarchy()
        {
            if (destroyed) return;
            foreach (var c in components.ToArray()) c.RefreshState();
            foreach (var child in transformValue.children.ToArray()) child.gameObject.RefreshHierarchy();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = AddComponentInternal(componentType);
            c?.RefreshState();
            return c;
        }

        internal Component AddComponentInternal(Type type)
        {
            if (type == typeof(Transform)) return null;
            if (type == typeof(RectTransform))
            {
                if (transformValue is RectTransform) return null;
                var rt = new RectTransform();
                rt.gameObjectValue = this;
                rt.TakeOver(transformValue);
                components[0] = transformValue = rt;
                return rt;
            }
            if (type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) throw new ArgumentException("AddComponent: " + type + " is not a concrete Component");
            Component.pendingOwner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            finally { Component.pendingOwner = null; }
            c.gameObjectValue = this;
            components.Add(c);
            if (!isTemplate) PlayerLoopRunner.Register(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && GetComponent(rt) == null) AddComponent(rt);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t) return t; return default; }
        public Component GetComponent(Type type) { foreach (var c in components) if (type.IsInstanceOfType(c)) return c; return null; }
        public Component GetComponent(string type) { foreach (var c in components) if (c.GetType().Name == type) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); foreach (var c in components) if (c is T t) results.Add(t); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); foreach (var c in components) if (type.IsInstanceOfType(c)) l.Add(c); return l.ToArray(); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectInChildren(l, includeInactive, true); return l.Count > 0 ? l[0] : default; }
        public Component GetComponentInChildren(Type type, bool includeInactive = false) { foreach (var c in GetComponentsInChildren<Component>(includeInactive)) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectInChildren(l, includeInactive, false); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); CollectInChildren(results, includeInactive, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => Array.FindAll(GetComponentsInChildren<Component>(includeInactive), type.IsInstanceOfType);

        // The object called on is always searched (as Unity's); its children only when active, unless includeInactive.
        bool CollectInChildren<T>(List<T> results, bool includeInactive, bool first, bool self = true)
        {
            if (!self && !includeInactive && !activeInHierarchy) return false;
            foreach (var c in components) if (c is T t) { results.Add(t); if (first) return true; }
            foreach (var child in transformValue.children)
                if (child.gameObject.CollectInChildren(results, includeInactive, first, false) && first) return true;
            return false;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) { var a = GetComponentsInParent<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
        public Component GetComponentInParent(Type type, bool includeInactive = false) { foreach (var c in GetComponentsInParent<Component>(includeInactive)) if (type.IsInstanceOfType(c)) return c; return null; }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            for (var t = transformValue; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components) if (c is T x) l.Add(x);
            return l.ToArray();
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in components.ToArray()) if (c is MonoBehaviour && !c.destroyed) any |= c.Message(methodName, value, true);
            if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        { for (var t = transformValue; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        { SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver); foreach (var child in transformValue.children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, options); }

        public static GameObject Find(string name)
        {
            foreach (var go in live.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (name.Contains("/"))
                {
                    if (go.transform.parent == null)
                    {
                        var p = name.TrimStart('/');
                        int i = p.IndexOf('/');
                        if (p.Substring(0, i) == go.name && go.transform.Find(p.Substring(i + 1)) is Transform t && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                else if (go.name == name) return go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// An undefined tag simply yields null here, and an empty array below, whereas Unity throws
        /// a UnityException for a tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) { foreach (var go in live) if (!go.destroyed && go.activeInHierarchy && go.tagValue == tag) return go; return null; }
        public static GameObject[] FindGameObjectsWithTag(string tag) => live.FindAll(go => !go.destroyed && go.activeInHierarchy && go.tagValue == tag).ToArray();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            foreach (var n in new[] { "UnityEngine.MeshFilter", "UnityEngine.MeshRenderer", type == PrimitiveType.Sphere ? "UnityEngine.SphereCollider" : type == PrimitiveType.Capsule ? "UnityEngine.CapsuleCollider" : "UnityEngine.BoxCollider" })
                if (typeof(Object).Assembly.GetType(n) is Type t) go.AddComponent(t);
            return go;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = false;
            if (wasActive) RefreshHierarchy();
            foreach (var child in transformValue.children.ToArray()) child.gameObject.DestroyNow();
            for (int i = components.Count - 1; i >= 1; i--) components[i].DestroyNow();
            transformValue.SetParentRaw(null);
            PlayerLoopRunner.compactNeeded = true;
            transformValue.destroyed = true;
            destroyed = true;
        }
    }
}
