// Stand-in for UnityEngine.AI (AIModule) and Unity.AI.Navigation: a NavMeshAgent that walks straight to its destination; straight-line NavMesh queries; build data kept as plain state.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }
    public enum NavMeshBuildSourceShape { Mesh = 0, Terrain = 1, Box = 2, Sphere = 3, Capsule = 4, ModifierBox = 5 }

    public class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];
        public NavMeshPathStatus status = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners => (Vector3[])points.Clone();
        public void ClearCorners() { points = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    public struct NavMeshHit
    {
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public int mask;
        public bool hit;
    }

    public class NavMeshData : Object
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Bounds sourceBounds;
        public NavMeshData() { }
        public NavMeshData(int agentTypeID) { }
    }

    public struct NavMeshDataInstance
    {
        internal NavMeshData data;
        public bool valid => data != null && NavMesh.loaded.Contains(data);
        public void Remove() { if (data != null) NavMesh.loaded.Remove(data); }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID;
        public float agentRadius;
        public float agentHeight;
        public float agentClimb;
        public float agentSlope;
        public float minRegionArea;
        public bool overrideVoxelSize;
        public float voxelSize;
        public bool overrideTileSize;
        public int tileSize;
        public bool preserveTilesOutsideBounds;
        public uint maxJobWorkers;
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform;
        public Vector3 size;
        public NavMeshBuildSourceShape shape;
        public int area;
        public Object sourceObject;
        public Component component;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static readonly List<NavMeshData> loaded = new List<NavMeshData>();

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.points = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = areaMask, hit = true };
            return true;
        }

        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            if (navMeshData != null && !loaded.Contains(navMeshData)) loaded.Add(navMeshData);
            return new NavMeshDataInstance { data = navMeshData };
        }

        public static void RemoveAllNavMeshData() => loaded.Clear();
    }

    public static class NavMeshBuilder
    {
        public static bool UpdateNavMeshData(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            if (data == null) return false;
            data.sourceBounds = localBounds;
            return true;
        }

        public static AsyncOperation UpdateNavMeshDataAsync(NavMeshData data, NavMeshBuildSettings buildSettings, List<NavMeshBuildSource> sources, Bounds localBounds)
        {
            UpdateNavMeshData(data, buildSettings, sources, localBounds);
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public int areaMask = NavMesh.AllAreas;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool isStopped;
        public Vector3 velocity { get; set; }

        readonly NavMeshPath current = new NavMeshPath();
        Vector3 target;

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool hasPath { get; private set; }
        public NavMeshPathStatus pathStatus => hasPath ? current.status : NavMeshPathStatus.PathComplete;
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

        public NavMeshPath path
        {
            get { var p = new NavMeshPath { status = current.status }; p.points = current.corners; return p; }
            set => SetPath(value);
        }

        public Vector3 destination
        {
            get => hasPath ? target : transform.position;
            set => SetDestination(value);
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            NavMesh.CalculatePath(transform.position, target, areaMask, current);
            this.target = target;
            hasPath = true;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path == null || path.points.Length == 0) return false;
            current.points = path.corners;
            current.status = path.status;
            target = current.points[current.points.Length - 1];
            hasPath = true;
            return true;
        }

        // The navmesh ends at the level's fixed solid colliders (walls, doors, props): a straight walk stops before one.
        static bool Blocked(Vector3 pos, Vector3 dir, float distance)
        {
            foreach (RaycastHit hit in Physics.RaycastAll(pos + Vector3.up * 0.5f, dir, distance, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                if (hit.collider.attachedRigidbody == null && hit.collider.GetComponentInParent<NavMeshAgent>() == null
                    && hit.collider.GetComponentInParent<CharacterController>() == null) return true;
            return false;
        }

        // Called once a frame by the frame loop (Unity moves agents itself): a straight walk at `speed`.
        public void Update()
        {
            if (!isOnNavMesh || !hasPath || isStopped) { velocity = Vector3.zero; return; }
            float dt = Time.deltaTime;
            Vector3 pos = transform.position;
            Vector3 to = target - pos;
            float dist = to.magnitude;
            if (dist <= Mathf.Max(stoppingDistance, 0.001f))
            {
                velocity = Vector3.zero;
                if (dist <= 0.001f) { hasPath = false; current.ClearCorners(); }
                return;
            }
            float step = Mathf.Min(speed * dt, dist - Mathf.Min(stoppingDistance, dist));
            Vector3 dir = to / dist;
            if (Blocked(pos, dir, step + radius)) { velocity = Vector3.zero; hasPath = false; current.ClearCorners(); return; }
            velocity = dt > 0f ? dir * (step / dt) : Vector3.zero;
            if (updatePosition) transform.position = pos + dir * step;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}

namespace Unity.AI.Navigation
{
    public class NavMeshSurface : MonoBehaviour
    {
    }
}
