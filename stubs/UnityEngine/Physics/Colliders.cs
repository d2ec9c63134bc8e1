// Stand-in for UnityEngine (PhysicsModule): colliders as world-space boxes, spheres, capsules and triangle meshes with real ray, closest-point and overlap maths.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public class Collider : Component
    {
        internal static int createdCount;
        public Collider() { createdCount++; }

        public bool enabled { get; set; } = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal bool Live => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        // The world shape: an oriented box (center, rotation, half extents), a sphere or capsule (segment a-b, radius), or triangles.
        internal enum Kind { Box, Capsule, Mesh }
        internal virtual Kind ShapeKind => Kind.Box;
        internal virtual void GetBox(out Vector3 center, out Quaternion rotation, out Vector3 half)
        {
            center = transform.position; rotation = transform.rotation; half = Vector3.zero;
        }
        internal virtual void GetCapsule(out Vector3 a, out Vector3 b, out float radius) { a = b = transform.position; radius = 0f; }

        protected void WorldBox(Vector3 localCenter, Vector3 localSize, out Vector3 center, out Quaternion rotation, out Vector3 half)
        {
            Transform t = transform;
            center = t.TransformPoint(localCenter);
            rotation = t.rotation;
            Vector3 s = t.lossyScale;
            half = new Vector3(Mathf.Abs(localSize.x * s.x), Mathf.Abs(localSize.y * s.y), Mathf.Abs(localSize.z * s.z)) * 0.5f;
        }

        /// <summary>
        /// Computed from the shape even when the collider is disabled or its GameObject is
        /// inactive, whereas Unity returns an empty box for such a collider.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                switch (ShapeKind)
                {
                    case Kind.Capsule:
                        GetCapsule(out Vector3 a, out Vector3 b, out float r);
                        Vector3 lo = Vector3.Min(a, b) - Vector3.one * r, hi = Vector3.Max(a, b) + Vector3.one * r;
                        return new Bounds((lo + hi) * 0.5f, hi - lo);
                    case Kind.Mesh:
                        return ((MeshCollider)this).WorldMeshBounds();
                    default:
                        GetBox(out Vector3 c, out Quaternion q, out Vector3 h);
                        Vector3 ax = q * new Vector3(h.x, 0, 0), ay = q * new Vector3(0, h.y, 0), az = q * new Vector3(0, 0, h.z);
                        Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                            Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                        return new Bounds(c, e * 2f);
                }
            }
        }

        public Vector3 ClosestPoint(Vector3 p)
        {
            switch (ShapeKind)
            {
                case Kind.Capsule:
                    GetCapsule(out Vector3 a, out Vector3 b, out float r);
                    Vector3 s = PhysicsMath.ClosestOnSegment(a, b, p);
                    Vector3 d = p - s;
                    return d.magnitude <= r ? p : s + d.normalized * r;
                // For a MeshCollider this gives the nearest surface point even when p lies inside
                // a convex mesh, whereas Unity returns p itself for a point inside a convex mesh
                // collider.
                case Kind.Mesh:
                    return ((MeshCollider)this).ClosestPointOnMesh(p);
                default:
                    GetBox(out Vector3 c, out Quaternion q, out Vector3 h);
                    Vector3 l = Quaternion.Inverse(q) * (p - c);
                    l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
                    return c + q * l;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 dir = ray.direction.normalized;
            if (!Cast(ray.origin, dir, 0f, maxDistance, out float t, out Vector3 n, out int tri)) return false;
            hitInfo = new RaycastHit { point = ray.origin + dir * t, normal = n, distance = t, collider = this, triangleIndex = tri };
            return true;
        }

        // Ray (radius 0) or swept sphere (radius r: the shape grown by r) against this shape; t is the travelled distance.
        internal bool Cast(Vector3 o, Vector3 d, float r, float maxDistance, out float t, out Vector3 normal, out int triangle)
        {
            t = 0f; normal = Vector3.zero; triangle = -1;
            switch (ShapeKind)
            {
                case Kind.Capsule:
                    GetCapsule(out Vector3 a, out Vector3 b, out float cr);
                    if (!PhysicsMath.RayCapsule(o, d, a, b, cr + r, out t)) return false;
                    if (t > maxDistance) return false;
                    Vector3 p = o + d * t;
                    normal = (p - PhysicsMath.ClosestOnSegment(a, b, p)).normalized;
                    return true;
                case Kind.Mesh:
                    return ((MeshCollider)this).CastMesh(o, d, r, maxDistance, out t, out normal, out triangle);
                default:
                    GetBox(out Vector3 c, out Quaternion q, out Vector3 h);
                    // A swept sphere is tested against the box enlarged by r along each of its
                    // axes, not against the rounded shape, so near edges and corners it reports a
                    // hit earlier than Unity's exact sweep, or where Unity's sweep passes by.
                    if (!PhysicsMath.RayBox(o, d, c, q, h + Vector3.one * r, out t, out normal, out int face)) return false;
                    if (t > maxDistance) return false;
                    // Box hits get a triangle index made from the face number (0 to 10 here),
                    // whereas Unity gives -1 for a hit on any collider that is not a MeshCollider.
                    triangle = face * 2;
                    return true;
            }
        }

        internal bool Contains(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude < 1e-10f;

        internal bool OverlapsSphere(Vector3 p, float r) => (ClosestPoint(p) - p).sqrMagnitude <= r * r;

        // Two convex shapes overlap when alternating closest points meet.
        internal bool Overlaps(Collider other)
        {
            if (!PhysicsMath.BoundsOverlap(bounds, other.bounds)) return false;
            Vector3 p = other.bounds.center;
            for (int i = 0; i < 6; i++)
            {
                Vector3 a = ClosestPoint(p);
                Vector3 b = other.ClosestPoint(a);
                if ((a - b).sqrMagnitude < 1e-8f) return true;
                p = b;
            }
            return false;
        }

        // Direction and depth that move point p out of this shape when it lies inside.
        internal Vector3 ExitNormal(Vector3 p, out float depth)
        {
            depth = 0f;
            switch (ShapeKind)
            {
                case Kind.Capsule:
                    GetCapsule(out Vector3 a, out Vector3 b, out float r);
                    Vector3 s = PhysicsMath.ClosestOnSegment(a, b, p);
                    Vector3 d = p - s;
                    depth = r - d.magnitude;
                    return d.sqrMagnitude > 1e-10f ? d.normalized : Vector3.up;
                case Kind.Box:
                    GetBox(out Vector3 c, out Quaternion q, out Vector3 h);
                    Vector3 l = Quaternion.Inverse(q) * (p - c);
                    float dx = h.x - Mathf.Abs(l.x), dy = h.y - Mathf.Abs(l.y), dz = h.z - Mathf.Abs(l.z);
                    if (dy <= dx && dy <= dz) { depth = dy; return q * new Vector3(0, l.y >= 0 ? 1 : -1, 0); }
                    if (dx <= dz) { depth = dx; return q * new Vector3(l.x >= 0 ? 1 : -1, 0, 0); }
                    depth = dz; return q * new Vector3(0, 0, l.z >= 0 ? 1 : -1);
                default:
                    Bounds mb = bounds;
                    depth = mb.max.y - p.y;
                    return Vector3.up;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override void GetBox(out Vector3 c, out Quaternion rotation, out Vector3 half) => WorldBox(center, size, out c, out rotation, out half);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Kind ShapeKind => Kind.Capsule;
        internal override void GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            a = b = transform.TransformPoint(center);
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override Kind ShapeKind => Kind.Capsule;
        internal override void GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            float sx = Mathf.Abs(s.x), sy = Mathf.Abs(s.y), sz = Mathf.Abs(s.z);
            float along = direction == 0 ? sx : direction == 2 ? sz : sy;
            r = radius * (direction == 0 ? Mathf.Max(sy, sz) : direction == 2 ? Mathf.Max(sx, sy) : Mathf.Max(sx, sz));
            float half = Mathf.Max(0f, height * along * 0.5f - r);
            Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            Vector3 c = transform.TransformPoint(center);
            a = c - axis * half; b = c + axis * half;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// The flag changes nothing in this stub, whereas Unity treats a convex mesh collider as
        /// its solid convex hull.
        /// </summary>
        public bool convex;

        Vector3[] worldVerts;
        Bounds worldBounds;
        int cachedFrame = -1, cachedVersion = -1;
        Mesh cachedMesh;

        /// <summary>
        /// With no mesh, or fewer than three triangle indices, the collider falls back to a box
        /// made from the mesh bounds (zero size at the transform position when there is no mesh),
        /// which sphere overlaps can still find; Unity gives such a collider no shape at all.
        /// </summary>
        internal override Kind ShapeKind => sharedMesh != null && sharedMesh.triangles.Length >= 3 ? Kind.Mesh : Kind.Box;
        internal override void GetBox(out Vector3 c, out Quaternion rotation, out Vector3 half)
        {
            Bounds b = sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
            WorldBox(b.center, b.size, out c, out rotation, out half);
        }

        void Refresh()
        {
            if (cachedFrame == Time.frameCount && ReferenceEquals(cachedMesh, sharedMesh) && cachedVersion == sharedMesh.version) return;
            cachedFrame = Time.frameCount; cachedMesh = sharedMesh; cachedVersion = sharedMesh.version;
            Vector3[] v = sharedMesh.vertices;
            worldVerts = new Vector3[v.Length];
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i < v.Length; i++) worldVerts[i] = m.MultiplyPoint3x4(v[i]);
            worldBounds = new Bounds(v.Length > 0 ? worldVerts[0] : transform.position, Vector3.zero);
            for (int i = 1; i < worldVerts.Length; i++) worldBounds.Encapsulate(worldVerts[i]);
        }

        internal Bounds WorldMeshBounds() { Refresh(); return worldBounds; }

        internal Vector3 ClosestPointOnMesh(Vector3 p)
        {
            Refresh();
            int[] tris = sharedMesh.triangles;
            Vector3 best = p; float bestD = float.MaxValue;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 c = PhysicsMath.ClosestOnTriangle(p, worldVerts[tris[i]], worldVerts[tris[i + 1]], worldVerts[tris[i + 2]]);
                float d = (c - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = c; }
            }
            return best;
        }

        internal bool CastMesh(Vector3 o, Vector3 d, float r, float maxDistance, out float t, out Vector3 normal, out int triangle)
        {
            Refresh();
            t = float.MaxValue; normal = Vector3.zero; triangle = -1;
            Bounds grown = new Bounds(worldBounds.center, worldBounds.size + Vector3.one * (2f * r + 0.0001f));
            if (!PhysicsMath.BoundsContain(grown, o) && !PhysicsMath.RayBox(o, d, grown.center, Quaternion.identity, grown.extents, out float bt, out _, out _)) return false;
            int[] tris = sharedMesh.triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = worldVerts[tris[i]], b = worldVerts[tris[i + 1]], c = worldVerts[tris[i + 2]];
                if (!Physics.queriesHitBackfaces && Vector3.Dot(Vector3.Cross(b - a, c - a), d) > 0f) continue; // its back face
                // The radius only enlarges the bounds check above: each triangle is tested with
                // the plain ray, so a sphere cast against a mesh hits only where its centre line
                // crosses a triangle, unlike Unity's swept sphere.
                if (PhysicsMath.RayTriangle(o, d, a, b, c, out float ti) && ti < t && ti <= maxDistance)
                {
                    t = ti; triangle = i / 3;
                    normal = Vector3.Cross(b - a, c - a).normalized;
                    if (Vector3.Dot(normal, d) > 0) normal = -normal;
                }
            }
            return triangle >= 0;
        }
    }

    /// <summary>
    /// Has no terrain shape here: it inherits the base class's zero-size box at the transform
    /// position, whereas Unity's TerrainCollider collides with the terrain heightmap.
    /// </summary>
    public class TerrainCollider : Collider
    {
    }

    static class PhysicsMath
    {
        public static float Axis(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;

        public static bool BoundsOverlap(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x <= bmax.x && amax.x >= bmin.x && amin.y <= bmax.y && amax.y >= bmin.y && amin.z <= bmax.z && amax.z >= bmin.z;
        }

        public static bool BoundsContain(Bounds a, Vector3 p)
        {
            Vector3 min = a.min, max = a.max;
            return p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y && p.z >= min.z && p.z <= max.z;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        // Slab test in the box's own frame; face 0..5 = -z, +x, +z, -x, +y, -y.
        public static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Quaternion q, Vector3 h, out float t, out Vector3 normal, out int face)
        {
            t = 0f; normal = Vector3.zero; face = -1;
            Quaternion inv = Quaternion.Inverse(q);
            Vector3 lo = inv * (o - c), ld = inv * d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float oi = Axis(lo, i), di = Axis(ld, i), hi = Axis(h, i);
                if (Mathf.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                float s = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; s = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f) return false;
            t = tmin;
            normal = q * (axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign));
            face = axis == 0 ? (sign > 0 ? 1 : 3) : axis == 1 ? (sign > 0 ? 4 : 5) : (sign > 0 ? 2 : 0);
            return true;
        }

        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
            if (cc <= 0f) return false;
            if (b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return true;
        }

        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.MaxValue;
            if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude <= r * r) return false;
            bool hit = false;
            if (RaySphere(o, d, a, r, out float ta) && ta < t) { t = ta; hit = true; }
            if (RaySphere(o, d, b, r, out float tb) && tb < t) { t = tb; hit = true; }
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 axis = ab / len;
                Vector3 m = o - a;
                Vector3 dp = d - axis * Vector3.Dot(d, axis), mp = m - axis * Vector3.Dot(m, axis);
                float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, mp), qc = Vector3.Dot(mp, mp) - r * r;
                float disc = qb * qb - 4f * qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + d * tc, axis);
                    if (tc >= 0f && along >= 0f && along <= len && tc < t) { t = tc; hit = true; }
                }
            }
            return hit;
        }

        public static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
        {
            t = 0f;
            Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(d, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-10f) return false;
            float inv = 1f / det;
            Vector3 s = o - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 qv = Vector3.Cross(s, e1);
            float v = Vector3.Dot(d, qv) * inv;
            if (v < 0f || u + v > 1f) return false;
            t = Vector3.Dot(e2, qv) * inv;
            return t >= 0f;
        }

        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
