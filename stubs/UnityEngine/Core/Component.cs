// Stand-in for UnityEngine (Unity engine core): Component, Behaviour, MonoBehaviour (messages, coroutines, Invoke) and ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Sends Unity-style lifecycle messages to components by reflection. RefreshState sends Awake
    /// once, when the owner is first active, then OnEnable or OnDisable as active-and-enabled
    /// flips. DestroyNow sends OnDisable and OnDestroy, then detaches the component. Message finds
    /// methods through a per-type cache, logs exceptions and starts any returned IEnumerator as a
    /// coroutine. Component lookups and messages forward to the owning GameObject. The constructor
    /// gets that owner from the thread-static pendingOwner field, which AddComponent sets.
    /// MonoBehaviour hands coroutines and Invoke calls to PlayerLoopRunner. ScriptableObject sends
    /// Awake and OnEnable on creation and keeps instances in a live list.
    /// </summary>
    public class Component : Object
    {
        [ThreadStatic] internal static GameObject pendingOwner;
        internal GameObject gameObjectValue;
        internal bool awoken, enableCalled;

        protected Component() { gameObjectValue = pendingOwner; }

        public GameObject gameObject => gameObjectValue;
        public Transform transform => gameObjectValue?.transform;
        public string tag { get => gameObjectValue.tag; set => gameObjectValue.tag = value; }
        internal override string GetName() => gameObjectValue != null ? gameObjectValue.name : base.GetName();
        internal override void SetName(string value) { if (gameObjectValue != null) gameObjectValue.name = value; else base.SetName(value); }
        public bool CompareTag(string tag) => gameObjectValue.CompareTag(tag);

        public T GetComponent<T>() => gameObjectValue.GetComponent<T>();
        public Component GetComponent(Type type) => gameObjectValue.GetComponent(type);
        public Component GetComponent(string type) => gameObjectValue.GetComponent(type);
        public bool TryGetComponent<T>(out T component) => gameObjectValue.TryGetComponent(out component);
        public bool TryGetComponent(Type type, out Component component) => gameObjectValue.TryGetComponent(type, out component);
        public T[] GetComponents<T>() => gameObjectValue.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObjectValue.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObjectValue.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObjectValue.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false) => gameObjectValue.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObjectValue.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObjectValue.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObjectValue.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObjectValue.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObjectValue.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => gameObjectValue.GetComponentInParent<T>(includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false) => gameObjectValue.GetComponentInParent(type, includeInactive);
        public T[] GetComponentsInParent<T>() => gameObjectValue.GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObjectValue.GetComponentsInParent<T>(includeInactive);
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObjectValue.SendMessage(methodName, value, options);
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObjectValue.SendMessageUpwards(methodName, value, options);
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) => gameObjectValue.BroadcastMessage(methodName, value, options);

        // Hook for engine stand-ins (same assembly): called on the clone after Instantiate copied the fields.
        internal virtual void OnCloned(Component source) { }
        internal virtual bool EnabledForMessages => true;
        internal bool ActiveForMessages => !destroyed && gameObjectValue != null && !gameObjectValue.destroyed && !gameObjectValue.isTemplate && GameObject.suspendMessages == 0 && gameObjectValue.activeInHierarchy;

        // Awake the first time the object is active, then OnEnable/OnDisable as (active && enabled) changes.
        internal void RefreshState()
        {
            bool active = ActiveForMessages;
            if (this is MonoBehaviour mb && gameObjectValue != null && !gameObjectValue.activeInHierarchy) PlayerLoopRunner.StopAll(mb);
            if (active && !awoken) { awoken = true; Message("Awake"); if (destroyed) return; active = ActiveForMessages; }
            bool on = active && EnabledForMessages;
            if (on == enableCalled || (!on && !awoken)) return;
            enableCalled = on;
            Message(on ? "OnEnable" : "OnDisable");
        }

        internal override void DestroyNow()
        {
            if (destroyed || this is Transform) return;
            if (enableCalled) { enableCalled = false; Message("OnDisable"); }
            if (awoken) Message("OnDestroy");
            if (this is MonoBehaviour mb) PlayerLoopRunner.StopAll(mb);
            gameObjectValue?.components.Remove(this);
            destroyed = true;
            PlayerLoopRunner.compactNeeded = true;
        }

        // ---------- messages by reflection, like Unity (private and inherited methods too) ----------
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
        internal static MethodInfo[] FindMethods(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var ms)) return ms;
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !list.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition() || SameSignature(x, m)))
                            list.Add(m);
                list.Sort((a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
                return methodCache[(type, name)] = list.ToArray();
            }
        }
        static bool SameSignature(MethodInfo a, MethodInfo b)
        {
            var pa = a.GetParameters(); var pb = b.GetParameters();
            return pa.Length == pb.Length && (pa.Length == 0 || pa[0].ParameterType == pb[0].ParameterType);
        }
        internal static bool HasMethod(Type type, string name) => FindMethods(type, name).Length > 0;

        // Calls the message; a method returning IEnumerator is started as a coroutine. Exceptions are logged, as Unity does.
        internal bool Message(string name, object arg = null, bool withArg = false)
        {
            foreach (var m in FindMethods(GetType(), name))
            {
                var ps = m.GetParameters();
                object[] args;
                if (ps.Length == 0) args = null;
                else if (withArg && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) args = new[] { arg };
                else continue;
                try
                {
                    var r = m.Invoke(this, args);
                    if (r is IEnumerator e && this is MonoBehaviour mb) mb.StartCoroutine(e);
                }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
                return true;
            }
            return false;
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set { if (enabledValue == value) return; enabledValue = value; RefreshState(); }
        }
        public bool isActiveAndEnabled => enabledValue && ActiveForMessages;
        internal override bool EnabledForMessages => enabledValue;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoopRunner.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            foreach (var m in FindMethods(GetType(), methodName))
                if (typeof(IEnumerator).IsAssignableFrom(m.ReturnType) && m.GetParameters().Length == (value == null ? 0 : 1))
                    return PlayerLoopRunner.Start(this, (IEnumerator)m.Invoke(this, value == null ? null : new[] { value }), methodName);
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }
        public void StopCoroutine(IEnumerator routine) => PlayerLoopRunner.Stop(this, c => c.root == routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoopRunner.Stop(this, c => c == routine);
        public void StopCoroutine(string methodName) => PlayerLoopRunner.Stop(this, c => c.methodName == methodName);
        public void StopAllCoroutines() => PlayerLoopRunner.StopAll(this);

        public void Invoke(string methodName, float time) => PlayerLoopRunner.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => PlayerLoopRunner.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => PlayerLoopRunner.CancelInvoke(this, null);
        public void CancelInvoke(string methodName) => PlayerLoopRunner.CancelInvoke(this, methodName);
        public bool IsInvoking() => PlayerLoopRunner.IsInvoking(this, null);
        public bool IsInvoking(string methodName) => PlayerLoopRunner.IsInvoking(this, methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> live = new List<ScriptableObject>();
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if (a.GetType(className) is Type t && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = CreateUninitialized(type);
            so.OnCreated();
            return so;
        }
        internal static ScriptableObject CreateUninitialized(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
        internal void OnCreated()
        {
            live.Add(this);
            InvokeMessage("Awake");
            InvokeMessage("OnEnable");
        }
        void InvokeMessage(string name)
        {
            foreach (var m in Component.FindMethods(GetType(), name))
                if (m.GetParameters().Length == 0)
                {
                    try { m.Invoke(this, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
                    return;
                }
        }
        internal override void DestroyNow()
        {
            if (destroyed) return;
            InvokeMessage("OnDisable");
            InvokeMessage("OnDestroy");
            live.Remove(this);
            destroyed = true;
        }
    }
}
