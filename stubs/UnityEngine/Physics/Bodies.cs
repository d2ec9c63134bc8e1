// Stand-in for UnityEngine (PhysicsModule): Rigidbody state and motion, CharacterController (a vertical capsule whose Move stops at solid colliders).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, CollidedSides = 1, Above = 2, CollidedAbove = 2, Below = 4, CollidedBelow = 4 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;
        Vector3 pendingForce;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingForce += force / mass; break;
                case ForceMode.Acceleration: pendingForce += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }

        /// <summary>
        /// MovePosition sets transform.position at once in this stub, while Unity applies it to the
        /// body during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
        public void Move(Vector3 position, Quaternion rotation) { transform.position = position; transform.rotation = rotation; }

        /// <summary>
        /// Step moves only position: angularVelocity and angularDrag are never read, so unlike a
        /// Unity Rigidbody a body here never turns by itself.
        /// </summary>
        internal void Step(float dt)
        {
            if (isKinematic) { pendingForce = Vector3.zero; return; }
            velocity += (pendingForce + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
            pendingForce = Vector3.zero;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0;
            Vector3 move = velocity * dt;
            float dist = move.magnitude;
            if (dist < 1e-7f) return;
            Vector3 dir = move / dist;
            Vector3 from = transform.position;
            float best = float.MaxValue; Vector3 normal = Vector3.zero;
            foreach (Collider c in Physics.LiveColliders())
            {
                if (c.isTrigger || c.transform.IsChildOf(transform)) continue;
                if (c.Cast(from, dir, 0f, dist, out float t, out Vector3 n, out _) && t < best) { best = t; normal = n; }
            }
            if (best <= dist)
            {
                transform.position = from + dir * Mathf.Max(0f, best - 0.001f);
                velocity -= normal * Vector3.Dot(velocity, normal);
            }
            else transform.position = from + move;
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>
        /// slopeLimit, stepOffset and skinWidth are never read by Move in this stub, while Unity's
        /// controller uses them to climb steps and limit walkable slopes.
        /// </summary>
        public float slopeLimit = 45f;
        public float stepOffset = 0.3f;
        public float skinWidth = 0.08f;
        public float minMoveDistance = 0.001f;
        public bool detectCollisions = true;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }

        internal override Kind ShapeKind => Kind.Capsule;
        internal override void GetCapsule(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z));
            float half = Mathf.Max(0f, height * Mathf.Abs(s.y) * 0.5f - r);
            Vector3 c = transform.TransformPoint(center);
            a = c - Vector3.up * half; b = c + Vector3.up * half;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            GetCapsule(out Vector3 a0, out Vector3 b0, out float r);
            float len = motion.magnitude;
            if (len >= minMoveDistance)
            {
                Vector3 lo = Vector3.Min(a0, a0 + motion) - Vector3.one * (r + 0.1f), hi = Vector3.Max(b0, b0 + motion) + Vector3.one * (r + 0.1f);
                Bounds swept = new Bounds((lo + hi) * 0.5f, hi - lo);
                var solids = new List<Collider>();
                foreach (Collider c in Physics.LiveColliders())
                    if (!c.isTrigger && c != this && !c.transform.IsChildOf(transform) && PhysicsMath.BoundsOverlap(swept, c.bounds)
                        && !Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer)) solids.Add(c);
                int steps = Mathf.Clamp(Mathf.CeilToInt(len / Mathf.Max(0.01f, r * 0.5f)), 1, 64);
                Vector3 step = motion / steps;
                for (int i = 0; i < steps; i++)
                {
                    transform.position += step;
                    flags |= Resolve(solids);
                }
            }
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
            return flags;
        }

        // Pushes the capsule out of every solid it sinks into; the push direction tells where the contact is.
        CollisionFlags Resolve(List<Collider> solids)
        {
            CollisionFlags flags = CollisionFlags.None;
            for (int iter = 0; iter < 3; iter++)
            {
                bool moved = false;
                foreach (Collider c in solids)
                {
                    GetCapsule(out Vector3 a, out Vector3 b, out float r);
                    Vector3 p = PhysicsMath.ClosestOnSegment(a, b, c.bounds.center);
                    Vector3 q = c.ClosestPoint(p);
                    for (int k = 0; k < 3; k++) { p = PhysicsMath.ClosestOnSegment(a, b, q); q = c.ClosestPoint(p); }
                    Vector3 d = p - q;
                    float dist = d.magnitude;
                    if (dist >= r + 0.001f) continue;
                    Vector3 n; float push;
                    if (dist > 1e-5f) { n = d / dist; push = r - dist; }
                    else { n = c.ExitNormal(p, out float depth); push = r + Mathf.Max(0f, depth); }
                    flags |= n.y > 0.7f ? CollisionFlags.Below : n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
                    if (push > 0f) { transform.position += n * push; moved = true; }
                }
                if (!moved) break;
            }
            return flags;
        }
    }
}
