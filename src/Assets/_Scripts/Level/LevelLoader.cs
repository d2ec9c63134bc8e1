/*
 * Builds a playable level from a saved map and answers grid queries about it afterwards.
 * LoadMap_Staged fixes the order of work. LoadMap_Start parses the file into header and either
 * data or dataOld. LoadMap_Blocks instantiates block prefabs layer by layer and fills the layers
 * and groundBlocks grids. _LoadMap or _LoadMapOld then spawns decor, pickups, actors and enemies
 * and takes blocks that must stay separate out of the merge lists. MergeMeshes combines what is
 * left into master meshes and attaches sticky objects. The static members all go through the
 * instance set in Awake, so they only work once Awake has run.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.ProBuilder;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using LevelEditorDefines;

/// <summary>
/// Stores itself in the static instance in Awake. Every static accessor below dereferences that
/// instance without a null check, except LoadingProgress.
/// </summary>
public class LevelLoader : MonoBehaviour {
    /// <summary>
    /// Stage marker written by SetState. The staged coroutine sets start and then settingUp. Update
    /// is the only reader, and it only moves start on to loadingBlocks.
    /// </summary>
    private enum LoadingState {
        none,
        start,
        loadingBlocks,
        buildingNavigationMesh,
        loadingObjects,
        settingUp,
        done
    }

    [Header("References")]
    public Level level;
    public Minimap minimap;
    public ChunkManager chunkManager;

    private static readonly int TILE_FIREPLACE = 88;

    /// <summary>
    /// Block prefabs used by PlaceBlock. Each must contain a GameWall in its hierarchy with the
    /// MeshFilter on the GameWall's object. The loader rotates, and Merge destroys,
    /// wall.transform.parent as the block's root.
    /// </summary>
    [Header("Construction Shapes")]
    public GameObject shapeWall;
    public GameObject shapeFence;
    public GameObject shapeFenceCorner;
    public GameObject shapeFloor;
    public GameObject shapeFloorHalf;
    public GameObject shapeFloorQuart;
    public GameObject shapeCeiling;
    public GameObject shapeCeilingHalf;
    public GameObject shapeCeilingQuart;
    public GameObject shapeWater;
    public GameObject shapeEdge;
    public GameObject shapeEdgeCorner;
    public GameObject shapeEdgeU;

    /// <summary>
    /// Master filters that Merge fills with the combined geometry of the matching list. Each needs
    /// a MeshCollider, because Merge assigns the combined mesh to it. The six water masters are
    /// moved under containerWater after merging.
    /// </summary>
    public MeshFilter meshFloor;
    public MeshFilter meshWalls;
    public MeshFilter meshCeiling;
    public MeshFilter meshWater;
    public MeshFilter meshWaterLight;
    public MeshFilter meshWaterSewage;
    public MeshFilter meshWaterLava;
    public MeshFilter meshWaterBlood;
    public MeshFilter meshWaterGore;
    public MeshFilter meshFence;

    /// <summary>
    /// Scene groupings created in Awake. containerWater is an inspector reference instead and is
    /// only reparented under world, so it must be assigned.
    /// </summary>
    private Transform world;
    private Transform containerEnemy;
    private Transform containerDecor;
    private Transform containerPickups;
    private Transform containerActors;
    private Transform containerBlocks;
    public Transform containerWater;

    [Header("Other Prefabs")]
    public GameObject wallInteractor;
    public GameObject scrollingPartSwamp;

    /// <summary>
    /// Static so that PlayMusic and PlayAmbient can read it. Text maps reuse the existing object,
    /// while binary maps replace it with the deserialized one.
    /// </summary>
    public static LevelEditorDefines.MapHeader header;
    private LoadingState state;
    /// <summary>
    /// Parsed contents of any map whose format is not 0; text maps always end up here.
    /// LoadMap_Blocks picks data when it is non-null and otherwise falls back to dataOld.
    /// </summary>
    private LevelEditorDefines.SmData data;
    /// <summary>
    /// Contents of format-0 binary maps, read by LoadMap_Blocks and _LoadMapOld.
    /// </summary>
    private LevelEditorDefines.SaveMapData dataOld;
    /// <summary>
    /// Kept as a field so that the object loaders can close it again at their end; LoadMap_Start
    /// already closes it after parsing.
    /// </summary>
    private FileStream fs;
    private Task loadingTask;
    /// <summary>
    /// Set when the merge starts, so MergeMeshes does its merging at most once per component.
    /// </summary>
    private bool meshesMerged;

    /// <summary>
    /// Parents for pickups and enemies, used by other code that spawns them at runtime.
    /// </summary>
    public static Transform ContainerPickups { get { return instance.containerPickups; } }
    public static Transform ContainerEnemies { get { return instance.containerEnemy; } }
    static LevelLoader instance = null;

    /// <summary>
    /// World position one step in front of the level-end actor. It is set only while a minimap
    /// exists and stays zero otherwise.
    /// </summary>
    public static Vector3 LevelEndPos { get { return instance.levelEndPos; } }
    public List<PowerNode> LevelStartActivators { get { return levelStartActivators; } }
    private List<InvisibleWall> invisibleWalls = new List<InvisibleWall>();

    private List<LiquidRiser> liquidRisers = new List<LiquidRiser>();
    private List<GameWall> gameWalls = new List<GameWall>();
    public List<Transform> sinkToWaterOnStart = new List<Transform>();
    public List<MeshRenderer> meshRenderersToShadeOnStart = new List<MeshRenderer>();

    /// <summary>
    /// layer is world y + 3, and x and y are grid indices already shifted by MAP_CENTER - 1, as in
    /// PlaceBlock. Floors and ceilings are never stored, so those cells return null, and
    /// out-of-range indices throw.
    /// </summary>
    public static GameWall GetWall(int layer, int x, int y) {
        return instance.layers[layer].walls[x, y];
    }

    /// <summary>
    /// One horizontal slice of the grid. walls holds the GameWall occupying each cell. shade holds
    /// the per-cell darkness parameter that GetShadeValue turns into a brightness, 0.1 darker per
    /// unit.
    /// </summary>
    struct MapLayer {
        public GameWall[,] walls;
        public int[,] shade;
    }
    /// <summary>
    /// Seven layers, covering world y from -3 to 3, with index = y + 3.
    /// </summary>
    MapLayer[] layers = new MapLayer[7];

    /// <summary>
    /// Walkability marks indexed [x, z, layer]. LoadMap_Blocks fills it with a fixed +63 offset;
    /// IsFreeGround, IsWater and SetWater read it after subtracting one from the caller's position.
    /// A floor marks its own layer, while a wall or a liquid block marks the layer above it, where
    /// something would stand on its top.
    /// </summary>
    LevelEditorDefines.BlockType[,,] groundBlocks = new LevelEditorDefines.BlockType[128, 128, 7];

    Vector3 levelEndPos = Vector3.zero;
    List<PowerNode> levelStartActivators = new List<PowerNode>();

    /// <summary>
    /// Filled in actor order from bossRelay actors, so idx counts them in file order. An idx past
    /// the end gives null or does nothing.
    /// </summary>
    List<PowerNode> bossRelays = new List<PowerNode>();
    public static PowerNode GetBossRelay(int idx) {
        if (idx >= instance.bossRelays.Count) return null;
        return instance.bossRelays[idx];
    }
    public static void ActivateBossRelay(int idx) {
        if (idx >= instance.bossRelays.Count) return;        
        instance.bossRelays[idx].OnPowerNodeActivated();
    }

    /// <summary>
    /// Antenae actors in load order; AntenaesRemaining counts those not yet destroyed.
    /// </summary>
    List<Antenae> antenae = new List<Antenae>();

    /// <summary>
    /// Links a spawned node to its map uid and its list of target uids. The linking pass after the
    /// actor loop resolves tids against the ids of the other refs.
    /// </summary>
    struct PowerNodeRef {
        public PowerNode node;
        public string id;
        public List<string> tids;
    }
    List<PowerNodeRef> powerNodes = new List<PowerNodeRef>();

    /// <summary>
    /// Mesh filters queued for merging. Merge destroys the whole block object of every filter still
    /// listed. Any block that must stay a separate object, such as a moving, pushable, breakable,
    /// animated or passable one, is therefore removed from these lists during loading.
    /// </summary>
    List<MeshFilter> floorMeshes = new List<MeshFilter>();
    List<MeshFilter> ceilingMeshes = new List<MeshFilter>();
    List<MeshFilter> wallMeshes = new List<MeshFilter>();

    /// <summary>
    /// Liquid blocks whose meshes are sorted into the per-liquid lists only after actors load. This
    /// lets wall interactors and liquid risers first take out the blocks they control.
    /// </summary>
    List<GameWall> waterWalls = new List<GameWall>();
    List<MeshFilter> waterMeshesBlue = new List<MeshFilter>();
    List<MeshFilter> waterMeshesLight = new List<MeshFilter>();
    List<MeshFilter> waterMeshesSewage = new List<MeshFilter>();
    List<MeshFilter> waterMeshesLava = new List<MeshFilter>();
    List<MeshFilter> waterMeshesBlood = new List<MeshFilter>();
    List<MeshFilter> waterMeshesGore = new List<MeshFilter>();

    List<MeshFilter> fenceMeshes = new List<MeshFilter>();


    /// <summary>
    /// Objects reparented onto the block they touch by StickObjectsToWallDelay. Reverse entries are
    /// probed behind the object instead of in front.
    /// </summary>
    List<GameObject> stickyObjects = new List<GameObject>();
    List<GameObject> stickyObjectsFloor = new List<GameObject>();
    List<GameObject> stickyObjectsReverse = new List<GameObject>();

    /// <summary>
    /// Sequential id source. _LoadMapOld gives one id to every registered saveable, and
    /// LoadMap_Start draws one and discards it.
    /// </summary>
    IdPool saveIdPool = new IdPool(10000);

    /// <summary>
    /// Renderers of instanced decor that keeps its GameObject. At the end of loading they are
    /// destroyed together with their ProBuilderMesh and MeshFilter, so only the chunk manager's
    /// instanced copy is drawn.
    /// </summary>
    List<MeshRenderer> meshesToDestroy = new List<MeshRenderer>();
    List<Pickup> pickups = new List<Pickup>();

    /// <summary>
    /// Sum of treasureValue over loose and container treasure loot, counted by _LoadMap and reset
    /// at its start.
    /// </summary>
    static uint treasureInLevel = 0;
    public static uint TreasureInLevel { get { return treasureInLevel; } }

    /// <summary>
    /// Creates the scene groupings, allocates the seven layer grids and clears groundBlocks. The
    /// static instance is published only after all of that, and the chunk manager is then
    /// initialised.
    /// </summary>
    void Awake() {
        world = new GameObject("-- WORLD --").transform;
        containerEnemy = new GameObject("-- Enemies --").transform;
        containerDecor = new GameObject("-- Decor --").transform;
        containerPickups = new GameObject("-- Pickups --").transform;
        containerActors = new GameObject("-- Actors --").transform;
        containerBlocks = new GameObject("-- Blocks --").transform;

        containerEnemy.SetParent(world);
        containerDecor.SetParent(world);
        containerPickups.SetParent(world);
        containerActors.SetParent(world);
        containerBlocks.SetParent(world);
        containerWater.SetParent(world);

        for (int c = 0; c < layers.Length; c++) {
            layers[c].walls = new GameWall[Defines.MAP_SIZE, Defines.MAP_SIZE];
            layers[c].shade = new int[Defines.MAP_SIZE, Defines.MAP_SIZE];
        }

        // Writes BlockType.none explicitly into every cell rather than relying on the array
        // default.
        for (int x = 0; x < Defines.MAP_SIZE; x++) {
            for (int y = 0; y < Defines.MAP_SIZE; y++) {
                for (int l = 0; l < Defines.LAYERS; l++) {
                    groundBlocks[x, y, l] = LevelEditorDefines.BlockType.none;
                }
            }
        }
        instance = this;

        if (chunkManager) chunkManager.Initialize();
    }


    /// <summary>
    /// Maps a BlockType to its prefab and parent and forwards to the full overload. Success is
    /// reported through the GameWall's Unity bool conversion, which is true when a GameWall was
    /// found. Liquid goes under containerWater, every other type under containerBlocks, and unknown
    /// types fall back to a plain wall.
    /// </summary>
    private bool PlaceBlock(Vector3Int position, LevelEditorDefines.BlockType type) {
        switch (type) {
            case LevelEditorDefines.BlockType.wall:
                return PlaceBlock(position, shapeWall, LevelEditorDefines.BlockType.wall, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.fenceCorner:
                return PlaceBlock(position, shapeFenceCorner, LevelEditorDefines.BlockType.fenceCorner, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.fence:
                return PlaceBlock(position, shapeFence, LevelEditorDefines.BlockType.fence, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.floor:
                return PlaceBlock(position, shapeFloor, LevelEditorDefines.BlockType.floor, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.ceiling:
                return PlaceBlock(position, shapeCeiling, LevelEditorDefines.BlockType.ceiling, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.liquid:
                return PlaceBlock(position, shapeWater, LevelEditorDefines.BlockType.liquid, containerWater, ref gameWalls);
            case LevelEditorDefines.BlockType.edge:
                return PlaceBlock(position, shapeEdge, LevelEditorDefines.BlockType.edge, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.edgeCorner:
                return PlaceBlock(position, shapeEdgeCorner, LevelEditorDefines.BlockType.edgeCorner, containerBlocks, ref gameWalls);
            case LevelEditorDefines.BlockType.edgeU:
                return PlaceBlock(position, shapeEdgeU, LevelEditorDefines.BlockType.edgeU, containerBlocks, ref gameWalls);
            default:
                return PlaceBlock(position, shapeWall, LevelEditorDefines.BlockType.wall, containerBlocks, ref gameWalls);
        }
    }

    /// <summary>
    /// Instantiates prefab at a grid cell, adds its GameWall to list and registers it in the layer
    /// grid. Non-floor blocks are raised by 0.5, so a block at y 0 is centred at 0.5, while floors
    /// stay at the cell's base height.
    /// </summary>
    private GameWall PlaceBlock(Vector3Int position, GameObject prefab, LevelEditorDefines.BlockType type, Transform parent, ref List<GameWall> list) {
        Vector3 p = (Vector3)position + Vector3.up * 0.5f;
        if (type == LevelEditorDefines.BlockType.floor) {
            p = position;
        }
        GameObject g = Instantiate(prefab, p, Quaternion.identity) as GameObject;
        g.transform.SetParent(parent);
        GameWall t = g.GetComponentInChildren<GameWall>();
        list.Add(t);

        // Floors and ceilings are not stored in layers, so cell lookups in walls only ever find
        // walls, fences, edges and liquid blocks.
        if (type != LevelEditorDefines.BlockType.floor && type != LevelEditorDefines.BlockType.ceiling) {
            // Layer index is world y + 3: y = -3 gives 0 and y = 0 gives 3. A block outside
            // 0..LAYERS-1 is still placed but is not registered.
            int l = position.y + 3;
            // x and z are shifted by MAP_CENTER - 1 and clamped to the grid, so an out-of-range
            // block lands on an edge cell instead of throwing.
            int x = Mathf.Clamp(position.x + (Defines.MAP_CENTER - 1), 0, Defines.MAP_SIZE - 1);
            int y = Mathf.Clamp(position.z + (Defines.MAP_CENTER - 1), 0, Defines.MAP_SIZE - 1);

            if (l >= 0) {
                if (l < Defines.LAYERS) {
                    layers[l].walls[x, y] = t;
                }
            }
        }

        return t;
    }

    /// <summary>
    /// Resolves a bare map name inside the selected adventure's folder by appending a slash, the
    /// name, a dot and GameDefines.mapExtension.
    /// </summary>
    public void LoadUserMap(string fileName) {
        string path = LiveData.AdventureSelected.path + "/" + fileName + "." + GameDefines.mapExtension;
        _LoadMapStart(path);
    }
    public void LoadUserMap_FullPath(string path) {
        _LoadMapStart(path);
    }

    /// <summary>
    /// Starts the staged load coroutine with the path and optional TextAsset.
    /// </summary>
    private void _LoadMapStart(string path, Stream stream = null, TextAsset assetLevel = null) {
        StartCoroutine(LoadMap_Staged(path, assetLevel));
    }

    /// <summary>
    /// Official maps come from a TextAsset. The empty path is never opened, because LoadMap_Start
    /// creates a FileStream only when no asset is given.
    /// </summary>
    public void LoadOfficialMap(TextAsset file) {
        _LoadMapStart("", null, file);
    }


    /// <summary>
    /// Fires every level-start relay collected during loading. Each relay is flagged saveable
    /// before it activates its power nodes, so its state is included in saves.
    /// </summary>
    internal void ActivateLevelStartNodes() {
        foreach (PowerNode activateNode in levelStartActivators) {
            var rel =activateNode.GetComponent<Relay>();
            SaveGame.FlagSaveable(rel);
            activateNode.ActivatePowerNodes();
        }
    }

    /// <summary>
    /// Only advances start to loadingBlocks, and only once loadingTask has run to completion; in
    /// every other state it does nothing.
    /// </summary>
    void Update() {
        if (state != LoadingState.none && state != LoadingState.done && loadingTask != null && loadingTask.Status == TaskStatus.RanToCompletion) {
            if (state == LoadingState.start) {
                SetState(LoadingState.loadingBlocks);
            }
        }
    }

    /// <summary>
    /// Returns 0 before any instance exists, so it is safe to poll from a loading screen.
    /// </summary>
    public static int LoadingProgress { get { return instance == null ? 0 : instance.loadingProgress; } }

    /// <summary>
    /// Runs each stage to completion before the next, because each one is awaited with yield return
    /// StartCoroutine. The format branch reads header, which LoadMap_Start has just set. Format 0
    /// goes through _LoadMapOld and dataOld; any other value goes through _LoadMap and data.
    /// </summary>
    IEnumerator LoadMap_Staged(string path, TextAsset assetLevel = null) {
        loadingProgress = 0;

        SetState(LoadingState.start);
        Debug.Log("Loading map...");
        yield return StartCoroutine(LoadMap_Start(path, assetLevel));
        Debug.Log("Loading blocks...");
        yield return StartCoroutine(LoadMap_Blocks());
        Debug.Log("Loading objects...");
        if(header.mapFormat == 0) {
            yield return StartCoroutine(_LoadMapOld(path));
        } else {
            yield return StartCoroutine(_LoadMap(path));
        }
        Debug.Log("Merging meshes...");
        yield return StartCoroutine(MergeMeshes());
        Debug.Log("Finalizing Map Load...");
        // The final setup coroutine is owned by level rather than by this component.
        yield return level.StartCoroutine(level.SetupAfterLevelLoad());
        Debug.Log("Map Loaded...");
    }

    public static void IncreaseLoadingProgress() {
        instance.loadingProgress++;
    }

    /// <summary>
    /// Bumped once per tile layer in LoadMap_Blocks and four times in each object loader; read
    /// through LoadingProgress.
    /// </summary>
    int loadingProgress = 0;
    /// <summary>
    /// decorAll counts decor whose type id resolves. decorLoaded counts decor that got a prefab and
    /// was not skipped. decorSkipped counts performance-skip candidates so that every Nth one can
    /// be dropped.
    /// </summary>
    int decorAll = 0;
    int decorLoaded = 0;
    int decorSkipped = 0;
    public static string DecorStats { get { return instance.decorLoaded + "/" + instance.decorAll; } }
    /// <summary>
    /// Resets global state, then parses the map into header and data or dataOld. A file is read as
    /// text when its first line starts with 'w', or whenever the map comes from a TextAsset;
    /// anything else is read as binary.
    /// </summary>
    IEnumerator LoadMap_Start(string path, TextAsset assetLevel = null) {
        SetState(LoadingState.settingUp);
        // Save registration, chunks, navmeshes and the block list start empty, so nothing from a
        // previous level leaks into this one.
        SaveGame.Clear();
        if (chunkManager) chunkManager.Initialize();
        LocalNavMeshBuilder.Instance.ClearAllNavMeshes();
        gameWalls.Clear();

        // Clears the light texture and rebinds the global light and noise textures that block
        // shaders sample.
        GameUtil.ClearLightTexture();
        Shader.SetGlobalTexture("_LightTex", Game.Defines.lightTexture);
        Shader.SetGlobalTexture("_NoiseTex", Game.Defines.perlinNoiseTexture);

        Antenae.boss = null;

        if (assetLevel == null) {
            fs = new FileStream(path, FileMode.Open);
            if (fs == null) {
                yield break;
            }
        }

        // Defaults to a single space, so firstLetter[0] is valid and is not 'w' when no file was
        // read.
        string firstLetter = " ";
        StreamReader reader = null;
        if (fs != null) {
            reader = new StreamReader(fs);
            firstLetter = reader.ReadLine();
        }

        if (firstLetter[0] == 'w' || assetLevel != null) {
            string[] entireFile = null;
            int offset = 0;
            // A TextAsset still contains the first line, so the header is at index 1. For a file,
            // ReadLine already consumed that line and ReadToEnd starts at the header, so offset
            // stays 0. Either way entireFile[offset] is the header, and the map data starts on the
            // next line.
            if (assetLevel) {
                entireFile = assetLevel.text.Split('\n');
                offset = 1;
            } else if (reader != null) {
                entireFile = reader.ReadToEnd().Split('\n');
            }
            string header = entireFile[offset];
            if (LevelLoader.header == null) {
                LevelLoader.header = new LevelEditorDefines.MapHeader();
            }
            LevelLoader.header.FromSaveString(header);

            if (data == null) {
                data = new LevelEditorDefines.SmData();
            }
            // Map data is parsed from the lines after the header.
            data.GenerateFromFileStream(entireFile, offset + 1);
        } else {
            // Rewinds because the StreamReader has already read from the stream. The binary layout
            // is a header object followed by a single data object.
            fs.Position = 0;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // MapFileBinder resolves the type names stored in the binary stream during
            // deserialization.
            bf.Binder = new MapFileBinder();
            header = bf.Deserialize(fs) as LevelEditorDefines.MapHeader;
            // Format 0 files hold a SaveMapData and later formats hold an SmData, matching the
            // loader chosen in LoadMap_Staged.
            if (header.mapFormat == 0) {
                dataOld = bf.Deserialize(fs) as LevelEditorDefines.SaveMapData;
            } else {
                data = bf.Deserialize(fs) as LevelEditorDefines.SmData;
            }
        }

        // Each parsed container runs its own Check before blocks are built from it.
        if (data != null) {
            data.Check();
        }
        if (dataOld != null) {
            dataOld.Check();
        }

        if (fs != null) {
            fs.Close();
        }
        if (reader != null) {
            reader.Close();
        }

        // Sticky lists are cleared here because both object loaders append to them and
        // StickObjectsToWallDelay walks all entries.
        stickyObjects.Clear();
        stickyObjectsFloor.Clear();
        stickyObjectsReverse.Clear();
        // Draws one id from saveIdPool and discards it.
        saveIdPool.GetId();
    }

    /// <summary>
    /// Instantiates every tile layer by layer: list index l is the layer and world y = l - 3. It
    /// routes each block's mesh into the merge list for its kind and fills minimap tiles,
    /// groundBlocks and layer shade. It yields once per layer, so every layer costs at least one
    /// frame.
    /// </summary>
    IEnumerator LoadMap_Blocks() {
        // Uses the new-format tiles when data exists and the format-0 tiles otherwise.
        List<LevelEditorDefines.SaveWallData>[] wallData = data != null ? data.tiles : dataOld.tiles;
        for (int l = 0; l < wallData.Length; l++) {
            GameWall wall = null;
            foreach (LevelEditorDefines.SaveWallData wallData_ in wallData[l]) {
                Vector3Int position = wallData_.pos.ToVector3Int();

                // arrayPos applies a fixed +63 shift for the groundBlocks and layers[3] lookups
                // below. position.y is replaced by the layer index, so the stored y is ignored.
                // Example: a tile at x -5, z 10 on layer 4 gets arrayPos x 58, z 73 and world y 1.
                Vector3Int arrayPos = position;
                arrayPos.x += 63;
                arrayPos.z += 63;
                position.y = l - 3;

                // Type 0 is a solid wall. It goes into wallMeshes and the minimap.
                if (wallData_.type == 0) {
                    wall = PlaceBlock(position, shapeWall, LevelEditorDefines.BlockType.wall, containerBlocks, ref gameWalls);
                    // Rotation goes on the block's root in quarter turns: rot 3 gives 270 degrees
                    // about y.
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);
                    if (minimap) {
                        minimap.SetTile(position.x, position.z, l, Minimap.TileType.wall, 0);
                    }
                    MeshFilter m = wall.GetComponent<MeshFilter>();
                    wallMeshes.Add(m);

                    // Marks the layer above as wall, because the wall's top is standing ground
                    // there. Layer 6 has no layer above and is skipped.
                    if (l < 6) groundBlocks[arrayPos.x, arrayPos.z, l + 1] = LevelEditorDefines.BlockType.wall;
                } else if (EditorUtil.IsEdgeWallType((GameWall.Type)wallData_.type)) {
                    GameWall.Type wallType = (GameWall.Type)wallData_.type;
                    LevelEditorDefines.BlockType type = LevelEditorDefines.BlockType.edge;
                    switch (wallType) {
                        case GameWall.Type.edge: type = LevelEditorDefines.BlockType.edge; break;
                        case GameWall.Type.edgeL: type = LevelEditorDefines.BlockType.edgeCorner; break;
                        default: type = LevelEditorDefines.BlockType.edgeU; break;
                    }
                    GameObject prefab = shapeEdge;
                    switch (wallType) {
                        case GameWall.Type.edge: prefab = shapeEdge; break;
                        case GameWall.Type.edgeL: prefab = shapeEdgeCorner; break;
                        default: prefab = shapeEdgeU; break;
                    }
                    wall = PlaceBlock(position, prefab, type, containerBlocks, ref gameWalls);
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);
                    if (minimap) {
                        minimap.SetTile(position.x, position.z, l, Minimap.TileType.fence, 0);
                    }
                    MeshFilter m = wall.GetComponent<MeshFilter>();
                    fenceMeshes.Add(m);
                } else if (EditorUtil.IsFloorWallType((GameWall.Type)wallData_.type)) {
                    GameWall.Type wallType = (GameWall.Type)wallData_.type;

                    GameObject prefab = shapeFloor;
                    switch (wallType) {
                        case GameWall.Type.floor: prefab = shapeFloor; break;
                        case GameWall.Type.floorHalf: prefab = shapeFloorHalf; break;
                        default: prefab = shapeFloorQuart; break;
                    }
                    wall = PlaceBlock(position, prefab, LevelEditorDefines.BlockType.floor, containerBlocks, ref gameWalls);
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);

                    if (ValidArrayPos(arrayPos)) groundBlocks[arrayPos.x, arrayPos.z, l] = LevelEditorDefines.BlockType.floor;


                    MeshFilter m = wall.GetComponent<MeshFilter>();
                    floorMeshes.Add(m);

                    if (minimap) {
                        minimap.SetTile(position.x, position.z, l, Minimap.TileType.ground, 0);
                    }
                } else if (EditorUtil.IsCeilingWallType((GameWall.Type)wallData_.type)) {
                    GameWall.Type wallType = (GameWall.Type)wallData_.type;

                    GameObject prefab = shapeCeiling;
                    switch (wallType) {
                        case GameWall.Type.ceiling: prefab = shapeCeiling; break;
                        case GameWall.Type.ceilingHalf: prefab = shapeCeilingHalf; break;
                        default: prefab = shapeCeilingQuart; break;
                    }
                    wall = PlaceBlock(position, prefab, LevelEditorDefines.BlockType.ceiling, containerBlocks, ref gameWalls);
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);

                    if (wall.boxCollider) {
                        wall.boxCollider.enabled = false;
                    }

                    MeshFilter m = wall.GetComponent<MeshFilter>();
                    ceilingMeshes.Add(m);
                } else if (wallData_.type == 1) {
                    wall = PlaceBlock(position, shapeFence, LevelEditorDefines.BlockType.fence, containerBlocks, ref gameWalls);
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);
                    if (l == 3 && minimap) {
                        minimap.SetTile(position.x, position.z, l, Minimap.TileType.fence, wallData_.rot);
                    }
                    MeshFilter m = wall.GetComponent<MeshFilter>();
                    fenceMeshes.Add(m);
                } else if (wallData_.type == 2) {
                    wall = PlaceBlock(position, shapeFenceCorner, LevelEditorDefines.BlockType.fenceCorner, containerBlocks, ref gameWalls);
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);
                    if (l == 3 && minimap) {
                        minimap.SetTile(position.x, position.z, l, Minimap.TileType.fenceCorner, wallData_.rot);
                    }
                    MeshFilter m = wall.GetComponent<MeshFilter>();
                    fenceMeshes.Add(m);
                } else if (wallData_.type == 5) {
                    wall = PlaceBlock(position, shapeWater, LevelEditorDefines.BlockType.liquid, containerWater, ref gameWalls);
                    
                    wall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * wallData_.rot * 90f);
                    // Water appears on the minimap only on layers 1 and 2, and only where layer 3
                    // has no wall in that cell.
                    if (l == 2 || l == 1) {
                        if (minimap && layers[3].walls[arrayPos.x, arrayPos.z] == null) {
                            minimap.SetTile(position.x, position.z, l, Minimap.TileType.water, 0);
                        }
                    }

                    // The layer above becomes liquid ground only if nothing has claimed it yet, so
                    // an earlier floor or wall mark in that cell wins.
                    if (ValidArrayPos(arrayPos) && l < 6 && groundBlocks[arrayPos.x, arrayPos.z, l + 1] == LevelEditorDefines.BlockType.none) {
                        groundBlocks[arrayPos.x, arrayPos.z, l + 1] = LevelEditorDefines.BlockType.liquid;
                    }

                    waterWalls.Add(wall);
                }

                bool isHauntSurface = false;
                bool hauntInverted = false;
                // Each side entry is the tile id for face i. SetTileOnLoad applies it and may set
                // hauntInverted, and CheckLight reacts to it. A side value of 352 makes this block
                // a haunt surface.
                if (wallData_.sides != null) {
                    for (int i = 0; i < wallData_.sides.Count; i++) {
                        wall.SetTileOnLoad(wallData_.sides[i], i, ref hauntInverted);
                        wall.CheckLight(wallData_.sides[i], i);
                        if (wallData_.sides[i] == 352) {
                            isHauntSurface = true;
                        }
                    }
                    // Once the tiles are known, the wall's flags decide which blocks stay
                    // separate. Breakable fences leave the fence list. Passable fences, edges,
                    // floors and ceilings also lose their mesh collider, and floors showing liquid
                    // are kept out of the floor merge.
                    if (wall.FenceType && wall.Breakable) {
                        MeshFilter m = wall.GetComponent<MeshFilter>();
                        fenceMeshes.Remove(m);
                    }
                    if (wall.Passable) {
                        if (wall.FenceType || wall.EdgeType) {
                            Destroy(wall.meshCollider);
                            MeshFilter m = wall.GetComponent<MeshFilter>();
                            fenceMeshes.Remove(m);
                        }
                    }

                    if (wall.Passable && wall.type == GameWall.Type.floor) {
                        Destroy(wall.meshCollider);
                        MeshFilter m = wall.GetComponent<MeshFilter>();
                        floorMeshes.Remove(m);
                    }
                    if (wall.Passable && wall.type == GameWall.Type.ceiling) {
                        Destroy(wall.meshCollider);
                        MeshFilter m = wall.GetComponent<MeshFilter>();
                        ceilingMeshes.Remove(m);
                    }


                    if (wall.FloorLiquid) {
                        MeshFilter m = wall.GetComponent<MeshFilter>();
                        floorMeshes.Remove(m);
                    }

                    // A block showing a fireplace tile gets a fire sound source at its position.
                    if (wall.HasFireplaceTile()) {
                        Instantiate(Game.Defines.entitiesBank.generalPrefabs.soundSourceFire, wall.transform.position, Quaternion.identity);
                    }
                }

                // Animated or haunted blocks are taken out of every merge list so they survive
                // merging. Unless they already have a chunk, they are bound to the chunk covering
                // their position.
                if (wall.ContainsAniamtionTile || isHauntSurface) {
                    wallMeshes.Remove(wall.mesh);
                    floorMeshes.Remove(wall.mesh);
                    ceilingMeshes.Remove(wall.mesh);
                    fenceMeshes.Remove(wall.mesh);
                    if (!wall.HasChunk) {
                        Chunk c = ChunkManager.GetChunk(wall.transform.position);
                        wall.SetTargetChunk(c);
                    }
                }

                if (wall) {
                    // The tile parameter serves as the block's vertex colour and, for walls,
                    // floors and water, as its shade value.
                    wall.SetVertexColor(wallData_.parameter);

                    // Walls and water shade the layer above, where their top is seen, unless they
                    // are on layer 5 or 6, which shade their own layer. Floors shade their own
                    // layer. Example: a wall on layer 2 with parameter 4 sets layers[3].shade to
                    // 4, which GetShadeValue turns into 0.6.
                    if (wall.type == GameWall.Type.wall || wall.type == GameWall.Type.floor || wall.type == GameWall.Type.water) {
                        if (arrayPos.x >= 0 && arrayPos.x < 128) {
                            if (arrayPos.z >= 0 && arrayPos.z < 128) {
                                if (wall.type == GameWall.Type.wall || wall.type == GameWall.Type.water) {
                                    if (l < 5) {
                                        layers[l + 1].shade[arrayPos.x, arrayPos.z] = wallData_.parameter;
                                    } else {
                                        layers[l].shade[arrayPos.x, arrayPos.z] = wallData_.parameter;
                                    }
                                } else {
                                    layers[l].shade[arrayPos.x, arrayPos.z] = wallData_.parameter;
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
            IncreaseLoadingProgress();
        }
        // Called once every layer has been built and animated blocks have been assigned their
        // chunks.
        TilesAnimator.OnChunksInitialized();
    }

    /// <summary>
    /// True when x and z both lie in 0..127, the fixed extent of groundBlocks; y is not checked.
    /// </summary>
    bool ValidArrayPos(Vector3Int arrayPos) {
        if (arrayPos.x < 0 || arrayPos.x > 127) {
            return false;
        }
        if (arrayPos.z < 0 || arrayPos.z > 127) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Spawns the entities of a new-format map in a fixed order: decor, pickups, actors, link
    /// resolution, navmesh build, enemies, liquid sorting, then environment setup. Enemies come
    /// after LocalNavMeshBuilder.GenerateMesh, so the navmesh exists before they are placed. The
    /// water lists are filled only after actors have removed the blocks they control.
    /// </summary>
    IEnumerator _LoadMap(string path, Stream stream = null) {
        treasureInLevel = 0;

        level.SetLevelName(header.title);

        // Level type and subtype are set before anything spawns, and the player is notified
        // through OnLevelTypeSet.
        level.SetLevelType((LevelType)header.levelType);
        level.SetLevelSubType((LevelSubType)header.levelSubType);
        level.Player.OnLevelTypeSet();
        foreach (LevelEditorDefines.SmDecor decorData_ in data.decor) {
            DecorInfo info = Game.Defines.entitiesBank.GetDecorFromTypeId(decorData_.tid);

            // Decor whose type id does not resolve is dropped before it is counted.
            if (info == null) continue;
            decorAll++;
            // In studio levels with the optimization on, every skipDecorStep-th performanceSkip
            // decor is left out. Example: with step 3 the third, sixth and ninth such pieces are
            // skipped and the rest load.
            if (LiveData.CurrentGameType == GameType.studioLevel) {
                if (Game.Defines.skipDecorOptimization && info.performanceSkip) {
                    decorSkipped++;
                    if (decorSkipped % Game.Defines.skipDecorStep == 0) {
                        continue;
                    }
                }
            }

            // The decor's p value selects an entry of info.paramData when it is in range.
            // Otherwise paramData stays null and the defaults below apply.
            DecorInfo.ParamData paramData = null;
            if(info.paramData != null) {
                if(info.paramData.Length > 0) {
                    if(decorData_.p < info.paramData.Length) {
                        paramData = info.paramData[decorData_.p];
                    }
                }
            }

            // Prefab priority: the param entry's prefab, then the base prefab. In studio levels a
            // studioPrefab overrides both.
            GameObject prefab = paramData != null && paramData.prefab != null ? paramData.prefab : info.prefab;
            if (LiveData.CurrentGameType == GameType.studioLevel) {
                if (info.studioPrefab != null) {
                    prefab = info.studioPrefab;
                }
            }

            if (prefab == null) {
                continue;
            }

            decorLoaded++;


            Vector3 pos = decorData_.pos.ToVector3Detail();
            // Decor flagged useRandomOffset is nudged by up to 0.01 from its stored position.
            if (info.useRandomOffset) {
                pos += GameUtil.RandomPositionInRange(Vector3.zero, 0.01f, 0.01f);
            }

            // Instanced decor is registered with the chunk manager at pos, including any vertical
            // offset from its param entry. Unless instanceMeshOnly is set, no GameObject is
            // created at all. With instanceMeshOnly the GameObject is still built for its other
            // components, and its renderer is queued for removal so that only the instanced copy
            // draws.
            if (info.instancing) {
                if (chunkManager) {
                    if(paramData != null) {
                        if(paramData.type == DecorInfo.ParamData.Type.verticalOffset) {
                            pos += Vector3.up * paramData.valueFloat;
                        }
                    }

                    chunkManager.RegisterInstancedObject(prefab, pos);
                    if (!info.instanceMeshOnly) {
                        continue;
                    }
                }
            }


            GameObject g = Instantiate(prefab, containerDecor) as GameObject;
            if (info.instancing) {
                if (chunkManager) {
                    if (info.instanceMeshOnly) {
                        MeshRenderer m = g.GetComponent<MeshRenderer>();
                        if (m) {
                            meshesToDestroy.Add(m);
                        }
                    }
                }
            }

            // Each ISaveable component gets the uid plus its component index: uid "12" with two
            // components gives "12_0" and "12_1".
            ISaveable[] saveables = g.GetComponents<ISaveable>();
            int saveableIndex = 0;
            foreach (ISaveable saveable in saveables) {
                string saveableId = decorData_.uid + "_" + saveableIndex.ToString();
                ProcessSaveable(saveable, saveableId);
                saveableIndex++;
            }
            if (g) g.transform.position = pos;

            // Destructable decor is told its chunk only when a chunk manager is present.
            Destructable destructable = g.GetComponent<Destructable>();
            if (destructable) {
                if (chunkManager) {
                    destructable.chunk = ChunkManager.GetChunk(g.transform.position);
                }
            }

            // Renderers queued here are tinted by cell shade in MergeMeshes.
            if (!info.skipShading) {
                MeshRenderer meshRenderer = g.GetComponentInChildren<MeshRenderer>();
                if (meshRenderer) {
                    meshRenderersToShadeOnStart.Add(meshRenderer);
                }
            }

            if (info.sinkInWater) {
                sinkToWaterOnStart.Add(g.transform);
            }

            // Destructable decor is added as a chunk child, and other chunked decor as a transform
            // registered with the chunk manager.
            if (info.chunked) {
                if (destructable) {
                    ChunkManager.AddChild(g.transform);
                } else {
                    ChunkManager.AddTransform(g.transform);
                }
            }

            // rot counts quarter turns, or eighth turns with preciseRotation, minus rotaitonOffset
            // quarter turns. Example: rot 3 with preciseRotation and offset 1 gives 135 - 90 = 45
            // degrees.
            float mult = 90;
            if (info.preciseRotation) {
                mult = 45f;
            }
            g.transform.localRotation = Quaternion.Euler(Vector3.up * (decorData_.rot * mult - info.rotaitonOffset * 90f));

            // Container contents are stored in data.containers, keyed by the decor's uid. Every
            // matching entry's pickups are added, bonus and piggleton pickups are registered with
            // Level, and treasure value is added to treasureInLevel.
            Container c = g.GetComponent<Container>();
            if (c != null) {
                foreach (LevelEditorDefines.SmContainer containerData in data.containers) {
                    if (containerData.tid != decorData_.uid) continue;
                    foreach (int containableData_ in containerData.cids) {
                        PickupInfo pickupInfo = Game.Defines.entitiesBank.GetPickupFromTypeId_CharacterConverter(containableData_);
                        c.items.Add(pickupInfo);
                        if (pickupInfo.type == PickupType.bonus) {
                            Level.RegisterBonusItem();
                        }
                        if (pickupInfo.type == PickupType.pigleton) {
                            Level.RegisterPiggleton();
                        }
                        if (pickupInfo.TreasureLoot) {
                            treasureInLevel += pickupInfo.treasureValue;
                        }
                    }
                }
            }

            // A param entry can switch off the decor's light and set an atlas frame or play an
            // atlas animation. Frame setting falls back to MeshAtlasAnimation.SetFrame when the
            // decor has no MeshTextureAtlas.
            if (paramData != null) {
                if (paramData.disableLight) {
                    RetroLight l = g.GetComponent<RetroLight>();
                    if (l) {
                        l.Disable();
                    }
                }
                if (paramData.type == DecorInfo.ParamData.Type.meshTextureAtlas) {
                    MeshTextureAtlas[] textureAtlas = g.GetComponentsInChildren<MeshTextureAtlas>();

                    foreach (MeshTextureAtlas a in textureAtlas) {
                        a.SetTextureFrame(paramData.valueNum);
                    }
                    if (textureAtlas == null || textureAtlas.Length == 0) {
                        MeshAtlasAnimation[] animatedAtlas = g.GetComponentsInChildren<MeshAtlasAnimation>();
                        foreach (MeshAtlasAnimation a in animatedAtlas) {
                            a.SetFrame(paramData.valueNum);
                        }
                    }
                } else if (paramData.type == DecorInfo.ParamData.Type.meshTextureAtlasAnimation) {
                    MeshAtlasAnimation[] atlasAnimation = g.GetComponentsInChildren<MeshAtlasAnimation>();
                    foreach (MeshAtlasAnimation a in atlasAnimation) {
                        a.PlayAnimation(paramData.valueText, null);
                    }
                } else if (paramData.type == DecorInfo.ParamData.Type.verticalOffset) {
                    
                }
            } else if (info.meshTextureAtlas) {
                MeshTextureAtlas[] textureAtlas = g.GetComponentsInChildren<MeshTextureAtlas>();
                foreach (MeshTextureAtlas a in textureAtlas) {
                    if (decorData_.p < info.paramValues.Length) {
                        a.SetTextureFrame(info.paramValues[decorData_.p]);
                    }
                }
            }

            Vector3Int pos_ = Vector3Int.RoundToInt(g.transform.position);

            // Sticky decor is attached to its wall or floor in StickObjectsToWallDelay, after
            // merging.
            if (info.stickToWall) {
                stickyObjects.Add(g);
            }
            if (info.stickToFloor) {
                stickyObjectsFloor.Add(g);
            }
        }
        yield return null;
        IncreaseLoadingProgress();

        // Pickups above the current difficulty are skipped: dif 2 is dropped when
        // CurrentDifficulty is 1. Treasure value is counted even when the pickup has no prefab.
        foreach (LevelEditorDefines.SmLoot pickupData_ in data.pickups) {
            if (pickupData_.dif > (int)LiveData.CurrentDifficulty) continue;
            PickupInfo info = Game.Defines.entitiesBank.GetPickupFromTypeId_CharacterConverter(pickupData_.tid);
            if (info.TreasureLoot) {
                treasureInLevel += info.treasureValue;
            }
            
            if (info.prefab) {
                GameObject g = Instantiate(info.prefab, containerPickups) as GameObject;
                g.transform.position = pickupData_.pos.ToVector3Detail();

                ChunkManager.AddChild(g.transform);

                Pickup s = g.GetComponent<Pickup>();
                if(chunkManager) {
                    s.chunk = ChunkManager.GetChunk(g.transform.position);
                }
                // Registered for saving under its map uid, and also with Level and the local
                // pickups list.
                ProcessSaveable(s, pickupData_.uid);
                if (info.type == PickupType.bonus) {
                    Level.RegisterBonusItem();
                }
                if (info.type == PickupType.pigleton) {
                    Level.RegisterPiggleton();
                }
                Level.RegisterPickup(s);
                pickups.Add(s);
            }
        }
        yield return null;
        IncreaseLoadingProgress();

        // Working lists for this load: candidate spawner uids for kill counters, uids dropped by
        // difficulty, and the risers, move-to actors and kill counters that enemies are matched
        // against later.
        List<string> possibleEnemiesAndSpawners = new List<string>();
        List<EnemyRiser> enemyRisers = new List<EnemyRiser>();
        List<CreatureMoveTo> creatureMoveTo = new List<CreatureMoveTo>();

        List<KillCounter> killCounters = new List<KillCounter>();
        List<string> ignoredEnemiesAndSpawners = new List<string>();

        foreach (LevelEditorDefines.SmActor actorData_ in data.actors) {
            ActorInfo info = Game.Defines.entitiesBank.GetActorFromTypeId(actorData_.tid);
            Vector3 pos = actorData_.pos.ToVector3Detail();

            GameObject loadedObject = null;

            // Only actors with canSetDifficulty are filtered by d. A filtered spawner's uid is
            // kept so kill counters can drop it at the end.
            if (info.canSetDifficulty) {
                if (actorData_.d > (int)LiveData.CurrentDifficulty) {
                    if (info.type == ActorType.enemySpawner) {
                        ignoredEnemiesAndSpawners.Add(actorData_.uid);
                    }
                    continue;
                }
            }

            // Points of interest are registered with Level and never instantiated.
            if(info.type == ActorType.poi) {
                Level.RegisterPoi(pos);
                continue;
            }

            // A liquid stream only sets global UV scroll speeds of p1 * 7.5. rot 1 or 3 drives X
            // and rot 0 or 2 drives Y, and only rot 0 gives the negative sign. Example: p1 2 with
            // rot 0 sets _UvScrollY to -15.
            if(info.type == ActorType.liquidStream) {
                float scrollValue = actorData_.p1 * 0.25f * 30;

                if(actorData_.rot == 1 || actorData_.rot == 3) {
                    Shader.SetGlobalFloat("_UvScrollX", scrollValue * (actorData_.rot == 0 ? -1 : 1));
                }
                if (actorData_.rot == 0 || actorData_.rot == 2) {
                    Shader.SetGlobalFloat("_UvScrollY", scrollValue * (actorData_.rot == 0 ? -1 : 1));
                }
                continue;
            }

            // Lays two rows of 32 scrollingPartSwamp copies, 4 units apart from -64 to +60 along
            // the row, raised 0.415 and offset by p1 on either side of the actor. With rot 1 the
            // rows run along x and each copy is yawed 90 degrees, -90 on side 0; otherwise the
            // rows run along z. Side 0 copies are mirrored by a negative z scale.
            if (info.type == ActorType.scrollingPart) {
                int amount = 32;
                int center = amount / 2; 
                int val = actorData_.p1;
                for (int side = 0; side < 2; side++) { 
                for (int i = 0; i < amount; ++i) {
                        Vector3 pos2 = actorData_.pos.ToVector3Detail();
                        pos2.y += 0.415f;
                        if (actorData_.rot == 1) {
                            pos2.x += (-center + i) * 4;
                            if(side == 0) {
                                pos2.z -= val;
                            } else {
                                    pos2.z += val;
                            }
                        } else {
                            pos2.z += (-center + i) * 4;
                            if (side == 0) {
                                    pos2.x -= val;
                            } else {
                                    pos2.x += val;
                            }
                        }
                        GameObject scrollObj = Instantiate(scrollingPartSwamp, pos2, Quaternion.identity) as GameObject;
                        if (actorData_.rot == 1) {
                            scrollObj.transform.localRotation = Quaternion.Euler(0f, side == 0 ? -90f : 90f, 0f);
                        }
                        if(side == 0) {
                            scrollObj.transform.localScale = new Vector3(1f, 1f, -1f);
                        }
                    }
                }
                continue;
            }

            // Actors with a prefab are placed with quarter-turn rotation. Any PowerNode on them is
            // recorded with the actor's uid and target list for the linking pass.
            if (info.prefab != null) {
                loadedObject = Instantiate(info.prefab, containerActors) as GameObject;
                loadedObject.transform.position = pos;
                loadedObject.transform.localRotation = Quaternion.Euler(Vector3.up * actorData_.rot * 90f);

                PowerNode powerNode = loadedObject.GetComponent<PowerNode>();
                if (powerNode) {
                    PowerNodeRef r = new PowerNodeRef();
                    r.node = powerNode;
                    r.id = actorData_.uid;
                    r.tids = actorData_.tgs;
                    powerNodes.Add(r);

                }
            }

            // The player controller is disabled in every case. In the shop state the rest of this
            // actor's handling is skipped, so the player keeps its position. Editor test runs with
            // useEditorTestPosition replace the start position.
            if (info == Game.Defines.entitiesBank.special.playerStart) {
                Level.Player1.EnableController(false);
                if (GameState.currentState.type == GameState.Type.shop) {
                    continue;
                }
                Level.Player1.SetPosition(pos);
                Level.Player1.SetLookAxis(Vector3.up * actorData_.rot * 90f);
                if (LiveData.CurrentGameType == GameType.editorLevel) {
                    if (LiveData.useEditorTestPosition) {
                        Level.GetPlayer(0).SetPosition(LiveData.editorTestPosition);
                    }
                }
            }

            if (loadedObject != null) {
                ISaveable saveable = loadedObject.GetComponent<ISaveable>();
                if (saveable != null) {
                    ProcessSaveable(saveable, actorData_.uid);
                }
            }

            // Level-start relays are set to fire only once; ActivateLevelStartNodes triggers them
            // later.
            if(info.type == ActorType.levelStartActivator) {
                levelStartActivators.Add(loadedObject.GetComponent<Relay>());
                loadedObject.GetComponent<Relay>().SetOnce(true);
            }

            if (info.type == ActorType.door) {
                Vector3 posDetail = actorData_.pos.ToVector3Detail();
                // The stored y is divided by 100 and rounded to give world height, and 3 is added
                // for the layer: a raw 100 gives layer 4.
                int heightPosName = Mathf.RoundToInt(actorData_.pos.y / 100) + 3;
                Door doorScript = loadedObject.GetComponent<Door>();
                minimap.SetDoorTile(Mathf.RoundToInt(posDetail.x), Mathf.RoundToInt(posDetail.z), heightPosName, actorData_.rot, doorScript.KeyRequired);
            }

            // Boss relays are collected in file order for GetBossRelay and ActivateBossRelay.
            if(info.type == ActorType.bossRelay) {
                Relay r = loadedObject.GetComponent<Relay>();
                bossRelays.Add(r);
            }

            // A haunted painting with p1 1 is lowered half a unit.
            if(info.type == ActorType.hauntedPainting) {
                if (actorData_.p1 == 1) {
                    loadedObject.transform.position += Vector3.down * 0.5f;
                }
            }

            if (info.type == ActorType.antenae) {
                Antenae antenae = loadedObject.GetComponent<Antenae>();
                this.antenae.Add(antenae);
            }


            // p1 1 makes the relay fire only once.
            if (info.type == ActorType.relay) {
                loadedObject.GetComponent<Relay>().SetOnce(actorData_.p1 == 1);
            }

            // Light sources take both parameters unchanged.
            if(info.type == ActorType.lightSource) {
                loadedObject.GetComponent<LightSource>().Setup(actorData_.p1, actorData_.p2);
            }

            // The wall in the actor's cell becomes pushable. A Pushable is added to its root,
            // registered as a power node and saveable under the actor's uid, and its mesh leaves
            // wallMeshes so merging does not destroy it. A cell without a wall is ignored.
            if (info.type == ActorType.pushWall) {
                Vector3Int pos_ = Vector3Int.RoundToInt(pos);
                GameWall wall = layers[pos_.y + 3].walls[pos_.x + (Defines.MAP_CENTER - 1), pos_.z + (Defines.MAP_CENTER - 1)];

                if (wall) {
                    Pushable p = wall.transform.parent.gameObject.AddComponent<Pushable>();

                    PowerNodeRef r = new PowerNodeRef();
                    r.node = p;
                    r.id = actorData_.uid;
                    r.tids = actorData_.tgs;
                    powerNodes.Add(r);
                    ProcessSaveable(p, actorData_.uid);
                    MeshFilter m = wall.mesh;
                    wallMeshes.Remove(m);
                }
            }

            if (info.type == ActorType.message) {
                loadedObject.GetComponent<MessageTrigger>().Setup(actorData_.val);
            }

            if (info.type == ActorType.achievement) {
                loadedObject.GetComponent<AchievementActor>().SetAchievement(actorData_.val);
            }

            // Risers know their enemy uids from tgs; creatures register with them in the enemy
            // loop when their UID matches. p1 1 makes the riser exclusive.
            if (info.type == ActorType.enemyRiser) {
                EnemyRiser enemyRiser = loadedObject.GetComponent<EnemyRiser>();
                enemyRisers.Add(enemyRiser);
                if (actorData_.tgs != null) {
                    enemyRiser.SetTargets(actorData_.tgs);
                }
                if(actorData_.p1 == 1) {
                    enemyRiser.SetExclusive();
                }
            }

            // Move-to actors get their enemy uids from tgs and receive matching creatures in the
            // enemy loop.
            if (info.type == ActorType.creatureMoveTo) {
                CreatureMoveTo moveTo = loadedObject.GetComponent<CreatureMoveTo>();
                creatureMoveTo.Add(moveTo);
                if (actorData_.tgs != null) {
                    moveTo.SetTargets(actorData_.tgs);
                }
            }

            // p1 2 tilts the switch to -90 degrees about x and p1 1 to +90; other values keep the
            // prefab's tilt. The switch is then raised half a unit.
            if (info.type == ActorType.shootableSwitch) {
                Vector3 euler = loadedObject.transform.localEulerAngles;
                if (actorData_.p1 == 2) {
                    euler.x = -90;
                }
                if (actorData_.p1 == 1) {
                    euler.x = 90;
                }
                loadedObject.transform.localEulerAngles = euler;

                loadedObject.transform.position += Vector3.up * 0.5f;
            }

            if (info.type == ActorType.playerTrigger) {
                loadedObject.GetComponent<AreaTrigger>().SetSizeParameter(actorData_.p1);
                loadedObject.transform.localRotation = Quaternion.Euler(Vector3.up * actorData_.rot * 90f);
            }
            // Targets before the "-100" marker are possible ids, matched later against spawner
            // uids; targets after it are enemy uids added directly. Example: ["5", "-100", "9"]
            // makes 5 a candidate and 9 a counted enemy. A counter without targets skips
            // everything below, including wall sticking.
            if (info.type == ActorType.killCounter) {
                bool isPossibleIds = false;
                KillCounter counter = loadedObject.GetComponent<KillCounter>();
                if (actorData_.tgs == null || actorData_.tgs.Count == 0) {
                    continue;
                }

                killCounters.Add(counter);
                counter.SetId(actorData_.uid);
                for (int i = 0; i < actorData_.tgs.Count; i++) {
                    string value = actorData_.tgs[i];

                    if (value == "-100") {
                        isPossibleIds = true;
                    } else if (isPossibleIds) {
                        counter.AddEnemy(value);
                    } else {
                        counter.AddPossibleId(value);
                    }
                }
            }

            // p1 1 turns the switch on by default and p2 1 makes it reusable.
            if (info.type == ActorType.triggerSwitch) {
                Switch s = loadedObject.GetComponent<Switch>();
                if (actorData_.p1 == 1) {
                    s.SetOnByDefault();
                }
                if (actorData_.p2 == 1) {
                    s.SetMultiUse();
                }
            }

            // Risers are kept so they can gather their water blocks after all actors are loaded.
            if(info.type == ActorType.liquidRiser) {
                LiquidRiser risen = loadedObject.GetComponent<LiquidRiser>();
                loadedObject.GetComponent<LiquidRiser>().Setup(actorData_.p1, actorData_.p2);
                liquidRisers.Add(risen);
            }

            if(info.type == ActorType.loreScroll) {
                loadedObject.GetComponent<Pickup>().SetParam((short)actorData_.p1);
            }

            // Collects the walls stacked from the actor's layer up through p2 more layers into the
            // tower and keeps them out of merging. Example: cell y 0 with p2 2 takes layers 3, 4
            // and 5. Every cell in that range must hold a wall.
            if(info.type == ActorType.wallTower) {
                Vector3Int cell = Vector3Int.FloorToInt(pos);
                for (int h = cell.y + 3; h <= cell.y + 3 +  actorData_.p2; h++) {
                    GameWall wallInTower = layers[h].walls[cell.x + (Defines.MAP_CENTER - 1), cell.z + (Defines.MAP_CENTER - 1)];
                    WallTower towerScript = loadedObject.GetComponent<WallTower>();
                    towerScript.AddWall(wallInTower);
                    MeshFilter m = wallInTower.mesh;
                    wallMeshes.Remove(m);
                }
            }

            // The wall in the actor's cell, found with FloorToInt, is handed to a WallInteractor
            // of the matching kind together with p1 and p2. It is then removed from every mesh
            // list and from waterWalls, so it stays a separate object that can move.
            if (info.type == ActorType.wallDestroyer || info.type == ActorType.wallOpener || info.type == ActorType.wallRiser || info.type == ActorType.wallMover) {
                Vector3Int cell = Vector3Int.FloorToInt(pos);
                GameWall wall = layers[cell.y + 3].walls[cell.x + (Defines.MAP_CENTER - 1), cell.z + (Defines.MAP_CENTER - 1)];
                if (wall) {
                    WallInteractor interactor = loadedObject.GetComponent<WallInteractor>();
                    if (info.type == ActorType.wallDestroyer) {
                        interactor.Setup(WallInteractor.Type.destroyer, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    } else if (info.type == ActorType.wallOpener) {
                        interactor.Setup(WallInteractor.Type.opener, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    } else if (info.type == ActorType.wallRiser) {
                        interactor.Setup(WallInteractor.Type.riser, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    } else if (info.type == ActorType.wallMover) interactor.Setup(WallInteractor.Type.mover, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    MeshFilter m = wall.mesh;
                    wallMeshes.Remove(m);
                    fenceMeshes.Remove(m);
                    waterWalls.Remove(wall);
                    waterMeshesBlue.Remove(m);
                    waterMeshesLight.Remove(m);
                    waterMeshesSewage.Remove(m);
                    waterMeshesLava.Remove(m);
                    waterMeshesBlood.Remove(m);
                    waterMeshesGore.Remove(m);
                }
            }

            // Every spawner uid becomes a kill-counter candidate, and p1 picks the creature it
            // spawns.
            if (info.type == ActorType.enemySpawner) {
                ObjectSpawner spawner = loadedObject.GetComponent<ObjectSpawner>();
                possibleEnemiesAndSpawners.Add(actorData_.uid);
                if (spawner) {
                    CreatureInfo creatureInfo = Game.Defines.entitiesBank.GetCreatureFromInfo(actorData_.p1);
                    if (creatureInfo) {
                        spawner.SetEnemy(creatureInfo, actorData_.uid);
                    }
                }
            }

            if (info.type == ActorType.delay) {
                Delayer scr = loadedObject.GetComponent<Delayer>();
                scr.Initialize(actorData_.p1);
            }

            // p1 > 0 starts the wall without a collider. Listing it lets that state be reapplied
            // after the navmesh build.
            if(info.type == ActorType.invisibleWall) {
                InvisibleWall scr = loadedObject.GetComponent<InvisibleWall>();
                scr.Init();
                if (actorData_.p1 > 0) {
                    scr.EnableCollider(false);
                }
                invisibleWalls.Add(scr);
            }

            if(info.type == ActorType.earthquake) {
                loadedObject.GetComponent<Quaker>().Setup(actorData_.p1, actorData_.p2);
            }

            // The destructable is pointed at the wall root in its cell, and that wall is kept out
            // of merging.
            if(info.type == ActorType.breakWall) {
                Vector3Int cell = Vector3Int.RoundToInt(pos);
                GameWall breakWall = layers[cell.y + 3].walls[cell.x + (Defines.MAP_CENTER - 1), cell.z + (Defines.MAP_CENTER - 1)];
                if (breakWall) {
                    loadedObject.GetComponent<Destructable>().SetTargetWall(breakWall.transform.parent.gameObject.transform);
                    MeshFilter m = breakWall.mesh;
                    wallMeshes.Remove(m);
                }
            }

            // The exit tile is drawn one step behind the actor's facing, and levelEndPos is one
            // step in front of its rounded position. Example: at (4, 0, 2) facing +z, the tile is
            // x 4, z 1 and levelEndPos is (4, 0, 3). Both happen only when a minimap exists.
            if(info.type == ActorType.levelEnd) {
                if (minimap) {
                    Vector3Int posInMap = Vector3Int.RoundToInt(pos - loadedObject.transform.forward);
                    int heightPosName = Mathf.RoundToInt(actorData_.pos.y / 100) + 3;
                    minimap.SetTile(posInMap.x, posInMap.z, heightPosName, Minimap.TileType.exit, 0);
                    levelEndPos = (Vector3)Vector3Int.RoundToInt(pos) + loadedObject.transform.forward;
                    stickyObjectsReverse.Add(loadedObject);
                }

                LevelEnd l = loadedObject.GetComponent<LevelEnd>();
                // p1 > 0 marks the exit as a fake ending.
                if(actorData_.p1 > 0) {
                    l.SetFakeEnding();
                }
            }

            // Interval is (p1 + 1) * 0.5 and the starting time is p2 * 0.5: p1 3 and p2 1 give 2
            // and 0.5.
            if(info.type == ActorType.turret) {
                WallTurret turret = loadedObject.GetComponent<WallTurret>();
                if (turret) {
                    turret.interval = (actorData_.p1 + 1) * 0.5f;
                    turret.SetCurrentTime(actorData_.p2 * 0.5f);
                }                
            }

            // Green and red fields get their own minimap barrier tile; any other colour is drawn
            // as blue.
            if(info.type == ActorType.magicField) {
                MagicFieldType fieldType = loadedObject.GetComponent<MagicField>().FieldType;
                Vector3Int posInMap = Vector3Int.RoundToInt(pos);
                int heightPosName = Mathf.RoundToInt(actorData_.pos.y / 100) + 3;
                Minimap.TileType type = Minimap.TileType.barrierBlue;
                if (fieldType == MagicFieldType.green) {
                    type = Minimap.TileType.barrierGreen;
                }else if (fieldType == MagicFieldType.red) {
                    type = Minimap.TileType.barrierRed;
                }
                if (minimap) {
                    minimap.SetTile(posInMap.x, posInMap.z, heightPosName, type, actorData_.rot);
                }

            }

            // The magic floor's box collider becomes a navmesh build source, and the floor is
            // registered for Level.MagicFloors_BuildNavMesh.
            if( info.type == ActorType.magicFloor) {
                BoxCollider boxCollider = loadedObject.transform.GetComponent<BoxCollider>();
                loadedObject.GetComponentInChildren<InvisibleWall>().Init();
                if (boxCollider) {
                    LocalNavMeshBuilder.Instance.AddBuildSource(boxCollider);
                }
                Level.RegisterMagicFloor(loadedObject.transform);
            }

            if(info.type == ActorType.soundFx) {
                SoundTrigger stScript = loadedObject.GetComponent<SoundTrigger>();
                stScript.Setup(actorData_.p1);
            }

            if (info.type == ActorType.musicControl) {
                loadedObject.GetComponent<MusicTrigger>().SetParameter(actorData_.p1);
            }

            if (info.type == ActorType.visualEffect) {
                EffectSpawner slScript = loadedObject.GetComponent<EffectSpawner>();
                slScript.Setup(actorData_.p1);
            }

            // Spike timing is p1 * 0.5 and (p2 + 1) * 0.5: p1 2 with p2 0 gives 1 and 0.5.
            if(info.type == ActorType.spikes) {
                SpikeTrap spScript = loadedObject.GetComponent<SpikeTrap>();
                if (spScript) {
                    spScript.SetParameters(actorData_.p1 * 0.5f, (actorData_.p2 + 1) * 0.5f);
                }
                spScript.IgnoreNavMeshCollider();
            }

            if(info.type == ActorType.deactivator) {
                Deactivator dScript = loadedObject.GetComponent<Deactivator>();
            }

            // The combination reads its code from val; p1 1 is passed as its second setting.
            if(info.type == ActorType.combination) {
                Combination c = loadedObject.GetComponent<Combination>();
                if (c) {
                    c.SetFromText(actorData_.val, actorData_.p1 == 1);
                }
            }

            if(info.type == ActorType.boulderSpawner) {
                BoulderSpawner b = loadedObject.GetComponent<BoulderSpawner>();
                if (b) {
                    b.SetParameters(actorData_.p1, actorData_.p2);
                }
            }

            // p2 selects ambient data, with 999 meaning the level's own ambient id. p3 > 0 turns
            // weather off, a val starting with '1' turns ambient sound off, and p1 is passed
            // through as the teleport's parameter.
            if(info.type == ActorType.teleport) {
                Teleport tp = loadedObject.GetComponent<Teleport>();
                if (tp) {
                    int id = actorData_.p2;
                    if(id == 999) {
                        id = header.ambientId;
                    }
                    tp.SetAmbientData(Game.Defines.worldBank.GetAmbientData(id));
                    if(actorData_.p3 > 0) {
                        tp.SetDisableWeather();
                    }
                    if(!string.IsNullOrEmpty(actorData_.val)) {
                        if(actorData_.val[0] == '1') {
                            tp.SetDisableAmbientSound();
                        }
                    }
                    tp.SetParameter(actorData_.p1);
                }
            }
            if (info.type == ActorType.shrine) {
                Shrine s = loadedObject.GetComponent<Shrine>();
                if (s) {
                    s.SetParameter(actorData_.p1);
                }
            }
            // Makes the block in the actor's cell walkable. It leaves gameWalls and the wall and
            // fence lists, its box collider is disabled and SetPassable(true) is called. The cell
            // is the rounded detail position shifted by MAP_CENTER - 1, on layer y + 3.
            if(info.type == ActorType.passable) {
                Vector3 posDetail = actorData_.pos.ToVector3Detail();
                int arrX = Mathf.RoundToInt((posDetail.x) + (Defines.MAP_CENTER - 1));
                int arrZ = Mathf.RoundToInt((posDetail.z) + (Defines.MAP_CENTER - 1));
                int arrY = Mathf.RoundToInt(posDetail.y) + 3;
                GameWall wall = layers[arrY].walls[arrX, arrZ];
                if (wall) {
                    gameWalls.Remove(wall);
                    wallMeshes.Remove(wall.mesh);
                    if (wall.boxCollider) {
                        wall.boxCollider.enabled = false;
                    }
                    wall.SetPassable(true);
                    if (wall.FenceType) {
                        fenceMeshes.Remove(wall.mesh);
                    }
                    if (wall.EdgeType) {
                        fenceMeshes.Remove(wall.mesh);
                    }
                }
            }

            if(info.type == ActorType.lightBeam) {
                LightBeam lightBeam = loadedObject.GetComponent<LightBeam>();
                lightBeam.SetParameter(actorData_.p1);
            }

            // val has the form id>flag>flag. With fewer than two parts the header ambient is used
            // and both flags are true. Otherwise "999>1>0" means header ambient, true, false.
            if(info.type == ActorType.ambientTrigger) {
                AmbientTrigger at = loadedObject.GetComponent<AmbientTrigger>();
                string[] contents = actorData_.val.Split(">");
                if (contents.Length <= 1) {
                    at.Setup(Game.Defines.worldBank.GetAmbientData(header.ambientId), true, true);
                } else {
                    int id = int.Parse(contents[0]);
                    if (id == 999) {
                        id = header.ambientId;
                    }
                    at.Setup(Game.Defines.worldBank.GetAmbientData(id), contents[1] == "1", contents[2] == "1");
                }
            }

            // Uses the same ambient rules as teleport, plus p1 1 or 2 for orientation up or down.
            // A val of just "1" turns ambient sound off. A longer val is split on 'x', so "0x2"
            // keeps ambient sound and sets weather 2. The wall in the passage cell is kept out of
            // merging.
            if(info.type == ActorType.passage) {
                Passage pScript = loadedObject.GetComponent<Passage>();
                Vector3Int pos_ = Vector3Int.RoundToInt(pos);
                int h = Mathf.RoundToInt(actorData_.pos.y / 100) + 3;
                if (pScript) {
                    int id = actorData_.p2;
                    if (id == 999) {
                        id = header.ambientId;
                    }
                    pScript.SetAmbientData(Game.Defines.worldBank.GetAmbientData(id));
                    if(actorData_.p1 > 0) {
                        pScript.SetOrientation((actorData_.p1 == 1 ? Orientation.up : Orientation.down));
                    }
                    if (actorData_.p3 > 0) {
                        pScript.SetDisableWeather();
                    }
                    if (!string.IsNullOrEmpty(actorData_.val)) {
                        if (actorData_.val.Length == 1 && actorData_.val[0] == '1') {
                            pScript.SetDisableAmbientSound();
                        } else if (actorData_.val.Length > 1) {
                            string[] values = actorData_.val.Split("x");
                            if (values[0] == "1") {
                                pScript.SetDisableAmbientSound();
                            }
                            int weather = -1;
                            int.TryParse(values[1], out weather);
                            if (weather >= 0) {
                                pScript.SetWeather((WeatherType)weather);
                            }
                        }
                    }
                    GameWall wall = layers[h].walls[Mathf.RoundToInt(loadedObject.transform.position.x + Defines.MAP_CENTER - 1), Mathf.RoundToInt(loadedObject.transform.position.z + Defines.MAP_CENTER - 1)];
                    if (wall) {
                        if (wall.FenceType) {
                            fenceMeshes.Remove(wall.mesh);
                        }else if (wall.type == GameWall.Type.wall) {
                            wallMeshes.Remove(wall.mesh);
                        }
                    }
                }

                if (minimap) {
                    minimap.SetTile(pos_.x, pos_.z, h, Minimap.TileType.passage, 0);
                }
            }

            if (info.stickToWall) {
                stickyObjects.Add(loadedObject);
            }
            if (info.stickToFloor) {
                stickyObjectsFloor.Add(loadedObject);
            }
        }

        // Resolves each node's target uids against all registered nodes, stopping at the first
        // "-100" marker and never linking a node to itself. Every node whose id matches becomes a
        // target, and door targets are flagged as trigger targets.
        foreach (PowerNodeRef powerNode in powerNodes) {
            if(powerNode.tids != null) {
                string sourceId = powerNode.id;
                for (int i = 0; i < powerNode.tids.Count; i++) {
                    if (powerNode.tids[i] == "-100") {
                        break;
                    }
                    foreach (PowerNodeRef target in powerNodes) {
                        string possibleEnemyId = target.id;
                        if(sourceId == possibleEnemyId) {
                            continue;
                        }
                        if (powerNode.tids[i] == possibleEnemyId) {
                            powerNode.node.AddPowerNodeTarget(target.node);
                            if (target.node is Door door) door.SetAsTriggerTarget();
                        }
                    }
                }
            }
        }

        // Each candidate spawner uid goes to the first counter that accepts it and is then
        // removed, so no later counter can claim it. i-- keeps the index on the element that
        // RemoveAt shifted down.
        foreach (KillCounter killCounter in killCounters) {
            for (int i = 0; i < possibleEnemiesAndSpawners.Count; i++) {
                if (killCounter.IsPossibleId(possibleEnemiesAndSpawners[i])) {
                    killCounter.AddEnemy(possibleEnemiesAndSpawners[i]);
                    possibleEnemiesAndSpawners.RemoveAt(i);
                    i--;
                }
            }
        }

        // Built after every actor, including magic-floor build sources, and before any enemy
        // exists.
        LocalNavMeshBuilder.GenerateMesh();

        // Reapplies each invisible wall's own Enabled state now that the navmesh is built.
        foreach(InvisibleWall invisibleWall in invisibleWalls) {
            invisibleWall.EnableCollider(invisibleWall.Enabled);
        }


        // Enemies above the current difficulty are recorded as ignored, so kill counters can drop
        // them at the end.
        foreach (LevelEditorDefines.SmEnemy enemyData_ in data.enemies) {
            if(enemyData_.dif > (int)LiveData.CurrentDifficulty) {
                ignoredEnemiesAndSpawners.Add(enemyData_.uid);
                continue;
            }
            CreatureInfo info = Game.Defines.entitiesBank.GetCreatureFromInfo(enemyData_.tid);

            // An unknown creature id leaves a warning and an empty GameObject named ERROR at its
            // position.
            if (info == null) {
                Debug.LogWarning("There should be an enemy at location " + enemyData_.pos.ToVector3Detail() + " but Type ID is -1");
                GameObject g0 = new GameObject("ERROR");
                g0.transform.position = enemyData_.pos.ToVector3Detail();
                continue;
            }

            if (info.prefab) {
                Vector3 pos = enemyData_.pos.ToVector3Detail();
                GameObject ge = Instantiate(info.prefab, pos, Quaternion.identity, containerEnemy) as GameObject;
                Creature c = ge.GetComponent<Creature>();
                if (c != null) {
                    // Creatures off the ground layer lose their NavMeshAgent. The others keep
                    // theirs but disabled, and the creature component itself starts disabled.
                    if (c.agent && !c.IsOnGroundLayer) {
                        Destroy(c.agent);
                    }
                    c.DisableSolidColliderFromNavmesh(true);
                    c.SetUid(enemyData_.uid, false);
                    if (c.agent) {
                        c.agent.enabled = false;
                    }
                    c.enabled = false;

                    // Creatures are handed to any riser or move-to actor that listed their UID.
                    foreach (EnemyRiser enemyRiser in enemyRisers) {
                        if (enemyRiser.IsId(c.UID)) {
                            enemyRiser.RegisterCreature(c);
                        }
                    }
                    foreach (CreatureMoveTo moveTo in creatureMoveTo) {
                        if (moveTo.IsId(c.UID)) {
                            moveTo.AddTarget(c);
                        }
                    }
                    c.SetLoadParameter(enemyData_.param);
                    ProcessSaveable(c, enemyData_.uid);
                }
            }
        }

        // Each riser gathers its water blocks, which then leave waterWalls, so the water it
        // controls is not merged.
        foreach (LiquidRiser risen in liquidRisers) {
            risen.GatherWaters();
            foreach (GameWall water in risen.waters) {
                waterWalls.Remove(water);
            }
            risen.transform.parent = containerWater;
        }

        // Remaining liquid tiles are sorted by liquid type into the six merge lists. Liquid of any
        // other type is not added to a list.
        foreach (GameWall wall in waterWalls) {
            if (wall.IsLiquidTile) {
                GameWall.WaterType type = wall.LiquidType();

                MeshFilter m = wall.GetComponent<MeshFilter>();
                if (type == GameWall.WaterType.waterDark) {
                    waterMeshesBlue.Add(m);
                } else if (type == GameWall.WaterType.waterLight) {
                    waterMeshesLight.Add(m);
                } else if (type == GameWall.WaterType.sewage) {
                    waterMeshesSewage.Add(m);
                } else if (type == GameWall.WaterType.lava) {
                    waterMeshesLava.Add(m);
                } else if (type == GameWall.WaterType.blood) {
                    waterMeshesBlood.Add(m);
                } else if (type == GameWall.WaterType.gore) {
                    waterMeshesGore.Add(m);
                }
            }
        }

        Level.MagicFloors_BuildNavMesh(true);

        yield return null;
        IncreaseLoadingProgress();

        if (fs != null) {
            fs.Close();
        }

        // Ambient entry 0 is applied first and the level's own ambient on top of it. The skybox
        // changes only when the header's id resolves.
        Game.Defines.worldBank.ambientData[0].Use();
        SkyboxData skyboxData = Game.Defines.worldBank.GetSkyboxData(header.skyboxId);
        if (skyboxData) {
            RenderSettings.skybox = skyboxData.material;
        }
        Game.Defines.worldBank.GetAmbientData(header.ambientId).Use();

        WeatherManager.SetMainWeather((WeatherType)header.weatherId);

        // Each ignored uid is removed from the first counter that held it and then dropped from
        // the list.
        foreach (KillCounter counter in killCounters) {
            for (int j = 0; j < ignoredEnemiesAndSpawners.Count; j++) {
                if (counter.RemoveEnemyId(ignoredEnemiesAndSpawners[j])) {
                    ignoredEnemiesAndSpawners.RemoveAt(j);
                    j--;
                }
            }
        }

        // Generated once all tiles, doors, exits and barriers have been set.
        if (minimap) {
            minimap.GenerateMap();
        }

        // UNDERWATER is a global shader keyword, so it is set or cleared on every load.
        if (header.levelSubType == (int)LevelSubType.underwater) {
            Shader.EnableKeyword("UNDERWATER");
        } else {
            Shader.DisableKeyword("UNDERWATER");
        }
        // Instanced decor keeps its GameObject but loses its ProBuilderMesh, MeshFilter and
        // MeshRenderer, so only the chunk manager draws it.
        for (int i = 0; i < meshesToDestroy.Count; i++) {
            ProBuilderMesh m = meshesToDestroy[i].GetComponent<ProBuilderMesh>();
            if (m) {
                Destroy(m);
            }
            MeshFilter m2 = meshesToDestroy[i].GetComponent<MeshFilter>();
            if (m2) {
                Destroy(m2);
            }
            Destroy(meshesToDestroy[i]);
        }

        for (int i = 0; i < usedIds.Count; i++) {
            for (int j = 0; j < usedIds.Count; j++) {
                if (i != j && usedIds[i] == usedIds[j]) {
                    Debug.Log("WOOPS");
                }
            }
        }
    }

    /// <summary>
    /// Keeps an id the component already holds when it is valid and otherwise assigns id. It always
    /// registers the saveable in SaveGame.allSaveablesOnLoad. A repeated id is logged and not
    /// recorded in usedIds again.
    /// </summary>
    private void ProcessSaveable(ISaveable saveable, string id) {
        if (saveable == null) {
            return;
        }
        Saveable s = saveable.GetSaveable();
        if (s == null) {
            return;
        }
        if (!s.ValidID) {
            saveable.GetSaveable().SetID(id);
        }
        SaveGame.allSaveablesOnLoad.Add(saveable);
        if (usedIds.Contains(id)) {
            Debug.Log("Woops");
            return;
        }
        usedIds.Add(id);
    }

    void _Update() {
        
    }

    /// <summary>
    /// Ids passed to ProcessSaveable, each stored once.
    /// </summary>
    List<string> usedIds = new List<string>();

    /// <summary>
    /// Waits 0.01 s of real time, then merges each block list into its master mesh and moves the
    /// water masters under containerWater.
    /// </summary>
    IEnumerator MergeWithDelay() {
        yield return new WaitForSecondsRealtime(0.01f);

        Merge(ref floorMeshes, meshFloor);
        Merge(ref wallMeshes, meshWalls);

        Merge(ref ceilingMeshes, meshCeiling);
        Merge(ref fenceMeshes, meshFence);

        Merge(ref waterMeshesBlue, meshWater);
        Merge(ref waterMeshesLight, meshWaterLight);
        Merge(ref waterMeshesSewage, meshWaterSewage);
        Merge(ref waterMeshesLava, meshWaterLava);
        Merge(ref waterMeshesBlood, meshWaterBlood);
        Merge(ref waterMeshesGore, meshWaterGore);

        meshWater.transform.parent = containerWater;
        meshWaterLight.transform.parent = containerWater;
        meshWaterSewage.transform.parent = containerWater;
        meshWaterLava.transform.parent = containerWater;
        meshWaterBlood.transform.parent = containerWater;
        meshWaterGore.transform.parent = containerWater;
    }

    /// <summary>
    /// Reparents sticky objects onto the block they touch so they move with it. It runs after
    /// merging, when merged block objects are already gone, so a parent is either a block kept out
    /// of the lists or the object of the collider that was hit.
    /// </summary>
    IEnumerator StickObjectsToWallDelay() {
        yield return new WaitForSecondsRealtime(0.05f);

        foreach (GameObject g in stickyObjects) {
            // The ray starts 0.5 up and 0.01 behind the object and reaches 0.55 along its facing,
            // on the wall layer only.
            Ray ray = new Ray(g.transform.position + Vector3.up * 0.5f - g.transform.forward * 0.01f, g.transform.forward);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 0.55f, Game.Defines.layers.wall)) {
                if (hit.collider) {
                    g.transform.SetParent(hit.collider.transform);
                }
            }
            // Without a hit, the cell one step ahead is looked up in the grid, and only a plain
            // wall there becomes the parent. Example: an object at (3, 0, 5) facing +x checks cell
            // (4, 5) on layer 3.
            if (hit.collider == null) {
                Vector3Int pos = Vector3Int.RoundToInt(g.transform.position) + Vector3Int.RoundToInt(g.transform.forward);
            
                if(Mathf.Abs(pos.x) < (Defines.MAP_CENTER - 1)) {
                    if(Mathf.Abs(pos.z) < (Defines.MAP_CENTER - 1)) {
                        pos.y = Mathf.FloorToInt(g.transform.position.y);
                        GameWall wall = layers[pos.y + 3].walls[pos.x + (Defines.MAP_CENTER - 1), pos.z + (Defines.MAP_CENTER - 1)];
                        if (wall) {
                            if(wall.type == GameWall.Type.wall) {
                                g.transform.SetParent(wall.transform.parent);
                            }
                        }
                    }
                }
            }
        }

        // Reverse objects cast backwards from 0.5 up and have no grid fallback.
        foreach (GameObject g in stickyObjectsReverse) {
            Ray ray = new Ray(g.transform.position + Vector3.up * 0.5f, -g.transform.forward);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 0.55f, Game.Defines.layers.wall)) {
                if (hit.collider) {
                    g.transform.SetParent(hit.collider.transform);
                }
            }
        }
        // Floor-sticky objects cast 0.55 down from 0.1 above. Failing that, a plain wall one layer
        // below the rounded position is used, and objects at y -3 or lower have no layer below.
        foreach (GameObject g in stickyObjectsFloor) {
            Ray ray = new Ray(g.transform.position + Vector3.up * 0.1f, Vector3.down);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 0.55f, Game.Defines.layers.wall)) {
                if (hit.collider) {
                    g.transform.SetParent(hit.collider.transform);
                }
            }
            if (hit.collider == null) {
                Vector3Int pos = Vector3Int.RoundToInt(g.transform.position);
                if(pos.y > -3) {
                    GameWall wall = layers[(pos.y + 3) - 1].walls[pos.x + (Defines.MAP_CENTER - 1), pos.z + (Defines.MAP_CENTER - 1)];
                    if (wall) {
                        if (wall.type == GameWall.Type.wall) {
                            g.transform.SetParent(wall.transform.parent);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// After 0.1 s of real time, and only in the game state, it merges meshes, attaches sticky
    /// objects, sinks water-bound decor and tints decor renderers. In any other state it does
    /// nothing and meshesMerged stays false.
    /// </summary>
    IEnumerator MergeMeshes() {
        yield return new WaitForSecondsRealtime(0.1f);
        if (!meshesMerged) {
            if(GameStateManager.CurrentGameState == GameState.Type.game) {
                // Set before the nested coroutines start, so any later call sees it and skips
                // merging.
                meshesMerged = true;

                yield return StartCoroutine(MergeWithDelay());
                yield return StartCoroutine(StickObjectsToWallDelay());

                // A transform whose layer below holds water is lowered 0.15. Layer 0 has nothing
                // below it. Example: decor at y 0.2 rounds to layer 3 and checks layer 2 in its
                // cell.
                foreach (Transform t in sinkToWaterOnStart) {
                    int pos = Mathf.RoundToInt(t.position.y) + 3;
                    if (pos == 0) {
                        continue;
                    }
                    GameWall wall = layers[(pos - 1)].walls[Mathf.RoundToInt(t.position.x + (Defines.MAP_CENTER - 1)), Mathf.RoundToInt(t.position.z + (Defines.MAP_CENTER - 1))];
                    if (wall) {
                        if (wall.type == GameWall.Type.water) {
                            t.transform.position += Vector3.down * 0.15f;
                        }
                    }
                }
                // Each queued renderer gets a property block with _Color set to a grey from
                // GetShadeValue and alpha 1: shade 3 gives 0.7.
                foreach (MeshRenderer m in meshRenderersToShadeOnStart) {
                    if (m) {
                        Color c = Color.white * GetShadeValue(m.transform.position);
                        c.a = 1;
                        MaterialPropertyBlock block = new MaterialPropertyBlock();
                        block.SetColor("_Color", c);
                        m.SetPropertyBlock(block);
                    }
                }
            }
        }
    }

    private void LateUpdate() {
    }

    /// <summary>
    /// Combines every listed filter into a new mesh on masterMesh, hides their renderers, destroys
    /// each filter's parent object and gives the combined mesh to the master's MeshCollider. The
    /// combined mesh uses 32-bit indices so it can exceed the 65,535-vertex limit of 16-bit meshes.
    /// </summary>
    void Merge(ref List<MeshFilter> listOfFilters, MeshFilter masterMesh) {
        if (listOfFilters == null) {
            return;
        }
        if (masterMesh == null) {
            return;
        }


        // Copies the list into an array so the loops below work on a fixed set.
        MeshFilter[] filters = new MeshFilter[listOfFilters.Count];
        for (int i = 0; i < listOfFilters.Count; i++) {
            filters[i] = listOfFilters[i];
        }

        var combineInstances = new CombineInstance[listOfFilters.Count];
        int index = 0;
        for (var i = 0; i < filters.Length; i++) {
            // Filters without a sharedMesh are skipped, so index can end below the array length.
            if (filters[i].sharedMesh == null) {
                continue;
            }
            combineInstances[index].mesh = filters[i].sharedMesh;
            combineInstances[index++].transform = filters[i].transform.localToWorldMatrix;
            filters[i].GetComponent<Renderer>().enabled = false;
        }

        masterMesh.mesh = new Mesh();
        masterMesh.mesh.indexFormat = IndexFormat.UInt32;
        masterMesh.mesh.CombineMeshes(combineInstances);
        masterMesh.gameObject.SetActive(true);

        // Parents are destroyed for every listed filter, including those skipped above.
        for (var i = 0; i < listOfFilters.Count; i++) {
            Destroy(filters[i].transform.parent.gameObject);
        }
        masterMesh.GetComponent<MeshCollider>().sharedMesh = masterMesh.mesh;
    }

    /// <summary>
    /// Counts recursive visits of one GetLiquidWalls search; past 1000 the search stops.
    /// </summary>
    static int safetyCheck = 0;
    /// <summary>
    /// Collects the connected water blocks on pos's layer into list by flood fill. pos is given in
    /// world cells; x and z are shifted by MAP_CENTER here, and the visit counter is reset per
    /// search.
    /// </summary>
    public static void GetLiquidWalls(Vector3Int pos, ref List<GameWall> list) {
        safetyCheck = 0;
        pos.x += Defines.MAP_CENTER;
        pos.z += Defines.MAP_CENTER;
        instance.GetLiquidWalls(pos, pos, ref list);
    }

    /// <summary>
    /// Visits the four neighbours on the same layer. Cells off the grid, cells without water and
    /// cells already in list end that branch. Skipping origin avoids one step straight back, and
    /// the list check stops loops.
    /// </summary>
    void GetLiquidWalls(Vector3Int origin, Vector3Int pos, ref List<GameWall> list) {
        safetyCheck++;
        if (safetyCheck > 1000) {
            return;
        }
        if (pos.x < 0 || pos.z < 0 || pos.x >= Defines.MAP_SIZE || pos.z >= Defines.MAP_SIZE) {
            return;
        }
        int h = pos.y + 3;
        GameWall wall = instance.layers[h].walls[pos.x, pos.z];
        if (wall == null || wall.type != GameWall.Type.water) {
            return;
        }
        if (list.Contains(wall)) {
            return;
        }
        list.Add(wall);

        Vector3Int left = pos + Vector3Int.left;
        Vector3Int right = pos + Vector3Int.right;
        Vector3Int forward = pos + Vector3Int.forward;
        Vector3Int backward = pos + Vector3Int.back;
        if (origin != forward) {
            GetLiquidWalls(pos, forward, ref list);
        }
        if (origin != backward) {
            GetLiquidWalls(pos, backward, ref list);
        }
        if (origin != right) {
            GetLiquidWalls(pos, right, ref list);
        }
        if (origin != left) {
            GetLiquidWalls(pos, left, ref list);
        }
    }

    /// <summary>
    /// Static switch; while it is false, every shade query returns 1. Nothing in the shown code
    /// changes it.
    /// </summary>
    static bool shadingOn = true;
    /// <summary>
    /// Reads layer 3 shade at a grid position that is already shifted; off-grid positions give 1.
    /// Example: shade 2 returns 0.8.
    /// </summary>
    public static float GetShadeGroundValue(Vector2Int pos) {
        if (!shadingOn) return 1;
        if (pos.x < 0 || pos.x >= Defines.MAP_SIZE) {
            return 1;
        }
        if (pos.y < 0 || pos.y >= Defines.MAP_SIZE) {
            return 1;
        }
        float val = instance.layers[3].shade[pos.x, pos.y];
        return 1f - (val * 0.1f);
    }
    /// <summary>
    /// Converts a world position to a cell, rounding and shifting by MAP_CENTER, and to a layer,
    /// rounded y + 3 clamped to 0..6. It returns 1 - 0.1 * shade, so shade 5 gives 0.5.
    /// </summary>
    public static float GetShadeValue(Vector3 pos) {
        if (!shadingOn) return 1;
        int x = Mathf.RoundToInt(pos.x) + Defines.MAP_CENTER;
        int z = Mathf.RoundToInt(pos.z) + Defines.MAP_CENTER;
        if (x < 0 || x >= Defines.MAP_SIZE) {
            return 1;
        }
        if (z < 0 || z >= Defines.MAP_SIZE) {
            return 1;
        }
        int y = Mathf.RoundToInt(pos.y) + 3;
        y = Mathf.Clamp(y, 0, 6);
        float val = instance.layers[y].shade[x, z];
        return 1f - (val * 0.1f);
    }

    private void SetState(LoadingState loadingState) {
        state = loadingState;
    }

    /// <summary>
    /// pos is shifted back by one into groundBlocks indices. The cell counts as ground when it is
    /// marked floor, when the layer below is marked wall, or when it is liquid. The result is still
    /// false if the cell's own mark is none, fence or edge.
    /// </summary>
    public static bool IsFreeGround(Vector2Int pos, int layer) {
        if (layer < 0 || layer > 6) {
            return false;
        }
        pos -= Vector2Int.one;
        if (pos.x < 0 || pos.y < 0) {
            return false;
        }
        LevelEditorDefines.BlockType type = instance.groundBlocks[pos.x, pos.y, layer];
        bool on = type == LevelEditorDefines.BlockType.floor;
        if(!on && layer >= 1) {
            on = instance.groundBlocks[pos.x, pos.y, layer - 1] == LevelEditorDefines.BlockType.wall;
        }
        if (!on) {
            on = IsWater(pos, layer);
        }
        return on && type != LevelEditorDefines.BlockType.none && !EditorUtil.IsFenceBlockType(type) && !EditorUtil.IsEdgeBlockType(type);
    }

    /// <summary>
    /// True only for cells marked liquid; the layer and both coordinates are range-checked after
    /// the one-cell shift.
    /// </summary>
    public static bool IsWater(Vector2Int pos, int layer) {
        pos -= Vector2Int.one;
        if (layer < 0 || layer > 6) {
            return false;
        }
        if (pos.x < 0 || pos.y < 0) {
            return false;
        }
        if (pos.x >= Defines.MAP_SIZE || pos.y >= Defines.MAP_SIZE) {
            return false;
        }
        return instance.groundBlocks[pos.x, pos.y, layer] == LevelEditorDefines.BlockType.liquid;
    }

    /// <summary>
    /// Toggles a cell between liquid and none. A cell holding any other mark is left as it is, so
    /// water never overwrites floors or walls.
    /// </summary>
    public static void SetWater(Vector2Int pos, int layer, bool set) {
        pos -= Vector2Int.one;
        LevelEditorDefines.BlockType val = instance.groundBlocks[pos.x, pos.y, layer];
        if (val != LevelEditorDefines.BlockType.none && val != LevelEditorDefines.BlockType.liquid) {
            return;
        }
        instance.groundBlocks[pos.x, pos.y, layer] = set ? LevelEditorDefines.BlockType.liquid : LevelEditorDefines.BlockType.none;
    }
    
    /// <summary>
    /// Plays the track chosen by the loaded header's musicId.
    /// </summary>
    public static void PlayMusic() {
        MusicPlayer.PlayMusic(Game.Sounds.GetMusicInfo(header.musicId));
    }
    /// <summary>
    /// Plays the ambient sound chosen by the loaded header's ambSnd.
    /// </summary>
    public static void PlayAmbient() {
        SoundPlayer.PlayAmbient(Game.Sounds.GetAmbientSound(header.ambSnd));
    }

    /// <summary>
    /// Starts from the total antenae count and subtracts each destroyed one.
    /// </summary>
    public static int AntenaesRemaining() {
        int val = instance.antenae.Count;
        for (int i = 0; i < instance.antenae.Count; i++) {
            if (instance.antenae[i].Destroyed) {
                val--;
            }
        }
        return val;
    }

    /// <summary>
    /// Loader for format-0 maps, following _LoadMap's order with integer uids converted to strings.
    /// Saveables are added straight to SaveGame.allSaveablesOnLoad for each kind, and after enemies
    /// every one of them receives a fresh id from saveIdPool. Minimap tiles and doors use layer 3
    /// throughout.
    /// </summary>
    IEnumerator _LoadMapOld(string path, Stream stream = null) {
        foreach (LevelEditorDefines.SaveDecorData decorData_ in dataOld.decor) {
            DecorInfo info = Game.Defines.entitiesBank.GetDecorFromTypeId(decorData_.tid);

            if (info == null) continue;
            decorAll++;
            if (LiveData.CurrentGameType == GameType.studioLevel) {
                if (Game.Defines.skipDecorOptimization && info.performanceSkip) {
                    decorSkipped++;
                    if (decorSkipped % Game.Defines.skipDecorStep == 0) {
                        continue;
                    }
                }
            }

            DecorInfo.ParamData paramData = null;
            if (info.paramData != null) {
                if (info.paramData.Length > 0) {
                    if (decorData_.p < info.paramData.Length) {
                        paramData = info.paramData[decorData_.p];
                    }
                }
            }

            GameObject prefab = paramData != null && paramData.prefab != null ? paramData.prefab : info.prefab;
            if (LiveData.CurrentGameType == GameType.studioLevel) {
                if (info.studioPrefab != null) {
                    prefab = info.studioPrefab;
                }
            }

            if (prefab == null) {
                continue;
            }

            decorLoaded++;
            Vector3 pos = decorData_.pos.ToVector3Detail();
            if (info.instancing) {
                if (chunkManager) {
                    if (paramData != null) {
                        if (paramData.type == DecorInfo.ParamData.Type.verticalOffset) {
                            pos += Vector3.up * paramData.valueFloat;
                        }
                    }
                    chunkManager.RegisterInstancedObject(prefab, pos);
                    if (!info.instanceMeshOnly) {
                        continue;
                    }
                }
            }
            GameObject g = Instantiate(prefab, containerDecor) as GameObject;
            if (info.instancing) {
                if (chunkManager) {
                    if (info.instanceMeshOnly) {
                        MeshRenderer m = g.GetComponent<MeshRenderer>();
                        if (m) {
                            meshesToDestroy.Add(m);
                        }
                    }
                }
            }
            ISaveable saveable = g.GetComponent<ISaveable>();

            // Decor becomes saveable only when its uid is non-negative.
            if (saveable != null && decorData_.uid >= 0) {
                SaveGame.allSaveablesOnLoad.Add(saveable);
            }

            if (g) g.transform.position = pos;


            Destructable destructable = g.GetComponent<Destructable>();
            if (destructable) {
                if (chunkManager) {
                    destructable.chunk = ChunkManager.GetChunk(g.transform.position);
                }
            }

            if (!info.skipShading) {
                MeshRenderer meshRenderer = g.GetComponentInChildren<MeshRenderer>();
                if (meshRenderer) {
                    meshRenderersToShadeOnStart.Add(meshRenderer);
                }
            }
            if (info.sinkInWater) {
                sinkToWaterOnStart.Add(g.transform);
            }
            if (info.chunked) {
                if (destructable) {
                    ChunkManager.AddChild(g.transform);
                } else {
                    ChunkManager.AddTransform(g.transform);
                }
            }


            float mult = 90;
            if (info.preciseRotation) {
                mult = 45f;
            }
            g.transform.localRotation = Quaternion.Euler(Vector3.up * (decorData_.rot * mult - info.rotaitonOffset * 90f));

            // Container pickups are looked up without the character converter, and no treasure is
            // counted in this format.
            Container c = g.GetComponent<Container>();
            if (c != null) {
                foreach (LevelEditorDefines.SaveContainerData containerData in dataOld.containers) {
                    if (containerData.tid != decorData_.uid) continue;
                    foreach (int containableId in containerData.cids) {
                        PickupInfo pickupInfo = Game.Defines.entitiesBank.GetPickupFromTypeId(containableId);
                        c.items.Add(pickupInfo);
                        if (pickupInfo.type == PickupType.bonus) {
                            Level.RegisterBonusItem();
                        }
                        if (pickupInfo.type == PickupType.pigleton) {
                            Level.RegisterPiggleton();
                        }
                    }
                }
            }

            if (paramData != null) {
                if (paramData.disableLight) {
                    RetroLight l = g.GetComponent<RetroLight>();
                    if (l) {
                        l.Disable();
                    }
                }

                if (paramData.type == DecorInfo.ParamData.Type.meshTextureAtlas) {
                        MeshTextureAtlas[] textureAtlas = g.GetComponentsInChildren<MeshTextureAtlas>();

                    foreach (MeshTextureAtlas a in textureAtlas) {
                        a.SetTextureFrame(paramData.valueNum);
                    }
                    if (textureAtlas == null || textureAtlas.Length == 0) {
                        MeshAtlasAnimation[] animatedAtlas = g.GetComponentsInChildren<MeshAtlasAnimation>();
                        foreach (MeshAtlasAnimation a in animatedAtlas) {
                            a.SetFrame(paramData.valueNum);
                        }
                    }
                } else if (paramData.type == DecorInfo.ParamData.Type.meshTextureAtlasAnimation) {
                    MeshAtlasAnimation[] atlasAnimation = g.GetComponentsInChildren<MeshAtlasAnimation>();
                    foreach (MeshAtlasAnimation a in atlasAnimation) {
                        a.PlayAnimation(paramData.valueText, null);
                    }
                } else if (paramData.type == DecorInfo.ParamData.Type.verticalOffset) {
                }

            } else if (info.meshTextureAtlas) {
                MeshTextureAtlas[] textureAtlas = g.GetComponentsInChildren<MeshTextureAtlas>();
                foreach (MeshTextureAtlas a in textureAtlas) {
                    if (decorData_.p < info.paramValues.Length) {
                        a.SetTextureFrame(info.paramValues[decorData_.p]);
                    }
                }
            }

            Vector3Int pos_ = Vector3Int.RoundToInt(g.transform.position);

            if (info.stickToWall) {
                stickyObjects.Add(g);
            }
            if (info.stickToFloor) {
                stickyObjectsFloor.Add(g);
            }
        }
        yield return null;
        IncreaseLoadingProgress();

        // Pickups here are registered for saving but get no uid of their own; the id pass after
        // enemies numbers them.
        foreach (LevelEditorDefines.SavePickupData pickupData_ in dataOld.pickups) {
            if (pickupData_.dif > (int)LiveData.CurrentDifficulty) continue;
            PickupInfo info = Game.Defines.entitiesBank.GetPickupFromTypeId(pickupData_.tid);
            if (info.prefab) {
                GameObject g = Instantiate(info.prefab, containerPickups) as GameObject;
                g.transform.position = pickupData_.pos.ToVector3Detail();

                ChunkManager.AddChild(g.transform);

                Pickup s = g.GetComponent<Pickup>();

                if (chunkManager) {
                    s.chunk = ChunkManager.GetChunk(g.transform.position);
                }

                if (info.type == PickupType.bonus) {
                    Level.RegisterBonusItem();
                }
                if (info.type == PickupType.pigleton) {
                    Level.RegisterPiggleton();
                }

                SaveGame.allSaveablesOnLoad.Add(s);
            }
        }
        yield return null;
        IncreaseLoadingProgress();

        List<string> possibleEnemiesAndSpawners = new List<string>();
        List<EnemyRiser> enemyRisers = new List<EnemyRiser>();

        List<KillCounter> killCounters = new List<KillCounter>();
        List<string> ignoredEnemiesAndSpawners = new List<string>();

        foreach (LevelEditorDefines.SaveActorData actorData_ in dataOld.actors) {
            ActorInfo info = Game.Defines.entitiesBank.GetActorFromTypeId(actorData_.tid);
            Vector3 pos = actorData_.pos.ToVector3Detail();

            GameObject loadedObject = null;

            // Same difficulty rule as _LoadMap, with the spawner uid converted to a string for
            // kill-counter matching.
            if (info.canSetDifficulty) {
                if (actorData_.d > (int)LiveData.CurrentDifficulty) {
                    if (info.type == ActorType.enemySpawner) {
                        ignoredEnemiesAndSpawners.Add(actorData_.uid.ToString());
                    }
                    continue;
                }
            }

            if (info.type == ActorType.poi) {
                Level.RegisterPoi(pos);
                continue;
            }

            if (info.prefab != null) {
                loadedObject = Instantiate(info.prefab, containerActors) as GameObject;
                loadedObject.transform.position = pos;
                loadedObject.transform.localRotation = Quaternion.Euler(Vector3.up * actorData_.rot * 90f);

                PowerNode powerNode = loadedObject.GetComponent<PowerNode>();

                if (powerNode) {
                    // Old target lists are integers, copied as strings so the linking pass can
                    // compare them with the string ids.
                    PowerNodeRef r = new PowerNodeRef();
                    r.node = powerNode;
                    r.id = actorData_.uid.ToString();
                    r.tids = new List<string>();
                    if (actorData_.tgs != null) {
                        foreach (int id in actorData_.tgs) {
                            r.tids.Add(id.ToString());
                        }
                    }
                    powerNodes.Add(r);
                }

                // Doors are drawn on minimap layer 3 and registered as saveables, as is any
                // Destructable on an actor.
                if (info.type == ActorType.door) {
                    Door doorScript = loadedObject.GetComponent<Door>();
                    minimap.SetDoorTile(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.z), 3, actorData_.rot, doorScript.KeyRequired);
                    SaveGame.allSaveablesOnLoad.Add(doorScript);
                }

                Destructable breakable = loadedObject.GetComponent<Destructable>();
                if (breakable) {
                    SaveGame.allSaveablesOnLoad.Add(breakable);
                }
            }

            // No shop check in this format. The editor test position is applied whenever its y is
            // 0.
            if (info == Game.Defines.entitiesBank.special.playerStart) {
                Level.Player1.EnableController(false);
                Level.Player1.SetPosition(pos);
                Level.Player1.SetLookAxis(Vector3.up * actorData_.rot * 90f);
                if (LiveData.CurrentGameType == GameType.editorLevel) {
                    if (LiveData.editorTestPosition.y == 0) {
                        Level.GetPlayer(0).SetPosition(LiveData.editorTestPosition);
                    }
                }
            }

            if(info.type == ActorType.levelStartActivator) {
                levelStartActivators.Add(loadedObject.GetComponent<Relay>());
            }

            // p1 1 makes the relay fire only once, and only such relays are registered for saving.
            if (info.type == ActorType.relay) {
                Relay r = loadedObject.GetComponent<Relay>();
                r.SetOnce(actorData_.p1 == 1);
                if (actorData_.p1 == 1) {
                    SaveGame.allSaveablesOnLoad.Add(r);
                }
            }

            // Same pushable setup as _LoadMap, with target ids converted to strings.
            if (info.type == ActorType.pushWall) {
                Vector3Int pos_ = Vector3Int.RoundToInt(pos);
                GameWall wall = layers[pos_.y + 3].walls[pos_.x + (Defines.MAP_CENTER - 1), pos_.z + (Defines.MAP_CENTER - 1)];

                if (wall) {
                    Pushable p = wall.transform.parent.gameObject.AddComponent<Pushable>();

                    PowerNodeRef r = new PowerNodeRef();
                    r.node = p;
                    r.id = actorData_.uid.ToString();
                    r.tids = new List<string>();
                    if(actorData_.tgs != null) {
                        foreach(int id in actorData_.tgs) {
                            r.tids.Add(id.ToString());
                        }
                    }
                    powerNodes.Add(r);
                    SaveGame.allSaveablesOnLoad.Add(p);
                }
                MeshFilter m = wall.mesh;
                wallMeshes.Remove(m);
            }
            if (info.type == ActorType.message) {
                loadedObject.GetComponent<MessageTrigger>().Setup(actorData_.val);
            }

            if (info.type == ActorType.achievement) {
                loadedObject.GetComponent<AchievementActor>().SetAchievement(actorData_.val);
            }

            if (info.type == ActorType.enemyRiser) {
                EnemyRiser enemyRiser = loadedObject.GetComponent<EnemyRiser>();
                enemyRisers.Add(enemyRiser);
                if (actorData_.tgs != null) {
                    enemyRiser.SetTargets(actorData_.tgs);
                }
                if (actorData_.p1 == 1) {
                    enemyRiser.SetExclusive();
                }
            }

            if (info.type == ActorType.shootableSwitch) {
                Vector3 euler = loadedObject.transform.localEulerAngles;
                if (actorData_.p1 == 1) {
                    euler.x = -90;
                }
                if (actorData_.p1 == 1) {
                    euler.x = 90;
                }
                loadedObject.transform.localEulerAngles = euler;

                loadedObject.transform.position += Vector3.up * 0.5f;

                ISaveable s = loadedObject.GetComponent<ISaveable>();
                SaveGame.allSaveablesOnLoad.Add(s);
            }

            if (info.type == ActorType.counter) {
                CountActivator c = loadedObject.GetComponent<CountActivator>();
                SaveGame.allSaveablesOnLoad.Add(c);
            }

            if (info.type == ActorType.secretArea) {
                SecretArea secret = loadedObject.GetComponent<SecretArea>();
                SaveGame.allSaveablesOnLoad.Add(secret);
            }

            if (info.type == ActorType.playerTrigger) {
                AreaTrigger playerAreaTrigger = loadedObject.GetComponent<AreaTrigger>();
                playerAreaTrigger.SetSizeParameter(actorData_.p1);
                loadedObject.transform.localRotation = Quaternion.Euler(Vector3.up * actorData_.rot * 90f);
                SaveGame.allSaveablesOnLoad.Add(playerAreaTrigger);
            }

            if (info.type == ActorType.shrine) {
                Shrine shrine = loadedObject.GetComponent<Shrine>();
                SaveGame.allSaveablesOnLoad.Add(shrine);
            }
            // Same "-100" split as _LoadMap: integer targets are converted to strings before the
            // marker is checked, so -100 becomes "-100".
            if (info.type == ActorType.killCounter) {
                bool isPossibleIds = false;
                KillCounter counter = loadedObject.GetComponent<KillCounter>();
                if (actorData_.tgs == null || actorData_.tgs.Count == 0) {
                    continue;
                }

                killCounters.Add(counter);
                counter.SetId(actorData_.uid.ToString());
                SaveGame.allSaveablesOnLoad.Add(counter);
                for (int i = 0; i < actorData_.tgs.Count; i++) {
                    int currentKillActivatorValue = actorData_.tgs[i];
                    string value = currentKillActivatorValue.ToString();
                    if (value == "-100") {
                        isPossibleIds = true;
                    } else if (isPossibleIds) {
                        counter.AddEnemy(value);
                    } else {
                        counter.AddPossibleId(value);
                    }
                }
            }

            if (info.type == ActorType.triggerSwitch) {
                Switch s = loadedObject.GetComponent<Switch>();
                if (actorData_.p1 == 1) {
                    s.SetOnByDefault();
                }
                if(actorData_.p2 == 1) {
                    s.SetMultiUse();
                }
                SaveGame.allSaveablesOnLoad.Add(s);
            }

            if (info.type == ActorType.liquidRiser) {
                LiquidRiser risen = loadedObject.GetComponent<LiquidRiser>();
                loadedObject.GetComponent<LiquidRiser>().Setup(actorData_.p1, actorData_.p2);
                liquidRisers.Add(risen);
                SaveGame.allSaveablesOnLoad.Add(risen);
            }

            // Same wall interactor setup as _LoadMap; the interactor is also registered for
            // saving.
            if (info.type == ActorType.wallDestroyer || info.type == ActorType.wallOpener || info.type == ActorType.wallRiser || info.type == ActorType.wallMover) {
                Vector3Int cell = Vector3Int.FloorToInt(pos);
                GameWall wall = layers[cell.y + 3].walls[cell.x + (Defines.MAP_CENTER - 1), cell.z + (Defines.MAP_CENTER - 1)];
                if (wall) {
                    WallInteractor interactor = loadedObject.GetComponent<WallInteractor>();
                    if (info.type == ActorType.wallDestroyer) {
                        interactor.Setup(WallInteractor.Type.destroyer, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    } else if (info.type == ActorType.wallOpener) {
                        interactor.Setup(WallInteractor.Type.opener, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    } else if (info.type == ActorType.wallRiser) {
                        interactor.Setup(WallInteractor.Type.riser, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    } else if (info.type == ActorType.wallMover) interactor.Setup(WallInteractor.Type.mover, wall, wall.transform.parent, actorData_.p1, actorData_.p2);
                    if (interactor) {
                        SaveGame.allSaveablesOnLoad.Add(interactor);
                    }
                    MeshFilter m = wall.mesh;
                    wallMeshes.Remove(m);
                    fenceMeshes.Remove(m);
                    waterMeshesBlue.Remove(m);
                    waterMeshesLight.Remove(m);
                    waterMeshesSewage.Remove(m);
                    waterMeshesLava.Remove(m);
                }
            }

            // Every spawner uid becomes a kill-counter candidate, and the spawner is registered
            // for saving.
            if (info.type == ActorType.enemySpawner) {
                ObjectSpawner spawner = loadedObject.GetComponent<ObjectSpawner>();
                possibleEnemiesAndSpawners.Add(actorData_.uid.ToString());
                if (spawner) {
                    CreatureInfo creatureInfo = Game.Defines.entitiesBank.GetCreatureFromInfo(actorData_.p1);
                    if (creatureInfo) {
                        spawner.SetEnemy(creatureInfo, actorData_.uid.ToString());
                    }
                    SaveGame.allSaveablesOnLoad.Add(spawner);
                }
            }

            if (info.type == ActorType.delay) {
                Delayer scr = loadedObject.GetComponent<Delayer>();
                scr.Initialize(actorData_.p1);
                SaveGame.allSaveablesOnLoad.Add(scr);
            }

            // Collider state is set from p1 here and reapplied after the navmesh build.
            if (info.type == ActorType.invisibleWall) {
                InvisibleWall scr = loadedObject.GetComponent<InvisibleWall>();
                if (actorData_.p1 > 0) {
                    scr.EnableCollider(false);
                }
                SaveGame.allSaveablesOnLoad.Add(scr);
                invisibleWalls.Add(scr);
            }

            if (info.type == ActorType.earthquake) {
                loadedObject.GetComponent<Quaker>().Setup(actorData_.p1, actorData_.p2);
            }

            if (info.type == ActorType.breakWall) {
                Vector3Int cell = Vector3Int.RoundToInt(pos);
                GameWall breakWall = layers[cell.y + 3].walls[cell.x + (Defines.MAP_CENTER - 1), cell.z + (Defines.MAP_CENTER - 1)];
                if (breakWall) {
                    loadedObject.GetComponent<Destructable>().SetTargetWall(breakWall.transform.parent.gameObject.transform);
                    MeshFilter m = breakWall.mesh;
                    wallMeshes.Remove(m);
                }
            }

            // Exit tile and levelEndPos follow the same rule as _LoadMap, on layer 3.
            if (info.type == ActorType.levelEnd) {
                if (minimap) {
                    Vector3Int posInMap = Vector3Int.RoundToInt(pos - loadedObject.transform.forward);
                    minimap.SetTile(posInMap.x, posInMap.z, 3, Minimap.TileType.exit, 0);
                    levelEndPos = (Vector3)Vector3Int.RoundToInt(pos) + loadedObject.transform.forward;
                    stickyObjectsReverse.Add(loadedObject);
                }
            }

            if (info.type == ActorType.turret) {
                WallTurret turret = loadedObject.GetComponent<WallTurret>();
                SaveGame.allSaveablesOnLoad.Add(turret);
                if (turret) {
                    turret.interval = (actorData_.p1 + 1) * 0.5f;
                    turret.SetCurrentTime(actorData_.p2 * 0.5f);
                }
            }
            if (info.type == ActorType.waypoint) {
                Waypoint waypoint = loadedObject.GetComponent<Waypoint>();
                SaveGame.allSaveablesOnLoad.Add(waypoint);
            }
            if (info.type == ActorType.magicField) {
                MagicFieldType fieldType = loadedObject.GetComponent<MagicField>().FieldType;
                Vector3Int posInMap = Vector3Int.RoundToInt(pos);
                Minimap.TileType type = Minimap.TileType.barrierBlue;
                if (fieldType == MagicFieldType.green) {
                    type = Minimap.TileType.barrierGreen;
                } else if (fieldType == MagicFieldType.red) {
                    type = Minimap.TileType.barrierRed;
                }

                if (minimap) {
                    minimap.SetTile(posInMap.x, posInMap.z, 3, type, actorData_.rot);
                }

            }

            if (info.type == ActorType.magicFloor) {
                BoxCollider boxCollider = loadedObject.transform.GetComponent<BoxCollider>();
                if (boxCollider) {
                    LocalNavMeshBuilder.Instance.AddBuildSource(boxCollider);
                }
                Level.RegisterMagicFloor(loadedObject.transform);
            }

            if (info.type == ActorType.soundFx) {
                SoundTrigger stScript = loadedObject.GetComponent<SoundTrigger>();
                SaveGame.allSaveablesOnLoad.Add(stScript);
                stScript.Setup(actorData_.p1);
            }

            if (info.type == ActorType.visualEffect) {
                EffectSpawner slScript = loadedObject.GetComponent<EffectSpawner>();
                SaveGame.allSaveablesOnLoad.Add(slScript);
                slScript.Setup(actorData_.p1);
            }

            if (info.type == ActorType.spikes) {
                SpikeTrap spScript = loadedObject.GetComponent<SpikeTrap>();
                SaveGame.allSaveablesOnLoad.Add(spScript);
                if (spScript) {
                    spScript.SetParameters(actorData_.p1 * 0.5f, (actorData_.p2 + 1) * 0.5f);
                }
            }

            if (info.type == ActorType.deactivator) {
                Deactivator dScript = loadedObject.GetComponent<Deactivator>();
                SaveGame.allSaveablesOnLoad.Add(dScript);
            }

            if (info.type == ActorType.combination) {
                Combination c = loadedObject.GetComponent<Combination>();
                if (c) {
                    c.SetFromText(actorData_.val, actorData_.p1 == 1);
                }
                SaveGame.allSaveablesOnLoad.Add(c);
            }

            if (info.type == ActorType.boulderSpawner) {
                BoulderSpawner b = loadedObject.GetComponent<BoulderSpawner>();
                if (b) {
                    b.SetParameters(actorData_.p1, actorData_.p2);
                }
            }

            if (info.type == ActorType.teleport) {
                Teleport tp = loadedObject.GetComponent<Teleport>();
                if (tp) {
                    int id = actorData_.p2;
                    if (id == 999) {
                        id = header.ambientId;
                    }
                    tp.SetAmbientData(Game.Defines.worldBank.GetAmbientData(id));
                    if (actorData_.p3 > 0) {
                        tp.SetDisableWeather();
                    }
                    if (!string.IsNullOrEmpty(actorData_.val)) {
                        if (actorData_.val[0] == '1') {
                            tp.SetDisableAmbientSound();
                        }
                    }
                }
            }

            // Ambient, orientation, weather and ambient-sound rules match the teleport handling.
            // The wall in the passage cell is kept out of merging.
            if (info.type == ActorType.passage) {
                Passage pScript = loadedObject.GetComponent<Passage>();
                Vector3Int pos_ = Vector3Int.RoundToInt(pos);
                if (pScript) {
                    int id = actorData_.p2;
                    if (id == 999) {
                        id = header.ambientId;
                    }
                    pScript.SetAmbientData(Game.Defines.worldBank.GetAmbientData(id));
                    if (actorData_.p1 > 0) {
                        pScript.SetOrientation((actorData_.p1 == 1 ? Orientation.up : Orientation.down));
                    }
                    if (actorData_.p3 > 0) {
                        pScript.SetDisableWeather();
                    }
                    if (!string.IsNullOrEmpty(actorData_.val)) {
                        if (actorData_.val[0] == '1') {
                            pScript.SetDisableAmbientSound();
                        }
                    }
                    GameWall wall = layers[actorData_.pos.y + 3].walls[Mathf.RoundToInt(loadedObject.transform.position.x + Defines.MAP_CENTER - 1), Mathf.RoundToInt(loadedObject.transform.position.z + Defines.MAP_CENTER - 1)];
                    if (wall) {
                        if (wall.FenceType) {
                            fenceMeshes.Remove(wall.mesh);
                        } else if (wall.type == GameWall.Type.wall) {
                            wallMeshes.Remove(wall.mesh);
                        }
                    }
                    SaveGame.allSaveablesOnLoad.Add(pScript);
                }

                if (minimap) {
                    minimap.SetTile(pos_.x, pos_.z, 3, Minimap.TileType.passage, 0);
                }
            }

            if (info.stickToWall) {
                stickyObjects.Add(loadedObject);
            }
        }

        // Same target linking as _LoadMap, comparing the converted string ids.
        foreach (PowerNodeRef powerNode in powerNodes) {
            if (powerNode.tids != null) {
                string sourceId = powerNode.id;
                for (int i = 0; i < powerNode.tids.Count; i++) {
                    if (powerNode.tids[i] == "-100") {
                        break;
                    }
                    foreach (PowerNodeRef target in powerNodes) {
                        string possibleEnemyId = target.id;
                        if (sourceId == possibleEnemyId) {
                            continue;
                        }
                        if (powerNode.tids[i] == possibleEnemyId) {
                            powerNode.node.AddPowerNodeTarget(target.node);
                            if (target.node is Door door) door.SetAsTriggerTarget();
                        }
                    }
                }
            }
        }

        // Each candidate spawner uid goes to the first counter that accepts it.
        foreach (KillCounter killCounter in killCounters) {
            for (int i = 0; i < possibleEnemiesAndSpawners.Count; i++) {
                if (killCounter.IsPossibleId(possibleEnemiesAndSpawners[i])) {
                    killCounter.AddEnemy(possibleEnemiesAndSpawners[i]);
                    possibleEnemiesAndSpawners.RemoveAt(i);
                    i--;
                }
            }
        }

        // Built before enemies spawn, as in _LoadMap.
        LocalNavMeshBuilder.GenerateMesh();

        foreach (InvisibleWall invisibleWall in invisibleWalls) {
            invisibleWall.EnableCollider(invisibleWall.Enabled);
        }

        // Enemies follow the same setup as _LoadMap, but the Creature component must exist and no
        // move-to matching takes place.
        foreach (LevelEditorDefines.SaveEnemyData enemyData_ in dataOld.enemies) {
            if (enemyData_.dif > (int)LiveData.CurrentDifficulty) {
                ignoredEnemiesAndSpawners.Add(enemyData_.uid.ToString());
                continue;
            }
            CreatureInfo info = Game.Defines.entitiesBank.GetCreatureFromInfo(enemyData_.tid);

            if (info == null) {
                Debug.LogWarning("There should be an enemy at location " + enemyData_.pos.ToVector3Detail() + " but Type ID is -1");
                GameObject g0 = new GameObject("ERROR");
                g0.transform.position = enemyData_.pos.ToVector3Detail();
                continue;
            }
            if (info.prefab) {
                Vector3 pos = enemyData_.pos.ToVector3Detail();
                GameObject ge = Instantiate(info.prefab, pos, Quaternion.identity, containerEnemy) as GameObject;
                Creature c = ge.GetComponent<Creature>();

                if (c.agent && !c.IsOnGroundLayer) {
                    Destroy(c.agent);
                }
                c.SetUid(enemyData_.uid.ToString(), false);
                SaveGame.allSaveablesOnLoad.Add(c);
                if (c.agent) {
                    c.agent.enabled = false;
                }
                c.enabled = false;

                foreach (EnemyRiser enemyRiser in enemyRisers) {
                    if (enemyRiser.IsId(c.UID)) {
                        enemyRiser.RegisterCreature(c);
                    }
                }
            }
        }

        // Overwrites every registered saveable's id with the next pool id, in registration order.
        foreach (ISaveable saveable in SaveGame.allSaveablesOnLoad) {
            Saveable s = saveable.GetSaveable();
            int id = saveIdPool.GetId();
            s.SetID(id.ToString());
        }

        // Each riser gathers its water blocks and takes them out of waterWalls.
        foreach (LiquidRiser risen in liquidRisers) {
            risen.GatherWaters();
            foreach (GameWall water in risen.waters) {
                waterWalls.Remove(water);
            }
            risen.transform.parent = containerWater;
        }

        // Only four liquid types are sorted into merge lists in this format.
        foreach (GameWall wall in waterWalls) {
            if (wall.IsLiquidTile) {
                GameWall.WaterType type = wall.LiquidType();

                MeshFilter m = wall.GetComponent<MeshFilter>();
                if (type == GameWall.WaterType.waterDark) {
                    waterMeshesBlue.Add(m);
                } else if (type == GameWall.WaterType.waterLight) {
                    waterMeshesLight.Add(m);
                } else if (type == GameWall.WaterType.sewage) {
                    waterMeshesSewage.Add(m);
                } else if (type == GameWall.WaterType.lava) {
                    waterMeshesLava.Add(m);
                }
            }
        }


        Level.MagicFloors_BuildNavMesh(true);

        yield return null;
        IncreaseLoadingProgress();

        if (fs != null) {
            fs.Close();
        }

        // Ambient entry 0 first, then the level's own ambient, skybox and weather from the header.
        Game.Defines.worldBank.ambientData[0].Use();
        SkyboxData skyboxData = Game.Defines.worldBank.GetSkyboxData(header.skyboxId);
        if (skyboxData) {
            RenderSettings.skybox = skyboxData.material;
        }
        Game.Defines.worldBank.GetAmbientData(header.ambientId).Use();

        WeatherManager.SetMainWeather((WeatherType)header.weatherId);

        // Each ignored uid is removed from the first counter that held it.
        foreach (KillCounter counter in killCounters) {
            for (int j = 0; j < ignoredEnemiesAndSpawners.Count; j++) {
                if (counter.RemoveEnemyId(ignoredEnemiesAndSpawners[j])) {
                    ignoredEnemiesAndSpawners.RemoveAt(j);
                    j--;
                }
            }
        }

        // Level name and type are set here, after spawning, rather than at the start as in
        // _LoadMap.
        level.SetLevelName(header.title);

        level.SetLevelType((LevelType)header.levelType);
        level.SetLevelSubType((LevelSubType)header.levelSubType);

        if (minimap) {
            minimap.GenerateMap();
        }

        if (header.levelSubType == (int)LevelSubType.underwater) {
            Shader.EnableKeyword("UNDERWATER");
        } else {
            Shader.DisableKeyword("UNDERWATER");
        }
        // Strips the instanced decor's own mesh components, as in _LoadMap.
        for (int i = 0; i < meshesToDestroy.Count; i++) {
            ProBuilderMesh m = meshesToDestroy[i].GetComponent<ProBuilderMesh>();
            if (m) {
                Destroy(m);
            }
            MeshFilter m2 = meshesToDestroy[i].GetComponent<MeshFilter>();
            if (m2) {
                Destroy(m2);
            }
            Destroy(meshesToDestroy[i]);
        }
    }
}
