// Stand-in for UnityEngine (PhysicsModule): Physics queries (Raycast, SphereCast, Overlap) against the live colliders, layer masks, and a Simulate step for rigidbodies and trigger/collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public int triangleIndex;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
        public Collider thisCollider;
        public Collider otherCollider;
        public float separation;
    }

    public class Collision
    {
        public Collider collider;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public int contactCount => contacts.Length;
        public ContactPoint GetContact(int index) => contacts[index];
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;
        public static bool queriesHitBackfaces = false; // as Unity: a query passes through a mesh triangle seen from behind

        // The project's layer collision matrix (its Physics settings): pairs of layers that pass through each other.
        static readonly bool[,] ignoredLayers = new bool[32, 32];
        /// <summary>
        /// The matrix is only stored: Simulate pairs colliders whatever their layers, whereas Unity
        /// sends no trigger or collision messages for a pair of layers marked as ignored.
        /// </summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) => ignoredLayers[layer1, layer2] = ignoredLayers[layer2, layer1] = ignore;
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers[layer1, layer2];

        static Collider[] cache = new Collider[0];
        static int cacheFrame = -1, cacheCreated = -1;

        // Every collider that takes part now: alive, enabled, on an active GameObject.
        internal static List<Collider> LiveColliders()
        {
            if (cacheFrame != Time.frameCount || cacheCreated != Collider.createdCount)
            {
                cache = Object.FindObjectsOfType<Collider>(true);
                cacheFrame = Time.frameCount; cacheCreated = Collider.createdCount;
            }
            var list = new List<Collider>(cache.Length);
            foreach (Collider c in cache)
                if (c != null && c.Live) list.Add(c);
            return list;
        }

        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool withStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            Vector3 d = direction.normalized;
            foreach (Collider c in LiveColliders())
            {
                if (!Accept(c, layerMask, q)) continue;
                if (!withStartOverlaps && (radius > 0f || c.isTrigger) && !(c is MeshCollider) && c.OverlapsSphere(origin, radius)) continue; // not a collider a cast starts in (as Unity), nor a trigger a ray starts in
                if (c.Cast(origin, d, radius, maxDistance, out float t, out Vector3 n, out int tri))
                {
                    Vector3 center = origin + d * t;
                    Vector3 point = radius > 0f ? c.ClosestPoint(center) : center;
                    hits.Add(new RaycastHit { point = point, normal = n, distance = t, collider = c, triangleIndex = tri });
                }
                else if (withStartOverlaps && radius > 0f && c.OverlapsSphere(origin, radius))
                    hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, collider = c, triangleIndex = -1 });
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = default;
            if (hits.Count == 0) return false;
            hitInfo = hits[0];
            foreach (RaycastHit h in hits) if (h.distance < hitInfo.distance) hitInfo = h;
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray();

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Nearest(CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var result = new List<Collider>();
            foreach (Collider c in LiveColliders())
                if (Accept(c, layerMask, queryTriggerInteraction) && c.OverlapsSphere(position, radius)) result.Add(c);
            return result.ToArray();
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var probe = new OverlapProbe(center, orientation, halfExtents);
            var result = new List<Collider>();
            foreach (Collider c in LiveColliders())
                if (Accept(c, layerMask, queryTriggerInteraction) && probe.Overlaps(c)) result.Add(c);
            return result.ToArray();
        }

        // A box shape that is no component: used by OverlapBox.
        sealed class OverlapProbe
        {
            readonly Vector3 c, h; readonly Quaternion q;
            public OverlapProbe(Vector3 center, Quaternion rotation, Vector3 half)
            {
                c = center; h = half;
                q = rotation.x == 0 && rotation.y == 0 && rotation.z == 0 && rotation.w == 0 ? Quaternion.identity : rotation;
            }
            Vector3 Closest(Vector3 p)
            {
                Vector3 l = Quaternion.Inverse(q) * (p - c);
                l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
                return c + q * l;
            }
            public bool Overlaps(Collider other)
            {
                Vector3 p = other.bounds.center;
                for (int i = 0; i < 6; i++)
                {
                    Vector3 a = Closest(p), b = other.ClosestPoint(a);
                    if ((a - b).sqrMagnitude < 1e-8f) return true;
                    p = b;
                }
                return false;
            }
        }

        // One physics step: moves non-kinematic rigidbodies (stopping at solid colliders) and sends
        // OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit for pairs where one side is a body (Rigidbody or CharacterController).
        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> collisionPairs = new HashSet<(Collider, Collider)>();

        public static void Simulate(float step)
        {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                if (body != null && body.gameObject.activeInHierarchy) body.Step(step);

            List<Collider> live = LiveColliders();
            var bodies = new List<Collider>();
            foreach (Collider c in live)
                if (c is CharacterController || c.attachedRigidbody != null) bodies.Add(c);

            var nowTriggers = new HashSet<(Collider, Collider)>();
            var nowCollisions = new HashSet<(Collider, Collider)>();
            foreach (Collider b in bodies)
                foreach (Collider o in live)
                {
                    if (o == b || o.transform.IsChildOf(b.transform) || b.transform.IsChildOf(o.transform)) continue;
                    if (bodies.Contains(o) && o.GetInstanceID() < b.GetInstanceID()) continue;
                    if (!b.Overlaps(o)) continue;
                    var pair = (b, o);
                    if (b.isTrigger || o.isTrigger) nowTriggers.Add(pair);
                    else if (IsDynamic(b) || IsDynamic(o)) nowCollisions.Add(pair);
                }

            foreach (var p in nowTriggers)
            {
                string msg = triggerPairs.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter";
                Send(p.Item1, msg, p.Item2); Send(p.Item2, msg, p.Item1);
            }
            foreach (var p in triggerPairs)
                if (!nowTriggers.Contains(p) && p.Item1 != null && p.Item2 != null && p.Item1.Live && p.Item2.Live)
                { Send(p.Item1, "OnTriggerExit", p.Item2); Send(p.Item2, "OnTriggerExit", p.Item1); }
            foreach (var p in nowCollisions)
            {
                string msg = collisionPairs.Contains(p) ? "OnCollisionStay" : "OnCollisionEnter";
                Send(p.Item1, msg, MakeCollision(p.Item1, p.Item2)); Send(p.Item2, msg, MakeCollision(p.Item2, p.Item1));
            }
            foreach (var p in collisionPairs)
                if (!nowCollisions.Contains(p) && p.Item1 != null && p.Item2 != null && p.Item1.Live && p.Item2.Live)
                { Send(p.Item1, "OnCollisionExit", MakeCollision(p.Item1, p.Item2)); Send(p.Item2, "OnCollisionExit", MakeCollision(p.Item2, p.Item1)); }
            triggerPairs = nowTriggers;
            collisionPairs = nowCollisions;
        }

        static bool IsDynamic(Collider c)
        {
            Rigidbody r = c.attachedRigidbody;
            return c is CharacterController || (r != null && !r.isKinematic);
        }

        /// <summary>
        /// Each collision carries a single contact, with separation left at 0 and the normal
        /// pointing from the other collider's closest point toward this collider's bounds centre,
        /// whereas Unity reports the solver's own contact points and their separations.
        /// </summary>
        static Collision MakeCollision(Collider self, Collider other)
        {
            Vector3 point = other.ClosestPoint(self.bounds.center);
            Vector3 n = self.bounds.center - point;
            Rigidbody a = self.attachedRigidbody, b = other.attachedRigidbody;
            Vector3 rel = (a != null ? a.velocity : Vector3.zero) - (b != null ? b.velocity : Vector3.zero);
            return new Collision
            {
                collider = other,
                relativeVelocity = rel,
                contacts = new[] { new ContactPoint { point = point, normal = n.sqrMagnitude > 0 ? n.normalized : Vector3.up, thisCollider = self, otherCollider = other } }
            };
        }

        static void Send(Collider to, string message, object arg)
        {
            if (to == null || to.gameObject == null) return;
            to.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody r = to.attachedRigidbody;
            if (r != null && r.gameObject != to.gameObject) r.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
