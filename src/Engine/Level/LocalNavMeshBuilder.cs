/*
 * Builds and updates a runtime navmesh over a rectangular world region divided into square tiles.
 * Colliders found in that region become NavMeshBuildSource entries, and three parallel lists share
 * one index per collider: the collider, its source, and the grid tile centers along its outline.
 * Each change puts tile centers on _tileUpdateQueue. GenerateMesh drains that queue synchronously,
 * while the coroutine started by Initialize drains it one tile at a time, and each tile is rebuilt
 * inside bounds from QuantizedBounds. Instance is assigned in Awake, so the static entry points
 * need the component to have awakened, and grid snapping gives zero until CalculateTilePositions
 * has set the tile size.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.AI;


public class LocalNavMeshBuilder : MonoBehaviour
{
    /// <summary>
    /// The x and z components size the tile grid and the collider search box. The y component sets
    /// the height of each tile's build bounds, and a zero vector triggers the warning in Awake.
    /// </summary>
    [Header("World")]
    [SerializeField] private Vector3 _worldSize;
    [Tooltip("Bottom-left corner of the world")]
    [SerializeField] private Vector3 _worldOrigin;

    /// <summary>
    /// These are copied into the build settings once in Awake, so editing them after that has no
    /// effect on later builds.
    /// </summary>
    [Header("NavMesh Agent Settings")]

    [SerializeField] private float _agentRadius = 1f;
    [SerializeField] private float _agentHeight = 2f;
    [SerializeField] private float _agentStepHeight = 0.75f;
    
    [SerializeField, Range(0f, 60f)] private float _agentMaxSlope = 25f;


    /// <summary>
    /// ~0 sets every bit, so by default colliders on all layers are collected. _tileSize is counted
    /// in voxels: 512 tiles of 0.125 voxels make one tile 64 world units wide.
    /// </summary>
    [Header("NavMesh Settings")]

    [SerializeField] private LayerMask _includeLayers = ~0;
    [SerializeField] private float _voxelSize = .125f;
    [SerializeField] private int _tileSize = 512;
    [SerializeField] private float _minRegionArea = 10f;


    /// <summary>
    /// Set by whichever instance last ran Awake or Start. The static Initialize and GenerateMesh
    /// act only through it.
    /// </summary>
    public static LocalNavMeshBuilder Instance;


    /// <summary>
    /// These keep their default of zero here, and Awake copies the agent type and worker count into
    /// the settings as they are.
    /// </summary>
    private int _agentTypeID;
    private int _defaultArea;
    private uint _maxJobWorkers;
    private NavMeshData _navMesh;
    private NavMeshDataInstance _navInstance;

    /// <summary>
    /// Stays zero until CalculateTilePositions runs, and while it is zero SnapToGrid returns
    /// Vector3.zero.
    /// </summary>
    private float _tileSizeInUnits;
    private Vector3 _worldHalfExtents;

    // Keep refs with sources list
    private List<NavMeshBuildSource> _sources = new List<NavMeshBuildSource>();
    /// <summary>
    /// Index i in _colliders, _sources and _colliderTiles always describes the same collider, so
    /// every add or remove must touch all three at that index.
    /// </summary>
    [SerializeField]
    private List<Collider> _colliders = new List<Collider>();
    /// <summary>
    /// Snapped tile centers along each collider's footprint outline, used to re-queue exactly those
    /// tiles when the collider is removed or re-added.
    /// </summary>
    private List<List<Vector3>> _colliderTiles = new List<List<Vector3>>();

    // Build settings
    private NavMeshBuildSettings _settings;

    /// <summary>
    /// Each tile is rebuilt with bounds 1.25 times the tile width, so the bounds of neighbouring
    /// tiles overlap.
    /// </summary>
    private Vector3 _boundsSize;
    /// <summary>
    /// UpdateTile skips positions already queued, but CalculateTilePositions enqueues without
    /// checking.
    /// </summary>
    private Queue<Vector3> _tileUpdateQueue = new Queue<Vector3>();

    /// <summary>
    /// Raised by GenerateMesh and cleared by Update once nothing is queued or pending, only so the
    /// elapsed time can be logged.
    /// </summary>
    private bool building;
    private DateTime buildingStartedTime;

    /// <summary>
    /// Removing first queues the tiles under the old outline, and re-adding with update queues the
    /// tiles under the new one, so both the old and the new footprint get rebuilt.
    /// </summary>
    internal void CheckCollider(Collider boxCollider)
    {
        RemoveBuildSource(boxCollider);
        AddBuildSource(boxCollider, true);
    }

    /// <summary>
    /// The override flags make the inspector voxel and tile sizes take effect.
    /// preserveTilesOutsideBounds keeps already built tiles when a later update covers only one
    /// tile's bounds.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        // Create settings
        _settings = new NavMeshBuildSettings
        {
            agentTypeID = _agentTypeID,
            agentRadius    = _agentRadius,
            agentHeight    = _agentHeight,
            agentClimb     = _agentStepHeight,
            agentSlope       = _agentMaxSlope,
            minRegionArea    = _minRegionArea,
            overrideVoxelSize = true,
            voxelSize = _voxelSize,
            overrideTileSize = true,
            tileSize  = _tileSize,
            preserveTilesOutsideBounds = true,
            maxJobWorkers = _maxJobWorkers
        };

        if (_worldSize == Vector3.zero)
        {
            Debug.LogWarning("World size not set, navigation builder won't work!");
        }
    }

    /// <summary>
    /// Only the three parallel lists are emptied. Queued tiles and navmesh data already built stay
    /// as they are.
    /// </summary>
    public void ClearAllNavMeshes()
    {
        _sources.Clear();
        _colliders.Clear();
        _colliderTiles.Clear();
    }

    /// <summary>
    /// Every later tile update writes into this one NavMeshData, so static calls made before Start
    /// find _navMesh still null.
    /// </summary>
    private void Start()
    {
        Instance = this;

        // Construct and add navmesh
        _navMesh = new NavMeshData();
        _navInstance = NavMesh.AddNavMeshData(_navMesh);
    }

    /// <summary>
    /// RemoveAllNavMeshData unregisters every navmesh in the scene, not only the one this component
    /// added.
    /// </summary>
    private void OnDestroy()
    {
        NavMesh.RemoveAllNavMeshData();
    }

    /// <summary>
    /// Enqueues no tiles and does not compute the tile size. The coroutine only rebuilds tiles that
    /// later calls such as AddBuildSource with update, RemoveBuildSource or UpdateTiles put on the
    /// queue.
    /// </summary>
    public static void Initialize()
    {
        Instance.CollectSources();
        Instance.StartCoroutine(Instance.ProcessQueue());
    }

    /// <summary>
    /// The grid is computed before sources are collected so that outline points snap with a real
    /// tile size. The whole queue is then rebuilt on the calling thread, and Update logs the time
    /// on the next frame.
    /// </summary>
    public static void GenerateMesh()
    {
        Instance.CalculateTilePositions();
        Instance.CollectSources();
        Instance.building = true;
        Instance.buildingStartedTime = DateTime.Now;
        Instance.ProcessQueue_Normal();
    }
    /// <summary>
    /// After RemoveAt, i is stepped back so the operation that shifted into slot i is still
    /// checked.
    /// </summary>
    private void Update()
    {
        if (Instance.building && !IsBuilding()) {
            Instance.building = false;

            var diff = DateTime.Now - Instance.buildingStartedTime;
            Debug.Log("[Nav Mesh Building COMPLETED in --- " + diff.ToString());
        }

        for (int i = 0; i < operations.Count; i++) {
            if (operations[i].isDone) {
                operations.RemoveAt(i);
                i--;
            }
        }
    }

    public bool IsBuilding() {
        return _tileUpdateQueue.Count > 0 || operations.Count > 0;
    }

    /// <summary>
    /// Each UpdateNavMeshData call blocks until its tile is built, so this returns only when the
    /// queue is empty.
    /// </summary>
    private void ProcessQueue_Normal() {
        while (_tileUpdateQueue.Count > 0) {
            Vector3 position = _tileUpdateQueue.Dequeue();
            var bounds = QuantizedBounds(position);
            NavMeshBuilder.UpdateNavMeshData(_navMesh, _settings, _sources, bounds);
        }
    }

    /// <summary>
    /// Holds the asynchronous builds started by ProcessQueue. Update prunes them once they are
    /// done, and IsBuilding counts them.
    /// </summary>
    List<AsyncOperation> operations = new List<AsyncOperation>();
    /// <summary>
    /// Runs forever. Each pass dequeues at most one tile and waits for its build to finish before
    /// yielding another frame, so tiles rebuild strictly one after another.
    /// </summary>
    private IEnumerator ProcessQueue() {
        while (true) {
            if (_tileUpdateQueue.Count > 0) {
                Vector3 position = _tileUpdateQueue.Dequeue();
                var bounds = QuantizedBounds(position);
                var buildOp = NavMeshBuilder.UpdateNavMeshDataAsync(_navMesh, _settings, _sources, bounds);
                
                operations.Add(buildOp);
                yield return buildOp;

            }
            yield return null;
        }
    }

    /// <summary>
    /// The box is centered on the world's x/z middle at y 0. With origin (0,0,0) and size
    /// (100,20,100), it is centered at (50,0,50) with half extents (50,10,50), spanning y -10 to 10
    /// whatever origin.y is. Sources are added without update, so nothing is queued here.
    /// </summary>
    private void CollectSources() {
        _worldHalfExtents = _worldSize * 0.5f;
        var physicsObjects = Physics.OverlapBox(new Vector3(_worldOrigin.x + _worldHalfExtents.x, 0f, _worldOrigin.z + _worldHalfExtents.z), _worldHalfExtents, Quaternion.identity, _includeLayers);

        if (physicsObjects.Length == 0) {
            return;
        }

        for (int i = 0; i < physicsObjects.Length; i++) {
            AddBuildSource(physicsObjects[i]);
        }
    }

    /// <summary>
    /// Colliders are matched by instance ID. Tiles under the old outline are queued before its tile
    /// list is removed, because UpdateColliderTiles reads that list by index.
    /// </summary>
    public void RemoveBuildSource(Collider collider)
    {
        var index = _colliders.FindIndex(s => s.GetInstanceID() == collider.GetInstanceID());
        if (index == -1)
            return;

        _colliders.RemoveAt(index);
        _sources.RemoveAt(index);
        UpdateColliderTiles(index);
        _colliderTiles.RemoveAt(index);
    }

    /// <summary>
    /// Null colliders, triggers, colliders already tracked and terrain colliders are skipped. The
    /// collider enters _colliders early and is taken back out on each mesh failure, so the lists
    /// stay aligned.
    /// </summary>
    public void AddBuildSource(Collider collider, bool update = false)
    {
        if (collider == null || collider.isTrigger)
            return;

        if (_colliders.Contains(collider))
            return;

        var shape = GetColliderShape(collider);

        if (shape == NavMeshBuildSourceShape.Terrain)
            return;

        var source = new NavMeshBuildSource
        {
            shape = shape
        };

        _colliders.Add(collider);
        BuildSourceTag tag = collider.GetComponent<BuildSourceTag>();
        if (tag != null)
            source.area = tag.AreaID;

        // A collider that GetColliderShape maps to Box but that is not a BoxCollider keeps this
        // unit size and a zero position.
        Vector3 center = Vector3.zero;
        Vector3 size = Vector3.one;
        
        // The mesh comes from the object's MeshFilter, not from the collider, and objects without
        // a filter or mesh are dropped. The local mesh bounds become the footprint used for the
        // outline tiles.
        if (shape == NavMeshBuildSourceShape.Mesh) {
            var meshFilter = collider.GetComponent<MeshFilter>();
            var meshCol = collider as MeshCollider;
            if (meshFilter == null) {
                _colliders.Remove(collider);
                return;
            }

            var sharedMesh = meshFilter.sharedMesh;
            if (sharedMesh == null) {
                _colliders.Remove(collider);
                return;
            }

            source.sourceObject = sharedMesh;
            source.transform = meshFilter.transform.localToWorldMatrix;

            center = sharedMesh.bounds.center;
            size = sharedMesh.bounds.size;
        } else {
            // The position is the transform position plus the collider's local center offset,
            // combined with the collider's rotation and local scale. Spheres use the radius on
            // every axis, and capsules use radius, height, radius.
            Vector3 pos = Vector3.zero;

            source.component = collider;
            switch (source.shape) {
                case NavMeshBuildSourceShape.Box:
                    var box = collider as BoxCollider;
                    if (box != null) {
                        center = box.center;

                        pos = box.transform.position + center;
                        size = box.size;
                    }
                    break;
                case NavMeshBuildSourceShape.Sphere:
                    var sphere = collider as SphereCollider;
                    if (sphere != null) {
                        center = sphere.center;
                        pos = sphere.transform.position + center;
                        size = Vector3.one * sphere.radius;
                    }
                    break;
                case NavMeshBuildSourceShape.Capsule:
                    var capsule = collider as CapsuleCollider;
                    if (capsule != null) {
                        center = capsule.center;
                        pos = capsule.transform.position + center;
                        size = new Vector3(capsule.radius, capsule.height, capsule.radius);
                    }
                    break;
            }

            source.transform = Matrix4x4.TRS(pos, collider.transform.rotation, collider.transform.localScale);
            source.size = size;
        }
        // This is reached only after every early return, so _sources gains an entry exactly when
        // _colliders keeps one.
        _sources.Add(source);

        // collider bounds calculation
        var tilePositions = GetColliderTilePositions(collider, center, size);
        _colliderTiles.Add(tilePositions);

        // The new collider sits at the last index, so only its own outline tiles are queued.
        if(update)
            UpdateColliderTiles(_colliderTiles.Count - 1);
    }

    /// <summary>
    /// The four corners are center ± half size on x and z, moved to world space. Each edge is
    /// walked in at most 1-unit steps: an edge 2.5 long gives 3 samples at 0, 0.83 and 1.67. Every
    /// sample is snapped to a tile center and kept once. A zero-length edge gives amount 0 and adds
    /// nothing.
    /// </summary>
    private List<Vector3> GetColliderTilePositions(Collider collider, Vector3 center, Vector3 size) {
        Vector3[] corners = new Vector3[4];
        corners[0] = collider.transform.TransformPoint(center + new Vector3(-size.x, 0f, size.z) * 0.5f);
        corners[1] = collider.transform.TransformPoint(center + new Vector3(size.x, 0f, size.z) * 0.5f);
        corners[2] = collider.transform.TransformPoint(center + new Vector3(size.x, 0f, -size.z) * 0.5f);
        corners[3] = collider.transform.TransformPoint(center + new Vector3(-size.x, 0f, -size.z) * 0.5f);

        var tilePositions = new List<Vector3>();
        for (int i = 0; i < corners.Length; i++) {
            Vector3 p1 = corners[i];
            Vector3 p2 = i == corners.Length - 1 ? corners[0] : corners[i + 1];

            Vector3 dir = (p2 - p1).normalized;
            var distance = Vector3.Distance(p1, p2);

            int amount = Mathf.CeilToInt(distance);
            float step = distance / amount;
            for (int j = 0; j < amount; j++) {
                Vector3 pos = p1 + j * step * dir;
                
                pos = SnapToGrid(pos);

                if (!tilePositions.Contains(pos))
                    tilePositions.Add(pos);
            }
        }
        return tilePositions;
    }

    /// <summary>
    /// Snaps the corners of a square of side 2 × radius and steps between them one tile at a time.
    /// With 64-unit tiles, point (100,0,100) and radius 10, both corners snap to (96,96), yielding
    /// that single tile.
    /// </summary>
    private List<Vector3> GetTilePositionsInRadius(Vector3 position, float radius) {
        Vector3 corner1 = position + new Vector3(-radius, 0f, radius);
        Vector3 corner2 = position + new Vector3(radius, 0f, -radius);
        corner1 = SnapToGrid(corner1);
        corner2 = SnapToGrid(corner2);

        var positions = new List<Vector3>();
        for (float x = corner1.x; x <= corner2.x; x += _tileSizeInUnits) 
            for (float z = corner2.z; z <= corner1.z; z += _tileSizeInUnits) {
                var pos = new Vector3(x, 0f, z);
                positions.Add(SnapToGrid(pos));
            }
        return positions;
    }

    /// <summary>
    /// UpdateTile drops centers outside the world and centers already queued.
    /// </summary>
    public void UpdateTiles(Vector3 position, float radius) {
        var currentPositions = GetTilePositionsInRadius(position, radius);
        currentPositions.ForEach(o => UpdateTile(o));
    }

    /// <summary>
    /// Types are compared exactly, so subclasses and other collider types fall through to Box.
    /// </summary>
    private static NavMeshBuildSourceShape GetColliderShape(Collider collider) {
        if (collider.GetType() == typeof(BoxCollider))
            return NavMeshBuildSourceShape.Box;
        
        if (collider.GetType() == typeof(SphereCollider))
            return NavMeshBuildSourceShape.Sphere;
        
        if (collider.GetType() == typeof(CapsuleCollider))
            return NavMeshBuildSourceShape.Capsule;
        
        if (collider.GetType() == typeof(MeshCollider))
            return NavMeshBuildSourceShape.Mesh;
        
        if (collider.GetType() == typeof(TerrainCollider))
            return NavMeshBuildSourceShape.Terrain;
        
        return NavMeshBuildSourceShape.Box;
    }

    /// <summary>
    /// With world x 200 and 64-unit tiles, ceil(3.125) gives 4 columns centered at origin + 32, 96,
    /// 160 and 224. The last center lies past the world edge. Rows are enqueued with z in the outer
    /// loop.
    /// </summary>
    private void CalculateTilePositions()
    {
        _tileSizeInUnits = _tileSize * _voxelSize;
        _boundsSize = new Vector3(_tileSizeInUnits, _worldSize.y, _tileSizeInUnits) * 1.25f;

        float halfTile = _tileSizeInUnits * 0.5f;


        int xTiles = (int)Mathf.Ceil(_worldSize.x / _tileSizeInUnits);
        int zTiles = (int)Mathf.Ceil(_worldSize.z / _tileSizeInUnits);

        Vector3 position;
        for (int z = 0; z < zTiles; z++) {
            for (int x = 0; x < xTiles; x++) {
                position = new Vector3( 
                    x * _tileSizeInUnits + _worldOrigin.x + halfTile, 
                    0f, 
                    z * _tileSizeInUnits + _worldOrigin.z + halfTile);
                _tileUpdateQueue.Enqueue(position);
            }
        }
    }


    /// <summary>
    /// The bounds test uses the raw position, before snapping. The duplicate check scans the whole
    /// queue, and callers ignore the return value.
    /// </summary>
    private bool UpdateTile(Vector3 position) {
        if (!PositionWithinBounds(position))
            return false;
        
        position = SnapToGrid(position);
        if (_tileUpdateQueue.Contains(position)) 
            return false;

        _tileUpdateQueue.Enqueue(position);
        return true;
    }

    /// <summary>
    /// An index past the end of the list is ignored.
    /// </summary>
    private void UpdateColliderTiles(int colliderIndex)
    {
        if (_colliderTiles.Count - 1 < colliderIndex)
            return;

        for (int i = 0; i < _colliderTiles[colliderIndex].Count; i++)
        {
            UpdateTile(_colliderTiles[colliderIndex][i]);
        }
    }

    /// <summary>
    /// Subtracting the navmesh position moves a world tile center into the data's local space. Data
    /// made with the default constructor, as in Start, sits at the origin.
    /// </summary>
    private Bounds QuantizedBounds(Vector3 position) {
        var center = position;

        if (_navMesh != null) {
            center += _navMesh.position * -1f;
        }

        return new Bounds(SnapToGrid(center), _boundsSize);
    }

    /// <summary>
    /// x and z are rounded and integer-divided by the truncated tile size, which truncates toward
    /// zero. Then half a tile is added with the coordinate's sign. With 64-unit tiles, 100 becomes
    /// 96, -100 becomes -96 and -10 becomes -32, while y is always 0.
    /// </summary>
    private Vector3 SnapToGrid(Vector3 position) {
        if (_tileSizeInUnits == 0f)
            return Vector3.zero;
        
        int signX = position.x >= 0 ? 1 : -1;
        int signZ = position.z >= 0 ? 1 : -1;

        position.x = Mathf.Round(position.x);
        position.z = Mathf.Round(position.z);

        Vector3 newPosition = new Vector3
        {
            x = (int)position.x / (int)_tileSizeInUnits * _tileSizeInUnits + _tileSizeInUnits * 0.5f * signX,
            y = 0f,
            z = (int)position.z / (int)_tileSizeInUnits * _tileSizeInUnits + _tileSizeInUnits * 0.5f * signZ
        };

        return newPosition;
    }

    /// <summary>
    /// Inclusive on all four edges, and only x and z are checked.
    /// </summary>
    private bool PositionWithinBounds(Vector3 position)
    {
        return
            position.x >= _worldOrigin.x &&
            position.z >= _worldOrigin.z &&
            position.x <= _worldOrigin.x + _worldSize.x &&
            position.z <= _worldOrigin.z + _worldSize.z;
    }
}
