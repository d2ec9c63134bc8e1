// Stand-in for UnityEngine (Unity engine core): Object with ids, null-on-destroy, Instantiate (tree cloning), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextId;
        internal readonly int instanceId = --nextId;
        internal bool destroyed, destroyPending;
        string objName = "";
        public HideFlags hideFlags { get; set; }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value ?? "";
        public int GetInstanceID() => instanceId;
        public override int GetHashCode() => instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        // ---------- Instantiate ----------
        public static Object Instantiate(Object original) => Clone(original, null, false, default, default, false);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, default, default, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, false, default, default, instantiateInWorldSpace);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation, false);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation, false);
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, default, default, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, false, default, default, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation, false);

        static Object Clone(Object original, Transform parent, bool placed, Vector3 pos, Quaternion rot, bool worldStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                var copy = CloneShallow(original);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.OnCreated();
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject.suspendMessages++;
            GameObject root;
            try
            {
                root = CloneTree(srcGo, map);
                root.name = srcGo.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                Transform t = root.transform, st = srcGo.transform;
                if (placed) { if (parent != null) t.SetParent(parent, false); t.position = pos; t.rotation = rot; }
                else if (parent != null && !worldStays) t.SetParent(parent, false);
                else { t.position = st.position; t.rotation = st.rotation; t.localScale = st.lossyScale; if (parent != null) t.SetParent(parent, true); }
            }
            finally { GameObject.suspendMessages--; }
            root.RefreshHierarchy();
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = src.tag; go.layer = src.layer; go.activeSelfValue = src.activeSelf; go.hideFlags = src.hideFlags;
            map[src] = go; map[src.transform] = go.transform;
            go.transform.CopyLocalFrom(src.transform);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = go.AddComponentInternal(c.GetType());
                map[c] = nc;
            }
            foreach (Transform child in src.transform)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        internal static Object CloneShallow(Object original)
        {
            var copy = (Object)original.MemberwiseClone();
            typeof(Object).GetField(nameof(instanceId), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, --nextId);
            for (var t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.FieldType.IsArray && f.GetValue(copy) is Array a && !f.FieldType.GetElementType().IsClass) f.SetValue(copy, a.Clone());
            return copy;
        }

        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        // Engine types (this assembly) copy every field; game types copy the fields Unity serializes.
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).enabledValue = sb.enabledValue;
            for (var t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == engineAssembly;
                foreach (var f in t.GetFields(InstanceFields))
                    if (engine ? !f.IsInitOnly : IsSerialized(f))
                        f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, engine && !typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType), 0)); // an event's saved calls are copied
            }
            dst.OnCloned(src);
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)) &&
            (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))) && IsSerializableType(f.FieldType);

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsArray) t = t.GetElementType();
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
            // Broader than Unity: any struct and any interface count as serializable here, while
            // Unity needs [Serializable] on custom structs and SerializeReference for interface
            // fields; nested lists also pass, since List<T> carries SerializableAttribute, though
            // Unity does not serialize them.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsInterface
                || (t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute)) && !typeof(Delegate).IsAssignableFrom(t));
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, bool shallow, int depth)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = (Array)a.Clone();
                    var et = a.GetType().GetElementType();
                    if (!et.IsValueType)
                        for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), et, map, shallow, depth + 1), i);
                    return na;
            }
            var vt = v.GetType();
            if (vt.IsValueType && (shallow || vt.IsPrimitive || vt.IsEnum || vt.Assembly == engineAssembly)) return v;
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(vt);
                var et = vt.GetGenericArguments()[0];
                foreach (var item in (IList)v) nl.Add(CopyValue(item, et, map, shallow, depth + 1));
                return nl;
            }
            if (shallow || depth > 10 || !(vt.IsDefined(typeof(SerializableAttribute)) || v is Events.UnityEventBase) || typeof(Delegate).IsAssignableFrom(vt)) return v;
            object copy = vt.IsValueType ? v : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            for (var t = vt; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var f in t.GetFields(InstanceFields))
                    if (IsSerialized(f) || (t.Assembly == engineAssembly && !f.IsInitOnly)) f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map, false, depth + 1));
                    else if (!vt.IsValueType) f.SetValue(copy, f.GetValue(v));
            return copy;
        }

        // ---------- Destroy ----------
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) PlayerLoopRunner.ScheduleDestroy(obj, Time.time + t);
            else if (!obj.destroyPending) { obj.destroyPending = true; PlayerLoopRunner.ScheduleDestroy(obj, -1f); }
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so assets are destroyed like any object, while Unity
        /// refuses to destroy assets unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        // ---------- Find ----------
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);
        public static Object FindObjectOfType(Type type, bool includeInactive) { foreach (var o in FindAll(type, includeInactive)) return o; return null; }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { var l = new List<T>(); foreach (var o in FindAll(typeof(T), includeInactive)) l.Add((T)o); return l.ToArray(); }
        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => new List<Object>(FindAll(type, includeInactive)).ToArray();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        /// <summary>
        /// sortMode is ignored in both overloads, so results come in the order FindAll walks them,
        /// while Unity sorts by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(inactive == FindObjectsInactive.Include);

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (var so in ScriptableObject.live.ToArray()) if (!so.destroyed && type.IsInstanceOfType(so)) yield return so;
            foreach (var go in GameObject.live.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
    }
}
