// Stand-in for UnityEngine.Events (Unity engine core): UnityAction delegates and UnityEvent with a real listener list
// and the persistent calls a prefab or scene saves (target object, method, optional argument).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    // A call saved with the event: in JSON {"target": "./Child", "method": "Method" or "Type.Method", "argument": "3"}.
    // The target is an object of the prefab or scene (a path from the prefab's root); the method is looked for on its
    // components (only on the named type with "Type.Method"), else on the GameObject itself (SetActive). An argument is
    // converted to the method's one parameter; without one, a one-parameter method gets the event's own argument.
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string method;
        public string argument;

        internal void Invoke(object[] eventArgs)
        {
            if (!target || string.IsNullOrEmpty(method)) return;
            int dot = method.LastIndexOf('.');
            string typeName = dot < 0 ? null : method.Substring(0, dot), name = method.Substring(dot + 1);
            var go = target as GameObject ?? (target as Component)?.gameObject;
            var candidates = new List<object>();
            if (target is Component) candidates.Add(target);
            if (go != null) foreach (var c in go.GetComponents<Component>()) if (!candidates.Contains(c)) candidates.Add(c);
            candidates.Add(go ?? (object)target);
            foreach (var c in candidates)
            {
                if (c == null || (typeName != null && c.GetType().Name != typeName && !(c is GameObject && typeName == "GameObject"))) continue;
                foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.Name != name) continue;
                    var ps = m.GetParameters();
                    object[] args;
                    if (ps.Length == 0) args = null;
                    else if (ps.Length != 1) continue;
                    else if (argument != null) args = new[] { Convert(argument, ps[0].ParameterType) };
                    else if (eventArgs.Length == 1 && (eventArgs[0] == null || ps[0].ParameterType.IsInstanceOfType(eventArgs[0]))) args = eventArgs;
                    else continue;
                    try { m.Invoke(c, args); }
                    catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw(); }
                    return;
                }
            }
            Debug.LogError("UnityEvent: " + target.name + " has no method " + method);
        }

        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            return TypeDescriptor.GetConverter(type).ConvertFromString(null, CultureInfo.InvariantCulture, value);
        }
    }

    // Run-time listeners, kept outside the object's fields so that a copy made by Instantiate starts without them (as Unity).
    [Serializable]
    public abstract class UnityEventBase
    {
        static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> listeners = new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        List<Delegate> Listeners => listeners.GetOrCreateValue(this);
        protected void AddCall(Delegate call) { if (call != null) Listeners.Add(call); }
        protected void RemoveCall(Delegate call) { Listeners.RemoveAll(d => d.Equals(call)); }
        public void RemoveAllListeners() { Listeners.Clear(); }
        [SerializeField] List<PersistentCall> calls = new List<PersistentCall>();
        public int GetPersistentEventCount() { return calls.Count; }
        // What a scene file holds: the host adds the calls its scenes save.
        public void AddPersistentCall(Object target, string method, string argument = null) { calls.Add(new PersistentCall { target = target, method = method, argument = argument }); }
        // The saved calls first, then the run-time listeners (as Unity).
        protected void InvokePersistent(params object[] args) { foreach (var c in calls.ToArray()) c.Invoke(args); }

        // A snapshot, so listeners added or removed while invoking take effect from the next Invoke (as Unity).
        protected Delegate[] Calls() { return Listeners.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokePersistent(); foreach (var c in Calls()) ((UnityAction)c)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (var c in Calls()) ((UnityAction<T0>)c)(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (var c in Calls()) ((UnityAction<T0, T1>)c)(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { InvokePersistent(arg0, arg1, arg2); foreach (var c in Calls()) ((UnityAction<T0, T1, T2>)c)(arg0, arg1, arg2); }
    }
}
