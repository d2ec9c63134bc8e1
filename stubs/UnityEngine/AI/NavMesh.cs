// Stand-in for UnityEngine.AI (AIModule) and Unity.AI.Navigation: paths go straight where no static solid collider is in the way, else
// round it over a grid of one-unit cells (a partial path to the nearest cell reached when the target cannot be); a point samples to the
// ground nearest it (a static solid under it, none over it); a NavMeshAgent walks its path's
// corners; build data kept as plain state.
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
            path.status = NavMeshPathStatus.PathComplete;
            if (!Blocked(sourcePosition, targetPosition)) { path.points = new[] { sourcePosition, targetPosition }; return true; }
            // A* over the cells round the source (8 neighbours, a few hundred cells; a step is open when no static solid lies between the centres).
            float y = sourcePosition.y;
            Vector3 Center(Vector2Int c) => new Vector3(c.x, y, c.y);
            Vector2Int start = new Vector2Int(Mathf.RoundToInt(sourcePosition.x), Mathf.RoundToInt(sourcePosition.z));
            Vector2Int goal = new Vector2Int(Mathf.RoundToInt(targetPosition.x), Mathf.RoundToInt(targetPosition.z));
            var from = new Dictionary<Vector2Int, Vector2Int> { [start] = start };
            var cost = new Dictionary<Vector2Int, float> { [start] = 0f };
            var open = new List<Vector2Int> { start };
            Vector2Int best = start;
            while (open.Count > 0 && cost.Count < 600)
            {
                open.Sort((a, b) => (cost[a] + Vector2Int.Distance(a, goal)).CompareTo(cost[b] + Vector2Int.Distance(b, goal)));
                Vector2Int cell = open[0];
                open.RemoveAt(0);
                if (Vector2Int.Distance(cell, goal) < Vector2Int.Distance(best, goal)) best = cell;
                if (cell == goal) break;
                for (int dx = -1; dx <= 1; dx++)
                    for (int dz = -1; dz <= 1; dz++)
                    {
                        Vector2Int next = new Vector2Int(cell.x + dx, cell.y + dz);
                        float c = cost[cell] + Mathf.Sqrt(dx * dx + dz * dz);
                        if ((dx == 0 && dz == 0) || (cost.TryGetValue(next, out float old) && old <= c) || Blocked(Center(cell), Center(next))) continue;
                        cost[next] = c; from[next] = cell;
                        if (!open.Contains(next)) open.Add(next);
                    }
            }
            var cells = new List<Vector3>();
            for (Vector2Int c = best; c != start; c = from[c]) cells.Insert(0, Center(c));
            bool reached = best == goal && !Blocked(Center(goal), targetPosition);
            if (reached) cells.Add(targetPosition);
            else path.status = NavMeshPathStatus.PathPartial;
            // Corners: from each corner, the farthest cell seen in a straight line.
            var corners = new List<Vector3> { sourcePosition };
            for (int i = -1; i < cells.Count - 1;)
            {
                int j = cells.Count - 1;
                while (j > i + 1 && Blocked(i < 0 ? sourcePosition : cells[i], cells[j])) j--;
                corners.Add(cells[j]);
                i = j;
            }
            path.points = corners.ToArray();
            return true;
        }

        // A static solid (not under an agent, a character controller or a rigidbody; not a trigger) between two points, half a unit over them.
        internal static bool Blocked(Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            float length = d.magnitude;
            if (length < 1e-4f) return false;
            return Array.Exists(Physics.RaycastAll(a + Vector3.up * 0.5f, d / length, length, Physics.AllLayers, QueryTriggerInteraction.Ignore), h => Static(h.collider));
        }

        static bool Static(Collider c) => c.GetComponentInParent<NavMeshAgent>() == null && c.GetComponentInParent<CharacterController>() == null && c.attachedRigidbody == null;

        // On the mesh: ground (a static solid) under the point (from a quarter unit over it down to a unit under it), and no static solid
        // at the point nor half a unit over the ground; ground: that point of the ground.
        static bool Walkable(Vector3 p, out Vector3 ground)
        {
            ground = Vector3.positiveInfinity;
            Vector3 over = p + Vector3.up * 0.25f;
            if (Array.Exists(Physics.OverlapSphere(over, 0.1f, Physics.AllLayers, QueryTriggerInteraction.Ignore), Static)) return false;
            foreach (RaycastHit h in Physics.RaycastAll(over, Vector3.down, 1.25f, Physics.AllLayers, QueryTriggerInteraction.Ignore))
                if (Static(h.collider) && (float.IsInfinity(ground.y) || h.point.y > ground.y)) ground = h.point;
            return !float.IsInfinity(ground.y) && !Array.Exists(Physics.OverlapSphere(ground + Vector3.up * 0.5f, 0.1f, Physics.AllLayers, QueryTriggerInteraction.Ignore), Static);
        }

        // The nearest point of the mesh within maxDistance: the ground under the point, else under the nearest cell centre (searched up to 16 units).
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = Vector3.positiveInfinity, normal = Vector3.up, distance = float.PositiveInfinity, mask = areaMask };
            int r = Mathf.CeilToInt(Mathf.Min(maxDistance, 16f));
            int cx = Mathf.RoundToInt(sourcePosition.x), cz = Mathf.RoundToInt(sourcePosition.z);
            if (Walkable(sourcePosition, out Vector3 g) && Vector3.Distance(g, sourcePosition) <= maxDistance) { hit.position = g; hit.distance = Vector3.Distance(g, sourcePosition); }
            else
                for (int x = cx - r; x <= cx + r; x++)
                    for (int z = cz - r; z <= cz + r; z++)
                    {
                        float dist = Vector3.Distance(new Vector3(x, sourcePosition.y, z), sourcePosition);
                        if (dist > maxDistance || dist >= hit.distance || !Walkable(new Vector3(x, sourcePosition.y, z), out g)) continue;
                        dist = Vector3.Distance(g, sourcePosition);
                        if (dist <= maxDistance && dist < hit.distance) { hit.position = g; hit.distance = dist; }
                    }
            hit.hit = hit.distance <= maxDistance;
            return hit.hit;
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
        int corner;
        Vector3 target => current.points[current.points.Length - 1];

        public bool isOnNavMesh => enabled && gameObject.activeInHierarchy;
        public bool hasPath { get; private set; }
        public NavMeshPathStatus pathStatus => hasPath ? current.status : NavMeshPathStatus.PathComplete;
        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0f;
                float d = Vector3.Distance(transform.position, current.points[corner]);
                for (int i = corner + 1; i < current.points.Length; i++) d += Vector3.Distance(current.points[i - 1], current.points[i]);
                return d;
            }
        }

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
            corner = 1;
            hasPath = true;
            return true;
        }

        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path == null || path.points.Length == 0) return false;
            current.points = path.corners;
            current.status = path.status;
            corner = current.points.Length > 1 ? 1 : 0;
            hasPath = true;
            return true;
        }

        // A disabled agent leaves the navigation mesh: its path is dropped and it is no longer stopped.
        void OnDisable()
        {
            hasPath = isStopped = false;
            current.ClearCorners();
        }

        // Called once a frame by the frame loop (Unity moves agents itself): a walk at `speed` from corner to corner of the path,
        // stopping `stoppingDistance` short of its end.
        public void Update()
        {
            if (!isOnNavMesh || !hasPath || isStopped) { velocity = Vector3.zero; return; }
            float dt = Time.deltaTime;
            Vector3 pos = transform.position;
            while (corner < current.points.Length - 1 && Vector3.Distance(pos, current.points[corner]) <= 0.001f) corner++;
            float remaining = remainingDistance;
            if (remaining <= Mathf.Max(stoppingDistance, 0.001f))
            {
                velocity = Vector3.zero;
                if (remaining <= 0.001f) { hasPath = false; current.ClearCorners(); }
                return;
            }
            Vector3 to = current.points[corner] - pos;
            float dist = to.magnitude;
            float step = Mathf.Min(speed * dt, dist, remaining - Mathf.Min(stoppingDistance, remaining));
            Vector3 dir = to / dist;
            // The navmesh ends at the level's fixed solid colliders (walls, doors, props): a walk stops before one.
            if (NavMesh.Blocked(pos, pos + dir * (step + radius))) { velocity = Vector3.zero; hasPath = false; current.ClearCorners(); return; }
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
