// Stand-in for UnityEngine (Unity engine core): Mesh with real vertex/index arrays and CombineMeshes, MeshFilter, and the renderers as state (nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Stores mesh data in arrays that are replaced on each change, and moves it between instances
    /// in CombineMeshes. Filters copy a shared mesh on first access. Renderers hold materials, with
    /// per-renderer copies, and a property block, and they turn local bounds into world bounds.
    /// </summary>
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        // Arrays and the submesh list are replaced, never changed in place, so a shallow copy of a Mesh is a safe copy.
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0], uv1 = new Vector2[0];
        Color[] cols = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        internal int version;
        /// <summary>
        /// Has no effect on vertex limits here, unlike Unity, which rejects more than 65535
        /// vertices under UInt16.
        /// </summary>
        public IndexFormat indexFormat = IndexFormat.UInt16;
        public Bounds bounds { get; set; }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        void Changed() => version++;

        public int vertexCount => verts.Length;
        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                var l = new List<int[]>(subMeshes);
                while (l.Count < value) l.Add(new int[0]);
                if (value >= 1 && l.Count > value) l.RemoveRange(value, l.Count - value);
                subMeshes = l; Changed();
            }
        }

        public Vector3[] vertices { get => Copy(verts); set { verts = Copy(value); RecalculateBounds(); Changed(); } }
        public Vector3[] normals { get => Copy(norms); set { norms = Copy(value); Changed(); } }
        public Vector2[] uv { get => Copy(uv0); set { uv0 = Copy(value); Changed(); } }
        public Vector2[] uv2 { get => Copy(uv1); set { uv1 = Copy(value); Changed(); } }
        public Color[] colors { get => Copy(cols); set { cols = Copy(value); Changed(); } }
        public Color32[] colors32
        {
            get { var r = new Color32[cols.Length]; for (int i = 0; i < r.Length; i++) r[i] = cols[i]; return r; }
            set { cols = new Color[value?.Length ?? 0]; for (int i = 0; i < cols.Length; i++) cols[i] = value[i]; Changed(); }
        }

        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
            set { subMeshes = new List<int[]> { Copy(value) }; Changed(); }
        }

        public int[] GetTriangles(int submesh) => Copy(subMeshes[submesh]);
        public void SetTriangles(int[] triangles, int submesh)
        {
            // Grows the submesh list for an index past the end, while Unity reports an
            // out-of-bounds submesh error instead.
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes = new List<int[]>(subMeshes) { [submesh] = Copy(triangles) };
            Changed();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        /// <summary>
        /// Channels other than 0 and 1 are ignored here, although Unity accepts further UV
        /// channels.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else if (channel == 1) uv2 = uvs.ToArray(); }

        public void Clear() => Clear(true);
        /// <summary>
        /// The keepVertexLayout argument is ignored, and all arrays are reset.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; uv1 = new Vector2[0]; cols = new Color[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = default;
            Changed();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            Vector3 lo = verts[0], hi = verts[0];
            foreach (Vector3 v in verts) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(verts[s[i + 1]] - verts[s[i]], verts[s[i + 2]] - verts[s[i]]);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
            Changed();
        }

        // Concatenates the instances' vertex and index arrays, each moved by its matrix.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var t0 = new List<Vector2>(); var t1 = new List<Vector2>(); var c = new List<Color>();
            var subs = new List<int[]>(); var merged = new List<int>();
            bool anyNormals = false, anyUv = false, anyUv2 = false, anyColors = false;
            foreach (var ci in combine) if (ci.mesh != null)
                { anyNormals |= ci.mesh.norms.Length > 0; anyUv |= ci.mesh.uv0.Length > 0; anyUv2 |= ci.mesh.uv1.Length > 0; anyColors |= ci.mesh.cols.Length > 0; }
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = v.Count, count = m.verts.Length;
                for (int i = 0; i < count; i++)
                {
                    v.Add(useMatrices ? ci.transform.MultiplyPoint3x4(m.verts[i]) : m.verts[i]);
                    if (anyNormals) n.Add(i < m.norms.Length ? (useMatrices ? ci.transform.MultiplyVector(m.norms[i]).normalized : m.norms[i]) : Vector3.zero);
                    if (anyUv) t0.Add(i < m.uv0.Length ? m.uv0[i] : Vector2.zero);
                    if (anyUv2) t1.Add(i < m.uv1.Length ? m.uv1[i] : Vector2.zero);
                    if (anyColors) c.Add(i < m.cols.Length ? m.cols[i] : Color.white);
                }
                int[] src = ci.subMeshIndex >= 0 && ci.subMeshIndex < m.subMeshes.Count ? m.subMeshes[ci.subMeshIndex] : new int[0];
                var idx = new int[src.Length];
                for (int i = 0; i < src.Length; i++) idx[i] = src[i] + offset;
                if (mergeSubMeshes) merged.AddRange(idx); else subs.Add(idx);
            }
            verts = v.ToArray(); norms = n.ToArray(); uv0 = t0.ToArray(); uv1 = t1.ToArray(); cols = c.ToArray();
            subMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
            RecalculateBounds();
            Changed();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        readonly bool[] ownsInstance = new bool[1];

        // Like Unity: the first read makes a copy of the shared mesh that this filter owns from then on.
        public Mesh mesh
        {
            get
            {
                if (!ownsInstance[0])
                {
                    if (sharedMesh != null) { var copy = (Mesh)CloneShallow(sharedMesh); copy.name = sharedMesh.name + " Instance"; sharedMesh = copy; }
                    else sharedMesh = new Mesh();
                    ownsInstance[0] = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; ownsInstance[0] = value != null; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials = new Material[0];
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        readonly HashSet<int> owned = new HashSet<int>();
        internal readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        /// <summary>
        /// Depends only on enabled and the active state here, while in Unity it is true only when
        /// some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; owned.Remove(0); }
        }

        // Reading `material(s)` gives this renderer its own copies once, as Unity does.
        public Material material
        {
            get { if (sharedMaterials.Length == 0) sharedMaterials = new Material[] { new Material((Shader)null) }; return Instance(0); }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { for (int i = 0; i < sharedMaterials.Length; i++) Instance(i); return (Material[])sharedMaterials.Clone(); }
            set { sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); owned.Clear(); }
        }

        Material Instance(int i)
        {
            if (!owned.Contains(i))
            {
                Material src = sharedMaterials[i];
                sharedMaterials[i] = src != null ? new Material(src) { name = src.name + " (Instance)" } : new Material((Shader)null);
                owned.Add(i);
            }
            return sharedMaterials[i];
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.Clear(); if (properties != null) block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); dest.CopyFrom(block); }

        protected virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds
        {
            get
            {
                Bounds lb = LocalBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(lb.center), e = lb.extents;
                Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0, 0)), ay = m.MultiplyVector(new Vector3(0, e.y, 0)), az = m.MultiplyVector(new Vector3(0, 0, e.z));
                Vector3 we = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(c, we * 2f);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        protected override Bounds LocalBounds
        {
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.LocalBounds; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX, flipY;
        protected override Bounds LocalBounds => sprite != null ? sprite.bounds : base.LocalBounds;
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward }; // a new line renderer has two points, as in Unity
        public bool useWorldSpace = true;
        public bool loop;
        public float startWidth = 1f, endWidth = 1f, widthMultiplier = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount { get => points.Length; set => Array.Resize(ref points, Mathf.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i]; }
        public int GetPositions(Vector3[] positions) { int n = Math.Min(positions.Length, points.Length); Array.Copy(points, positions, n); return n; }
    }
}
