// Stand-in for UnityEngine (Unity engine core): Shader (names, property ids, global keywords and values), Material and MaterialPropertyBlock property stores, RenderSettings, Graphics (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Keeps shader property values in per-id dictionaries shared by materials, property blocks and
    /// Shader globals, with ids from Shader.PropertyToID. Renderer property blocks copy into and
    /// out of these stores. RenderSettings and Graphics only hold or ignore values, since nothing
    /// renders.
    /// </summary>
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
}

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

    // Typed property values by Shader.PropertyToID id.
    internal class PropertyStore
    {
        internal readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        internal readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        internal readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
        internal readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        internal readonly Dictionary<int, Matrix4x4> matrices = new Dictionary<int, Matrix4x4>();

        internal bool Has(int id) => floats.ContainsKey(id) || ints.ContainsKey(id) || colors.ContainsKey(id) || vectors.ContainsKey(id) || textures.ContainsKey(id) || matrices.ContainsKey(id);
        internal void Clear() { floats.Clear(); ints.Clear(); colors.Clear(); vectors.Clear(); textures.Clear(); matrices.Clear(); }
        internal void CopyFrom(PropertyStore o)
        {
            foreach (var p in o.floats) floats[p.Key] = p.Value;
            foreach (var p in o.ints) ints[p.Key] = p.Value;
            foreach (var p in o.colors) colors[p.Key] = p.Value;
            foreach (var p in o.vectors) vectors[p.Key] = p.Value;
            foreach (var p in o.textures) textures[p.Key] = p.Value;
            foreach (var p in o.matrices) matrices[p.Key] = p.Value;
        }
        internal static T Get<T>(Dictionary<int, T> d, int id) => d.TryGetValue(id, out var v) ? v : default;
        internal float GetFloat(int id) => floats.TryGetValue(id, out var f) ? f : ints.TryGetValue(id, out var i) ? i : 0f;
        internal int GetInt(int id) => ints.TryGetValue(id, out var i) ? i : floats.TryGetValue(id, out var f) ? (int)f : 0;
    }

    public class MaterialPropertyBlock
    {
        internal readonly PropertyStore store = new PropertyStore();
        public bool isEmpty => !(store.floats.Count > 0 || store.ints.Count > 0 || store.colors.Count > 0 || store.vectors.Count > 0 || store.textures.Count > 0 || store.matrices.Count > 0);
        public void Clear() => store.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) => store.CopyFrom(other.store);
        public bool HasProperty(string name) => store.Has(Shader.PropertyToID(name));
        public void SetFloat(string name, float value) => store.floats[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => store.floats[nameID] = value;
        public float GetFloat(string name) => store.GetFloat(Shader.PropertyToID(name));
        public void SetInt(string name, int value) => store.ints[Shader.PropertyToID(name)] = value;
        public int GetInt(string name) => store.GetInt(Shader.PropertyToID(name));
        public void SetColor(string name, Color value) => store.colors[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => store.colors[nameID] = value;
        public Color GetColor(string name) => PropertyStore.Get(store.colors, Shader.PropertyToID(name));
        public void SetVector(string name, Vector4 value) => store.vectors[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => PropertyStore.Get(store.vectors, Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => store.textures[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => PropertyStore.Get(store.textures, Shader.PropertyToID(name));
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();
        static readonly PropertyStore globals = new PropertyStore();

        public int renderQueue = 2000;

        /// <summary>
        /// Creates and caches a new Shader for any non-null name, unlike Unity, which returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!byName.TryGetValue(name, out var s) || s == null) byName[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            name ??= "";
            lock (ids) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
        }

        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);

        public static void SetGlobalFloat(string name, float value) => globals.floats[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => globals.floats[nameID] = value;
        public static float GetGlobalFloat(string name) => globals.GetFloat(PropertyToID(name));
        public static void SetGlobalInt(string name, int value) => globals.ints[PropertyToID(name)] = value;
        public static void SetGlobalInt(int nameID, int value) => globals.ints[nameID] = value;
        public static int GetGlobalInt(string name) => globals.GetInt(PropertyToID(name));
        public static void SetGlobalColor(string name, Color value) => globals.colors[PropertyToID(name)] = value;
        public static Color GetGlobalColor(string name) => PropertyStore.Get(globals.colors, PropertyToID(name));
        public static void SetGlobalVector(string name, Vector4 value) => globals.vectors[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals.vectors[nameID] = value;
        public static Vector4 GetGlobalVector(string name) => PropertyStore.Get(globals.vectors, PropertyToID(name));
        public static void SetGlobalTexture(string name, Texture value) => globals.textures[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => globals.textures[nameID] = value;
        public static Texture GetGlobalTexture(string name) => PropertyStore.Get(globals.textures, PropertyToID(name));
    }

    public class Material : Object
    {
        internal readonly PropertyStore store = new PropertyStore();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Dictionary<int, Vector2> offsets = new Dictionary<int, Vector2>(), scales = new Dictionary<int, Vector2>();
        int queue = -1;

        public Shader shader;

        public Material() { colors[Shader.PropertyToID("_Color")] = Color.white; }
        public Material(Shader shader) : this() { this.shader = shader; if (shader != null) name = shader.name; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            store.CopyFrom(source.store);
            foreach (var k in source.keywords) keywords.Add(k);
            foreach (var p in source.offsets) offsets[p.Key] = p.Value;
            foreach (var p in source.scales) scales[p.Key] = p.Value;
            queue = source.queue;
        }

        Dictionary<int, Color> colors => store.colors;
        static int Id(string name) => Shader.PropertyToID(name);
        static readonly int MainTex = Shader.PropertyToID("_MainTex"), ColorId = Shader.PropertyToID("_Color");

        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }

        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTex); set => SetTexture(MainTex, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(MainTex); set => SetTextureOffset(MainTex, value); }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTex); set => SetTextureScale(MainTex, value); }

        public bool HasProperty(string name) => HasProperty(Id(name));
        /// <summary>
        /// Reports only properties that were set on this material, plus _MainTex, unlike Unity,
        /// which asks the shader whether it declares the property.
        /// </summary>
        public bool HasProperty(int nameID) => store.Has(nameID) || nameID == MainTex;

        public void SetColor(string name, Color value) => store.colors[Id(name)] = value;
        public void SetColor(int nameID, Color value) => store.colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int nameID) => PropertyStore.Get(store.colors, nameID);
        public void SetFloat(string name, float value) => store.floats[Id(name)] = value;
        public void SetFloat(int nameID, float value) => store.floats[nameID] = value;
        public float GetFloat(string name) => store.GetFloat(Id(name));
        public float GetFloat(int nameID) => store.GetFloat(nameID);
        public void SetInt(string name, int value) => store.ints[Id(name)] = value;
        public void SetInt(int nameID, int value) => store.ints[nameID] = value;
        public int GetInt(string name) => store.GetInt(Id(name));
        public int GetInt(int nameID) => store.GetInt(nameID);
        public void SetVector(string name, Vector4 value) => store.vectors[Id(name)] = value;
        public void SetVector(int nameID, Vector4 value) => store.vectors[nameID] = value;
        public Vector4 GetVector(string name) => PropertyStore.Get(store.vectors, Id(name));
        public void SetTexture(string name, Texture value) => store.textures[Id(name)] = value;
        public void SetTexture(int nameID, Texture value) => store.textures[nameID] = value;
        public Texture GetTexture(string name) => GetTexture(Id(name));
        public Texture GetTexture(int nameID) => PropertyStore.Get(store.textures, nameID);

        public void SetTextureOffset(string name, Vector2 value) => offsets[Id(name)] = value;
        public void SetTextureOffset(int nameID, Vector2 value) => offsets[nameID] = value;
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Id(name));
        public Vector2 GetTextureOffset(int nameID) => offsets.TryGetValue(nameID, out var v) ? v : Vector2.zero;
        public void SetTextureScale(string name, Vector2 value) => scales[Id(name)] = value;
        public void SetTextureScale(int nameID, Vector2 value) => scales[nameID] = value;
        public Vector2 GetTextureScale(string name) => GetTextureScale(Id(name));
        public Vector2 GetTextureScale(int nameID) => scales.TryGetValue(nameID, out var v) ? v : Vector2.one;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public string[] shaderKeywords
        {
            get { var a = new string[keywords.Count]; keywords.CopyTo(a); return a; }
            set { keywords.Clear(); if (value != null) foreach (var k in value) keywords.Add(k); }
        }
    }

    /// <summary>
    /// These fields only hold values here, while in Unity they change fog, ambient light and the
    /// skybox in rendering.
    /// </summary>
    public static class RenderSettings
    {
        public static Material skybox;
        public static bool fog;
        public static Color fogColor = Color.gray;
        public static float fogDensity = 0.01f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static AmbientMode ambientMode = AmbientMode.Skybox;
        public static float ambientIntensity = 1f;
    }

    /// <summary>
    /// Every method here does nothing, unlike Unity, which copies textures and draws meshes.
    /// </summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count) { }
    }
}
