// Stand-in for UnityEngine (Unity engine core): Resources (JSON data assets and prefabs), TextAsset, serialized-field filling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public long dataSize => data.Length;
        public override string ToString() => text;
    }

    // Newtonsoft contract that sees what Unity serializes: public fields and [SerializeField] private ones.
    public class UnitySerializationResolver : DefaultContractResolver
    {
        public static readonly UnitySerializationResolver Instance = new UnitySerializationResolver();
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var list = new List<MemberInfo>();
            for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference)))
                        && !list.Exists(m => m.Name == f.Name)) list.Add(f);
            // Unity's serializer ignores properties, but this resolver also reads and writes
            // public settable properties of types that are neither Objects nor marked
            // [Serializable], and any property marked [JsonProperty].
            if (!typeof(Object).IsAssignableFrom(objectType) && !objectType.IsDefined(typeof(SerializableAttribute)))
                foreach (var p in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (p.CanWrite && p.GetIndexParameters().Length == 0 && !list.Exists(m => m.Name == p.Name)) list.Add(p);
            foreach (var p in objectType.GetProperties(BindingFlags.Instance | BindingFlags.Public)) // a stand-in's state kept in properties (AnimationCurve.keys)
                if (p.IsDefined(typeof(JsonPropertyAttribute)) && !list.Exists(m => m.Name == p.Name)) list.Add(p);
            return list;
        }
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var p = base.CreateProperty(member, memberSerialization);
            p.Readable = p.Writable = true;
            if (typeof(Object).IsAssignableFrom(p.PropertyType)) p.Converter = ObjectReferenceConverter.Instance;
            else if (ElementType(p.PropertyType) is Type et && typeof(Object).IsAssignableFrom(et)) p.ItemConverter = ObjectReferenceConverter.Instance;
            return p;
        }
        protected override JsonContract CreateContract(Type objectType)
        {
            var c = base.CreateContract(objectType);
            if (typeof(Object).IsAssignableFrom(objectType)) c.Converter = ObjectReferenceConverter.Instance;
            return c;
        }
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
    }

    // A UnityEngine.Object field in JSON: a string names a resource ("Prefabs/Fireball") or, inside a prefab,
    // a path from the prefab's root ("./Child/Sub", "." = the root); an object fills a new ScriptableObject.
    class ObjectReferenceConverter : JsonConverter
    {
        public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
        [ThreadStatic] internal static GameObject prefabRoot;
        public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
        public override bool CanWrite => false;
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.String)
            {
                var s = (string)token;
                if (s.StartsWith(".") && prefabRoot != null)
                {
                    var t = s == "." ? prefabRoot.transform : prefabRoot.transform.Find(s.Substring(2));
                    return t == null ? null : Resources.AsType(t.gameObject, type);
                }
                return Resources.Load(s, type);
            }
            if (token.Type == JTokenType.Object && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateUninitialized(type);
                using (var r = token.CreateReader()) serializer.Populate(r, so);
                so.OnCreated();
                return so;
            }
            return existing;
        }
    }

    public static class Resources
    {
        [ThreadStatic] internal static bool buildingTemplate;
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        public static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = UnitySerializationResolver.Instance,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };

        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static string FindFile(string path, params string[] exts)
        {
            foreach (var e in exts) { var f = Path.Combine(Root, path + e); if (File.Exists(f)) return f; }
            return null;
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance ?? typeof(Object);
            if (type == typeof(TextAsset))
            {
                var f = FindFile(path, ".txt", ".bytes", ".json");
                return f == null ? null : new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(path) };
            }
            // Unlike Unity, which loads prefabs, textures, audio and other imported assets, only a
            // .json file backs a non-text asset here: a prefab (an object with components or
            // children), a ScriptableObject, or a type named by "$type". Any other .json comes
            // back as a TextAsset, and a path with no .json file gives null.
            var file = FindFile(path, ".json");
            if (file == null) return null;
            if (!cache.TryGetValue(file, out var asset) || !asset)
            {
                cache.Remove(file);
                var json = JToken.Parse(File.ReadAllText(file));
                bool prefab = json is JObject o && (o["components"] != null || o["children"] != null);
                // Known before its fields are read, as assets that refer to each other (info <-> its prefab) need.
                Action<Object> early = o => { o.name = Path.GetFileName(path); cache[file] = o; };
                if (prefab) asset = BuildPrefab((JObject)json, early);
                else if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) asset = LoadAsset(json, type, early);
                else if (json is JObject jo && jo["$type"] != null && FindType((string)jo["$type"]) is Type st) asset = LoadAsset(json, st, early);
                else asset = new TextAsset(File.ReadAllBytes(file));
                asset.name = Path.GetFileName(path);
                cache[file] = asset;
            }
            return AsType(asset, type);
        }
        /// <summary>
        /// Only files directly inside the folder are read. A path naming a single file gives an
        /// empty array, while Unity's LoadAll also accepts a file path and returns the assets it
        /// holds.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            var dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir))
                    if (Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)).Replace('\\', '/'), typeof(T)) is T t && !list.Contains(t)) list.Add(t);
            return list.ToArray();
        }
        /// <summary>
        /// Does nothing here, while Unity unloads the asset's data from memory, so it is loaded
        /// again on next use.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Returns an operation that is already completed and unloads nothing, while Unity's call
        /// unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Completed();

        internal static Object AsType(Object o, Type type)
        {
            if (o == null || type.IsInstanceOfType(o)) return o;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        internal static Type FindType(string name)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                if ((a.GetType(name) ?? a.GetType("UnityEngine." + name)) is Type t) return t;
            return null;
        }

        static ScriptableObject LoadAsset(JToken json, Type type, Action<Object> early)
        {
            var so = ScriptableObject.CreateUninitialized(type);
            early(so);
            if (json is JObject o)
            {
                o.Remove("$type");
                JsonConvert.PopulateObject(o.ToString(), so, JsonSettings);
            }
            SerializedFill.Fill(so, null);
            so.OnCreated();
            return so;
        }

        // {"name", "active", "tag", "layer", "position", "rotation" (euler), "scale", "components": [{"type", "values"}], "children": [...]}
        static GameObject BuildPrefab(JObject json, Action<Object> early)
        {
            var pending = new List<(Component, JObject)>();
            GameObject root;
            buildingTemplate = true;
            try { root = BuildNode(json, pending); }
            finally { buildingTemplate = false; }
            early(root);
            var outer = ObjectReferenceConverter.prefabRoot;
            ObjectReferenceConverter.prefabRoot = root;
            try
            {
                var serializer = JsonSerializer.Create(JsonSettings);
                foreach (var (c, values) in pending) if (!(c is Transform)) using (var r = values.CreateReader()) serializer.Populate(r, c);
            }
            finally { ObjectReferenceConverter.prefabRoot = outer; }
            buildingTemplate = true;
            try { foreach (var (c, _) in pending) SerializedFill.Fill(c, root); }
            finally { buildingTemplate = false; }
            return root;
        }

        static GameObject BuildNode(JObject json, List<(Component, JObject)> pending)
        {
            var go = new GameObject((string)json["name"] ?? "Prefab");
            if (json["tag"] != null) go.tag = (string)json["tag"];
            if (json["layer"] != null) go.layer = (int)json["layer"];
            if (json["active"] != null) go.activeSelfValue = (bool)json["active"];
            var s = JsonSerializer.Create(JsonSettings);
            if (json["position"] is JToken p) go.transform.localPosition = p.ToObject<Vector3>(s);
            if (json["rotation"] is JToken r) go.transform.localEulerAngles = r.ToObject<Vector3>(s);
            if (json["scale"] is JToken sc) go.transform.localScale = sc.ToObject<Vector3>(s);
            if (json["components"] is JArray comps)
                foreach (JObject c in comps)
                {
                    var type = FindType((string)c["type"]);
                    if (type == null) { Debug.LogError("Prefab " + go.name + ": unknown component type " + c["type"]); continue; }
                    var comp = go.GetComponent(type) is Component existing && (existing is Transform) ? existing : go.AddComponent(type);
                    if (c["enabled"] != null && comp is Behaviour b) b.enabledValue = (bool)c["enabled"];
                    else if (c["enabled"] != null && comp is Collider col) col.enabled = (bool)c["enabled"]; // a prefab's collider switched off
                    pending.Add((comp, c["values"] as JObject ?? new JObject()));
                }
            if (json["children"] is JArray children)
                foreach (JObject child in children) BuildNode(child, pending).transform.SetParent(go.transform, false);
            return go;
        }
    }

    // What a scene or asset file would have put in Unity-serialized fields that the data left empty:
    // arrays/lists/strings/[Serializable] classes never null; Object references get the scene's object or a blank one.
    public static class SerializedFill
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        /// <summary>
        /// Fill stops past depth 4, which is shallower than Unity's serializer, whose limit for
        /// nested serialized classes is 10.
        /// </summary>
        const int MaxDepth = 4;

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> leftEmpty = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();

        // A reference the scene leaves empty (as a scene file can): the filling skips it.
        public static void LeaveEmpty(object target, string field) => leftEmpty.GetOrCreateValue(target).Add(field);

        // prefabRoot: filling inside a prefab (blank children go under the component's object); null: a scene or an asset.
        public static void Fill(object target, GameObject prefabRoot) => Fill(target, prefabRoot, 0);

        static void Fill(object target, GameObject prefabRoot, int depth)
        {
            if (target == null || depth > MaxDepth) return;
            for (var t = target.GetType(); t != null && t != typeof(object) && t.Assembly != engine; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Object.IsSerialized(f)) continue;
                    var v = f.GetValue(target);
                    var ft = f.FieldType;
                    if (v == null && leftEmpty.TryGetValue(target, out var empty) && empty.Contains(f.Name)) continue;
                    if (v == null && target is ScriptableObject && ft.IsInstanceOfType(target)) continue; // an asset's link to another of its kind (DecorInfo.replaceInfo) stays empty
                    if (v == null) f.SetValue(target, v = Blank(ft, target as Component, f.Name, prefabRoot, depth));
                    else if (v is Object o && !o) f.SetValue(target, v = Blank(ft, target as Component, f.Name, prefabRoot, depth));
                    if (v == null || v is string || ft.IsPrimitive || ft.IsEnum || (v is Object && !(v is ScriptableObject && v.GetType().Assembly != engine))) continue;
                    if (v is IList list) FillList(list, ft, target as Component, f.Name, prefabRoot, depth);
                    else if (ft.Assembly != engine) { Fill(v, prefabRoot, depth + 1); if (ft.IsValueType) f.SetValue(target, v); }
                }
        }

        // Entries of lists and arrays: null asset entries (clips, textures...) get blanks, [Serializable] entries (structs written back) are filled.
        static void FillList(IList list, Type ft, Component owner, string fieldName, GameObject prefabRoot, int depth)
        {
            var et = UnitySerializationResolver.ElementType(ft);
            for (int i = 0; i < list.Count; i++)
            {
                var item = list[i];
                if (item == null || (item is Object o && !o)) { if (et != null && typeof(Object).IsAssignableFrom(et) && !typeof(Component).IsAssignableFrom(et) && et != typeof(GameObject)) list[i] = BlankObject(et, owner, fieldName, prefabRoot, depth); continue; }
                if (item is string || item.GetType().IsPrimitive || item.GetType().IsEnum || item.GetType().Assembly == engine || (item is Object && !(item is ScriptableObject))) continue;
                Fill(item, prefabRoot, depth + 1);
                if (item.GetType().IsValueType) list[i] = item;
            }
        }

        static object Blank(Type ft, Component owner, string fieldName, GameObject prefabRoot, int depth)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (UnitySerializationResolver.ElementType(ft) != null) return Activator.CreateInstance(ft);
            if (typeof(Object).IsAssignableFrom(ft)) return BlankObject(ft, owner, fieldName, prefabRoot, depth);
            if (ft.IsClass && !ft.IsAbstract && ft.IsDefined(typeof(SerializableAttribute)) && ft.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(ft);
            return null;
        }

        static Object BlankObject(Type ft, Component owner, string fieldName, GameObject prefabRoot, int depth)
        {
            if (ft.IsAbstract && ft != typeof(Component) && !typeof(Component).IsAssignableFrom(ft)) return null;
            // A link to another object of the owner's own kind (navigation neighbours, chains) is left empty, as a scene leaves it.
            if (owner != null && ft.IsInstanceOfType(owner)) return null;
            bool isComponent = typeof(Component).IsAssignableFrom(ft) || ft == typeof(GameObject);
            if (isComponent)
            {
                bool plain = ft == typeof(GameObject) || ft == typeof(Transform), gameType = ft.Assembly != engine;
                if (owner != null && !plain && owner.GetComponent(ft) is Component same) return same;
                // UI widgets (labels, images, buttons, fields, canvas groups) belong to their screen: never another screen's.
                bool widget = typeof(EventSystems.UIBehaviour).IsAssignableFrom(ft) && !typeof(EventSystems.EventSystem).IsAssignableFrom(ft) || ft == typeof(CanvasGroup);
                if (owner != null && prefabRoot == null && !plain && !widget)
                    foreach (var existing in Object.FindObjectsOfType(ft, true)) // a scene refers only to its own objects
                        if (((Component)existing).gameObject.scene == owner.gameObject.scene) return existing;
                if (gameType && prefabRoot != null) return prefabRoot.GetComponentInChildren(ft, true);
                if (ft.IsAbstract || (gameType && depth >= 2)) return null;
                bool template = Resources.buildingTemplate;
                Resources.buildingTemplate = template || owner == null;
                try
                {
                    var child = new GameObject(fieldName);
                    if (owner != null) child.transform.SetParent(owner.transform, false);
                    if (ft == typeof(GameObject)) return child;
                    if (ft == typeof(Transform)) return child.transform;
                    var c = child.AddComponent(ft);
                    if (gameType) Fill(c, prefabRoot ?? (owner == null ? child : null), depth + 1);
                    return c;
                }
                finally { Resources.buildingTemplate = template; }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract) return null;
                var so = ScriptableObject.CreateUninitialized(ft);
                so.name = fieldName;
                Fill(so, null, depth + 1);
                so.OnCreated();
                return so;
            }
            if (ft == typeof(Object)) return null;
            Object blank;
            try { blank = (Object)Activator.CreateInstance(ft, true); }
            catch (MissingMethodException) { blank = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft); }
            blank.name = fieldName;
            return blank;
        }
    }
}
