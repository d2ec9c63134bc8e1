/*
 * Drives the in-scene level editor. Awake builds seven stacked block layers, where list index i
 * holds tiles at world height i - 3 and index 3 is the gameplay ground. Each frame, Update sends
 * keyboard and mouse input to the handler for the current edit mode, and that handler places,
 * paints, deletes or links blocks and objects. Blocks live in per-layer lists inside LevelLayer,
 * while decor, actors, pickups and enemies sit in four flat lists that the area tools, layer
 * shifting, validation and saving all walk. Entity ids come from a UIDPool: placement takes an id,
 * deletion returns one, and loading removes loaded ids before reissuing missing ones. Saving
 * writes a text file opened by the marker line "w"; loading reads that form or one of two
 * BinaryFormatter layouts picked by the header's mapFormat.
 */
using static Game;
using MapEditor;
using ModIO.UI;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LevelEditorDefines;

/// <summary>
/// One instance per scene is expected: Awake stores itself in the static field, so a later Awake of
/// another LevelEditor would redirect every static member to that object.
/// </summary>
public class LevelEditor : MonoBehaviour {
    /// <summary>
    /// Null until Awake runs. Static properties and commands dereference it with no check, so
    /// calling them before Awake throws a NullReferenceException.
    /// </summary>
    static LevelEditor instance = null;

    /// <summary>
    /// Stored in MapHeader.mapFormat by _SaveMap. Only the binary load branch acts on the header
    /// value: 0 goes to _LoadMapOld and anything else to _LoadMapBinary. Text files, recognised by
    /// their first character, do not branch on it.
    /// </summary>
    static readonly byte MAP_FORMAT_VERSION = 2;

    #region Variables

    public RangeFloat valueRange;

    [Header("References")]
    public PlacementPointer placementPointer = null;

    public EditorTextureBrowser textureBrowser;
    public EditorBlockBar blockBar = null;
    public EditorUI editorUI = null;
    public EditorObjectPanel objectPanel = null;

    public EditorSwitchButtonBar layersBar = null;

    public EditorObjectSelector objectSelectorHover = null;
    public EditorObjectSelector objectSelector = null;

    public EditorFileBrowser browserSaveMap = null;
    public EditorFileBrowser browserLoadMap = null;

    public MessageBox messageBox = null;

    public EditorToolbarButton buttonSave = null;

    public EditorCamera editorCamera = null;

    public EditorLootSetter lootSetter = null;
    public EditorAmbientSetter ambientSetter = null;

    public EditorLevelSettings levelSettings = null;

    /// <summary>
    /// Cycled by ToggleCamera, which keeps one entry active when one starts active. FirstPersonMode
    /// treats element 1 as the first-person view, and SetTheme looks for a Camera on each entry or,
    /// failing that, in its children.
    /// </summary>
    public Transform[] cameras = null;

    public TextMeshProUGUI lblLevelName = null;
    public TextMeshProUGUI lblID = null;

    public EditorCustomMessage customMessage = null;
    public EditorCombinationSetter combinationSetter;

    public EditorMinimap minimap;

    public EditorAdventureSelect adventureSelect = null;
    public EditorAdventureEditor adventureEditor = null;

    public RawImage atlasTileset = null;

    public Image buttonTheme = null;

    public Transform rangeHelper = null;

    [Header("Construction Shapes")]
    public GameObject shapeWall = null;

    public GameObject shapeFence = null;
    public GameObject shapeFenceCorner = null;
    public GameObject shapeFloor = null;
    public GameObject shapeFloorHalf = null;
    public GameObject shapeFloorQuart = null;
    public GameObject shapeCeiling = null;
    public GameObject shapeCeilingHalf = null;
    public GameObject shapeCeilingQuart = null;
    public GameObject shapeWater = null;
    public GameObject shapeEdge = null;
    public GameObject shapeEdgeCorner = null;
    public GameObject shapeEdgeU = null;

    [Header("Cursors")]
    public Texture2D cursorNormal = null;

    public Texture2D cursorDown = null;

    /// <summary>
    /// Filled in Awake with seven LevelLayer objects. Index i stores blocks whose tile y is i - 3,
    /// so index 0 is y -3, index 3 (groundLayerId) is y 0 and index 6 is y 3. SelectLayer,
    /// PlaceBlock_Raw, the loaders and the area tools all rely on this offset of 3.
    /// </summary>
    private List<LevelLayer> levelLayers = new List<LevelLayer>();
    /// <summary>
    /// Holds the same LayerContainer objects as levelLayers[i].containers, in the same order. The
    /// loaders pick block parents from here and ToggleLayer switches visibility through it.
    /// </summary>
    private List<LayerContainer> layerContainers = new List<LayerContainer>();

    [Header("Visual")]
    public Color themeCamBcgLight;

    public Color themeCamBcgDark;

    /// <summary>
    /// Registry of placed decorations. Saving, the area delete and move tools, layer shifting, the
    /// treasure count and ClearMap see only objects listed here. Anything spawned in the scene
    /// without being added is neither saved nor cleared.
    /// </summary>
    private List<EditorDecor> listDecor = new List<EditorDecor>();

    /// <summary>
    /// Actors, pickups and enemies follow the same rule as listDecor. Actors and enemies get a pool
    /// id when placed in object mode; pickups get one only when saved without a valid id.
    /// </summary>
    private List<EditorActor> listActors = new List<EditorActor>();
    private List<EditorPickup> listPickups = new List<EditorPickup>();
    private List<EditorEnemy> listEnemies = new List<EditorEnemy>();

    /// <summary>
    /// Side tile ids given to each new wall through SetTileAllSides in PlaceBlock.
    /// Shift+right-click on a wall in wall mode replaces this array with that wall's side tiles.
    /// </summary>
    private int[] defaultWallSideTiles = new int[] { 0, 0, 0, 0, 80, 80 };

    /// <summary>
    /// Default tile ids for new floors, ceilings, fences and water; edges also take
    /// defaultFenceTexture. Each is replaced when a block of the matching kind is picked with
    /// Shift+right-click in wall mode.
    /// </summary>
    private int defaultFloorTexture = 64;
    private int defaultCeilingTexture = 80;
    private int defaultFenceTexture = 56;
    private int defaultWaterTexture = 92;

    public Texture2D cursorOver = null;

    public Texture2D cursorHold = null;

    /// <summary>
    /// Filled by SetAdventureCoverTexture and reused on later calls. While it is null,
    /// ActiveAdventureCover returns the shared placeholder instead.
    /// </summary>
    private Texture2D activeAdventureCover = null;

    public static Texture2D ActiveAdventureCover {
        get {
            if(instance.activeAdventureCover == null) {
                return Game.Defines.customAdventureTexturePlaceholder;
            }

            return instance.activeAdventureCover;
        }
    }

    /// <summary>
    /// Returns 100 when the pointer follows a tile-snapping actor and 25 otherwise; the pointer
    /// decides what the number does. The first check covers placing an actor in object mode whose
    /// info.snapToTile is set. The second covers an actor already under the cursor, set by a
    /// left-click or Tab in navigation, that snaps.
    /// </summary>
    internal static int GetPointerRoundingPrecision() {
        if(instance.editMode == EditMode.objects && PlacementPointer.SelectedActor != null && PlacementPointer.SelectedActor.info.snapToTile) {
            return 100;
        }

        if(instance.actorUnderCursor != null && instance.actorUnderCursor.info.snapToTile) {
            return 100;
        }


        return 25;
    }

    /// <summary>
    /// Map name without folder or extension. LoadMap and SaveMap set it only on success, and
    /// ClearMap blanks it. While it is blank, Command_SaveMap falls back to Save As and
    /// Command_TestLevel refuses to run.
    /// </summary>
    private string currentMapFileName = "";

    [Header("Containers")]
    public Containers containers = null;

    [Header("Other")]
    public EditorMaterials materials;

    public Texture2D[] textures;

    /// <summary>
    /// Every connector made through GetLineConnector is recorded here so ClearMap can destroy it.
    /// Entries already destroyed elsewhere are skipped there by the null check.
    /// </summary>
    private List<EditorLineConnector> lineConnectors = new List<EditorLineConnector>();
    public TipNodes tipNodes;

    public Window[] windows;

    [Header("Prefabs")]
    public GameObject lineConnection = null;
    public GameObject difficultyLabel;

    // filters
    [Header("Filters")]
    public Toggle toggleDecor = null;

    public Toggle toggleActors = null;
    public Toggle togglePickups = null;
    public Toggle toggleCreatures = null;

    // view nodes
    [Header("View")]
    public Toggle viewDecor = null;

    public Toggle viewActors = null;
    public Toggle viewPickups = null;
    public Toggle viewCreatures = null;

    /// <summary>
    /// Handler shared by all four view toggles, registered in Start. It ignores which toggle fired
    /// and instead brings each node's active state in line with its toggle, touching only nodes
    /// that differ. The actors toggle also shows or hides the line connector node, so links vanish
    /// together with their actors.
    /// </summary>
    void ToggleNode(bool isOn) {
        if(viewDecor.isOn != nodeDecor.gameObject.activeSelf) {
            nodeDecor.gameObject.SetActive( viewDecor.isOn );
        }

        if(viewCreatures.isOn != nodeCreatures.gameObject.activeSelf) {
            nodeCreatures.gameObject.SetActive( viewCreatures.isOn );
        }

        if(viewActors.isOn != nodeActors.gameObject.activeSelf) {
            nodeActors.gameObject.SetActive( viewActors.isOn );
            nodeLineConnectors.gameObject.SetActive( viewActors.isOn );
        }

        if(viewPickups.isOn != nodePickups.gameObject.activeSelf) {
            nodePickups.gameObject.SetActive( viewPickups.isOn );
        }
    }

    [Header("Nodes")]
    public Transform nodeDecor = null;

    public Transform nodeActors = null;
    public Transform nodePickups = null;
    public Transform nodeCreatures = null;
    public Transform nodeLineConnectors = null;

    #endregion Variables

    #region Internal State

    /// <summary>
    /// Start switches this to navigation through SetEditMode, so this initial value matters only
    /// for code that runs between Awake and Start.
    /// </summary>
    internal EditMode editMode = EditMode.walls;
    internal BlockType blockType = BlockType.wall;
    internal FenceType fenceType = FenceType.flat;
    /// <summary>
    /// Edge shape used when placing edge blocks; set by SetBlockType and cycled with X in wall
    /// mode.
    /// </summary>
    internal FenceType edgeType = FenceType.flat;

    /// <summary>
    /// Floor and ceiling shapes for new blocks. The two-argument PlaceBlock and PlaceBlock_Raw take
    /// the prefab from these fields rather than from their BlockType argument. X cycles them in
    /// wall mode.
    /// </summary>
    internal FloorType floorType = FloorType.full;
    internal FloorType ceilingType = FloorType.full;

    /// <summary>
    /// Flipped in Update only when the pointer crosses into or out of UI. Wall and texture handlers
    /// return early while it is true, and the placement pointer stays hidden meanwhile.
    /// </summary>
    internal bool insideUi = false;

    private int groundLayerId = 3;
    /// <summary>
    /// Layer that pointer-driven placement and deletion act on; set by SelectLayer. The loaders
    /// overwrite it while rebuilding each layer, because PlaceBlock tests free spots against it,
    /// and then reselect the ground layer at the end.
    /// </summary>
    private LevelLayer activeLayer = null;
    private bool cleanView = false;

    /// <summary>
    /// Shade painted with the middle mouse button in texturing mode. Right-click, or C in first
    /// person, copies it from the targeted block.
    /// </summary>
    private int shadeValue = 7;

    /// <summary>
    /// Written only through SetUnsavedChanges, which also drives the save button's notification.
    /// The quit and new-map prompts read it.
    /// </summary>
    private bool unsavedChanges = false;
    /// <summary>
    /// Last rotation step chosen with Shift+Q/E in object mode. It is applied to each fresh
    /// template after a placement, so repeated placements keep the same facing.
    /// </summary>
    private int rotationDecor = 0;

    /// <summary>
    /// Parameter values carried between placements. X and C in object mode store the pointer's
    /// toggled values, and Ctrl+C / Ctrl+V in navigation copy them from or onto the hovered actor.
    /// Choosing a new list item resets all three to 0.
    /// </summary>
    private int currentParameter1;
    private int currentParameter2;
    private int currentParameter3;

    /// <summary>
    /// Object chosen by left-click in navigation. Delete removes it and Shift+Q/E rotates it. When
    /// it is an actor, right-clicking another object links the two.
    /// </summary>
    private EditorGameObject objectSelected = null;
    private GameObject objectUnderCursor = null;
    /// <summary>
    /// Cleared by every SetObjectUnderCursor call and set again by a left-click on an actor or by
    /// Tab. Update moves rangeHelper to it, OnAmbientSelected writes to it, and
    /// GetPointerRoundingPrecision checks its snap flag.
    /// </summary>
    private EditorActor actorUnderCursor = null;
    private EditorDecor decorUnderCursor = null;
    private EditorEnemy enemyUnderCursor = null;

    /// <summary>
    /// Seven slots, one per layer index, created in Start. Shift+right-click in wall mode records
    /// the walls standing in the pointer's column, and Z+left-click pastes them. A slot's used flag
    /// tells whether that layer had a wall.
    /// </summary>
    private CopyData[] copyData = new CopyData[7];

    /// <summary>
    /// Scratch list for the Ctrl+F check in Update. A run without Shift returns at the first
    /// reported duplicate before the list is cleared, so that actor id stays listed and is not
    /// reported again on the next run.
    /// </summary>
    private List<string> duplicateEnemyIds = new List<string>();

    /// <summary>
    /// Hover target when the right button went down. A link is made on release only when the same
    /// object is still hovered, so a press and release over different objects does nothing.
    /// </summary>
    private EditorGameObject objectOnMoseDown = null;

    #endregion Internal State

    public Window playtestWindow;

    /// <summary>
    /// Source of entity ids. It is initialised in Awake and reset by ClearMap; placing takes ids
    /// from it, deleting hands them back, and RemoveUniqueId tells it about loaded ids.
    /// </summary>
    private UIDPool idPool = new UIDPool();

    /// <summary>
    /// False until the asynchronous check started in Start reports back through
    /// OnModIoAuthenticationCheck.
    /// </summary>
    private bool modIoAuthenticated = false;

    /// <summary>
    /// Selection filters read from the filter toggles by CanSelectType during the navigation
    /// raycast. When a toggle is off, objects of that kind cannot be hovered or clicked.
    /// </summary>
    public static bool CanSelectDecor { get => instance.toggleDecor.isOn; }

    public static bool CanSelectActor { get => instance.toggleActors.isOn; }

    public static bool CanSelectPickup { get => instance.togglePickups.isOn; }

    public static bool CanSelectCreature { get => instance.toggleCreatures.isOn; }

    public static AdventureMeta ActiveAdventure {
        get => LiveData.AdventureSelected;
    }

    public static bool InsideUi { get => instance.insideUi; private set { } }
    /// <summary>
    /// Layer at groundLayerId, index 3, whose tiles sit at y 0. The empty setters make these
    /// properties read-only from outside.
    /// </summary>
    public static LevelLayer GroundLayer { get => instance.levelLayers[instance.groundLayerId]; private set { } }
    public static int GroundLayerIndex { get => instance.groundLayerId; private set { } }

    public static bool ModIoAuthenticated { get => instance.modIoAuthenticated; }

    /// <summary>
    /// Builds the layer hierarchy and stores the static instance before any Start runs. Order
    /// matters: levelLayers must be filled before MoveToGroundLayer indexes it at the end.
    /// </summary>
    void Awake() {
        _ = valueRange.Random;

        instance = this;

        idPool.Initialize();

        int layerCount = 7;

        groundLayerId = 3;

        GameObject layersTransform = new GameObject("- Layers -");
        layersTransform.transform.SetParent(this.transform);

        // Each of the seven layers gets a parent object with six child containers: walls,
        // ceilings, floors, fences, water and edges. Placed blocks are parented to these, so
        // ToggleLayer and SetBlockType can hide one kind of block in one layer by deactivating a
        // single transform.
        for(int i = 0; i < layerCount; i++) {
            GameObject layerTransform = new GameObject("- Layer " + i.ToString() + " -");
            if(i == groundLayerId) {
                layerTransform.name += " (Gameplay)";
            }
            layerTransform.transform.SetParent(layersTransform.transform);

            GameObject lWallsTransform = new GameObject("- Walls " + i.ToString() + " -");
            lWallsTransform.transform.SetParent(layerTransform.transform);

            GameObject lCeilingsTransform = new GameObject("- Ceilings " + i.ToString() + " -");
            lCeilingsTransform.transform.SetParent(layerTransform.transform);

            GameObject lFloorTransform = new GameObject("- Floor " + i.ToString() + " -");
            lFloorTransform.transform.SetParent(layerTransform.transform);

            GameObject lFenceTransform = new GameObject("- Fence " + i.ToString() + " -");
            lFenceTransform.transform.SetParent(layerTransform.transform);

            GameObject lWaterTransform = new GameObject("- Water " + i.ToString() + " -");
            lWaterTransform.transform.SetParent(layerTransform.transform);

            GameObject lEdgeTransform = new GameObject("- Edges " + i.ToString() + " -");
            lEdgeTransform.transform.SetParent(layerTransform.transform);

            // The container set is shared by layerContainers[i] and levelLayers[i].containers, so
            // either list reaches the same transforms.
            LayerContainer lc = new LayerContainer();
            layerContainers.Add(lc);

            lc.wall = lWallsTransform.transform;
            lc.ceiling = lCeilingsTransform.transform;
            lc.floor = lFloorTransform.transform;
            lc.fence = lFenceTransform.transform;
            lc.water = lWaterTransform.transform;
            lc.edge = lEdgeTransform.transform;

            LevelLayer ll = new LevelLayer();
            ll.index = i;
            ll.containers = lc;

            levelLayers.Add(ll);
        }

        // Every assigned window object is activated here, and unassigned entries are skipped.
        // AnyWindowOpened later judges windows by their Visible property, not by activeSelf.
        foreach (var window in windows) {
            if(window) {
                window.gameObject.SetActive(true);
            }
        }

        messageBox.Initialize();

        // Points activeLayer, the pointer grid and the layer marker at the ground layer, so
        // placement works before any layer is chosen.
        MoveToGroundLayer();
    }

    // Start
    void Start() {
        // Runs after every Awake, so the layers and message box set up there exist when a pending
        // map is loaded below.
        Lighting.Initialize();
        MusicPlayer.StopMusic();
        GameProfile.Reset();

        // Clears the playtest spawn position here and its use flag further down. Ctrl+T in Update
        // sets both just before a playtest.
        LiveData.editorTestPosition = Vector3.down;
        Game.ShowCursor(true);

        // Switching to navigation also sets the tip nodes, block bar, object panel and layer
        // buttons through SetNewEditMode.
        SetEditMode(EditMode.navigation);
        SetCursor(CursorType.normal);

        objectSelector.DeselectObject();
        objectSelectorHover.DeselectObject();

        ambientSetter.Initialize();
        levelSettings.Clear();

        // A map name handed over through LiveData is loaded at once. LoadMap clears the current
        // map before reading.
        if(LiveData.LevelFileNameToLoad != "") {
            LoadMap(LiveData.LevelFileNameToLoad);
        }

        viewDecor.onValueChanged.AddListener(ToggleNode);
        viewCreatures.onValueChanged.AddListener(ToggleNode);
        viewActors.onValueChanged.AddListener(ToggleNode);
        viewPickups.onValueChanged.AddListener(ToggleNode);

        LiveData.useEditorTestPosition = false;
        UpdateLevelName();

        // Without a selected adventure, the chooser is shown and the editor UI hidden. Update
        // returns at its first check while EditorUI.Shown is false, so no editing input runs until
        // then.
        if(LiveData.AdventureSelected == null) {
            adventureSelect.Show(true);
            EditorUI.Show(false);
        }



        // Asks ModIO whether a user is signed in; the answer arrives later in
        // OnModIoAuthenticationCheck.
        ModIO.ModIOUnity.IsAuthenticated(OnModIoAuthenticationCheck);

        // Applies a user tileset if one exists, then shows in the atlas preview whatever texture
        // the tileset material now holds.
        GameUtil.CheckForUserTileset(true);
        atlasTileset.texture = Game.Defines.materialTileset.mainTexture;

        // copyData starts as an array of null references, so each slot is created here before
        // Shift+right-click can write to it.
        for (int i = 0; i < copyData.Length; i++) {
            copyData[i] = new CopyData();
        }

        // A stored value of 1 selects the dark theme. Anything else, including the missing-key
        // default of 0, selects light.
        SetTheme(PlayerPrefs.GetInt("editortheme", 0) == 1);
    }

    private void OnModIoAuthenticationCheck(ModIO.Result result) {
        // Any unsuccessful result counts as not authenticated.
        modIoAuthenticated = result.Succeeded();
    }

    void FixedUpdate() {
    }

    /// <summary>
    /// Asks for confirmation, then opens the guides page in the system browser through
    /// Application.OpenURL. Cancelling does nothing.
    /// </summary>
    public void ShowEditorHelpPrompt() {
        MessageBox.ShowConfirmation("Visit Level Editor Guides?",
    "We haven't added help to the level editor yet but we have official guides available on Wizordum's Mod.io page.\n" +
    "<color=#E9D864>https://mod.io/g/wizordum/r</color>",
    delegate {
        Application.OpenURL("https://mod.io/g/wizordum/r");
    }, null);
    }


    /// <summary>
    /// Both branches end in OnEditorQuit on confirmation; only the wording depends on
    /// unsavedChanges, and nothing is saved on the way out.
    /// </summary>
    public void ShowQuitPrompt() {
        if (unsavedChanges) {
            MessageBox.ShowConfirmation("Unsaved changes", "You have unsaved changes. Do you really want to quit without saving?", OnEditorQuit, null);
        } else {
            MessageBox.ShowConfirmation("Back to Main Menu", "Do you really want to exit level editor?", OnEditorQuit, null);
        }
    }

    /// <summary>
    /// Leaves the editor by loading the main menu game state.
    /// </summary>
    void OnEditorQuit() {
        
        GameStateManager.LoadGameState(GameState.Type.mainMenu);
    }

    /// <summary>
    /// Per-frame input router. Shortcuts placed before the UI-crossing check (Ctrl+T, Shift+P, F3,
    /// Ctrl+F, Space+R) run even while a window is open. Everything after the AnyWindowOpened check
    /// is blocked by open windows or an active object search.
    /// </summary>
    void Update() {
        if(EditorUI.Shown == false) {
            return;
        }

        // Keeps the range sphere centred on the actor under the cursor; its size is set when the
        // actor is clicked in navigation.
        if(actorUnderCursor != null) {
            rangeHelper.transform.position = actorUnderCursor.transform.position;
        }

        // altDown holds the LeftShift state. In the duplicate check below it decides whether
        // scanning stops at the first duplicate or continues through all of them.
        bool altDown = Input.GetKey(KeyCode.LeftShift);

        // Level testing
        if(Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.T)) {
            // Ctrl+T playtests from the pointer. The position and flag are stored before
            // Command_TestLevel runs, which may still stop on a failed check or an unsaved map and
            // leave them set.
            LiveData.editorTestPosition = placementPointer.Position;
            LiveData.useEditorTestPosition = true;
            Command_TestLevel();
        }

        // collage select move
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.P)) {
            // Shift+P moves the blocks and objects inside the last fill area so that the area's
            // corner lands on the pointer.
            MoveSelectedAreaToPointerPos();
        }

        // Counting total treasure value
        if(Input.GetKey(KeyCode.F3)) {
            // While F3 is held, the treasure total is recomputed and logged every frame. It adds
            // each pickup's value plus every item inside decor containers; decor without a
            // container is skipped.
            uint totalValue = 0;

            foreach (var pickup in listPickups) {
                totalValue += pickup.info.treasureValue;
            }

            foreach (var decor in listDecor) {
                if(decor.container == null) {
                    continue;
                }

                foreach(var info in decor.container.items) {
                    totalValue += info.treasureValue;
                }
            }

            Debug.Log("TREASURE = " + totalValue.ToString());
        }

        // Validate IDs
        if(Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.F)) {
            // ValidateIDs only logs duplicates across all four lists. The loop after it compares
            // each actor's id with each enemy's, and whenever they match the enemy gets a fresh
            // pool id.
            ValidateIDs();

            // check enemies for dup ids

            foreach (var actor in listActors) {
                foreach (var enemy in listEnemies) {
                    if(actor == enemy) {
                        continue;
                    }

                    if(actor.UniqueId == enemy.UniqueId) {
                        enemy.SetUniqueId(GetUniqueEntityId());
                        
                        // The clash is reported, and the camera jumps to the enemy, when Shift is
                        // held or this actor id is not yet in duplicateEnemyIds. Without Shift,
                        // Update returns after the first report, leaving later clashes for the
                        // next Ctrl+F.
                        if(altDown == true || duplicateEnemyIds.Contains(actor.UniqueId) == false) {
                            duplicateEnemyIds.Add(actor.UniqueId);

                            editorCamera.SetPosition(enemy.transform.position);

                            if (altDown) {
                                ShowScreenMessage(
                                    "Duplicate found & fixed (" + actor.UniqueId + "\n" + actor.info.type +
                                        "(" + actor.transform.position + ") & " + enemy.info.type + "(" + enemy.transform.position + ")", 4.0f, Notification.Type.bonus
                                );
                            } else {
                                ShowScreenMessage(
                                    "Duplicate found (" + actor.UniqueId + "\n" + actor.info.type +
                                        "(" + actor.transform.position + ") & " + enemy.info.type + "(" + enemy.transform.position + ")", 4.0f, Notification.Type.warning
                                );
                            }
                            

                            if(altDown == false) {
                                return;
                            }
                        }
                    }
                }
            }

            // Nothing was recorded, so the success message is shown. The list is emptied
            // afterwards for the next run.
            if (duplicateEnemyIds.Count == 0) {
                ShowScreenMessage("No duplicates found, well done!", 2.0f, Notification.Type.bonus);
            }

            duplicateEnemyIds.Clear();
        }

        // Shortcut to set difficulty of everything in the map to Easy
        if (Input.GetKeyDown(KeyCode.Space) && Input.GetKey(KeyCode.R)) {
            // Space pressed while R is held sets every pickup and enemy to Easy; actors keep their
            // difficulty.
            foreach (var pickup in listPickups) {
                pickup.SetDifficulty(Difficulty.Easy);
            }

            foreach (var enemy in listEnemies) {
                enemy.SetDifficulty(Difficulty.Easy);
            }
            
        }

        // insideUi flips only when the pointer actually crosses into or out of UI, per the
        // EventSystem check or mouseOverUi. This way the pointer show and hide calls happen once
        // per crossing, not every frame.
        if (insideUi == false) {
            if(EditorUtil.IsPointerOverUIElement() || mouseOverUi) {
                OnPointerEnterUI();
            }
        } else {
            if(!EditorUtil.IsPointerOverUIElement() && mouseOverUi == false) {
                OnPointerExitUI();
            }
        }

        // From here on, input is ignored while any editor window is visible or the object panel
        // search is active.
        if (AnyWindowOpened()) {
            return;
        }

        if(Input.GetKeyDown(KeyCode.Escape)) {
            ShowQuitPrompt();
        }

        // Ctrl+mouse wheel switches layers, skipped while the pointer is over a UI object.
        ProcessGlobalShortcuts();

        // Only the left button changes the cursor image, and release restores the normal one.
        if (Input.GetMouseButtonDown(0)) {
            SetCursor(CursorType.down);
        } else if (Input.GetMouseButtonUp(0)) {
            SetCursor(CursorType.normal);
        }

        if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.F1)) {
            ToggleCamera();
        }

        // At most one handler runs per frame because each test is for a different editMode value.
        // Doodads, objects, pickups and enemies share Update_ObjectMode.
        if (editMode == EditMode.walls) {
            Update_WallMode();
        }

        if (editMode == EditMode.texturing) {
            // In texturing mode, Tab opens the texture browser when it is closed; SetNewEditMode
            // hides it again on a mode change.
            if(textureBrowser.Visible == false && Input.GetKeyDown(KeyCode.Tab)) {
                textureBrowser.Show();
            }

            Update_TextureMode();
        }

        if (editMode == EditMode.doodads || editMode == EditMode.objects || editMode == EditMode.pickups || editMode == EditMode.enemies) {
            Update_ObjectMode();
        }

        if (editMode == EditMode.navigation) {
            Update_Navigation();
        }

        // T swaps between the default and the adventure's custom tileset; ToggleTexture does
        // nothing when there is no custom one.
        if (Input.GetKeyDown(KeyCode.T)) {
            ToggleTexture();
        }

        // Alt+Up and Alt+Down shift the whole map by one layer. The layer at the far end is
        // destroyed rather than wrapped.
        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.UpArrow)) {
            ShiftLayersUp();
        }

        if (Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyDown(KeyCode.DownArrow)) {
            ShiftLayersDown();
        }
    }

    /// <summary>
    /// Moves every layer's blocks one layer up, working from the top down. The top layer is
    /// destroyed first, then layer 5 moves into the emptied layer 6, layer 4 into the emptied 5,
    /// and so on. Working bottom-up would carry layer 0's blocks into 1 and then on into 2 together
    /// with layer 1's, piling everything at the top. Objects at each source height rise too;
    /// objects on the top layer stay where they are.
    /// </summary>
    void ShiftLayersUp() {
        int dir = 1;
        for (int i = levelLayers.Count - 1; i >= 0; i--) {
            if (i == levelLayers.Count - 1) {
                levelLayers[i].DestroyAll();
            } else {
                levelLayers[i].MoveToLayer(levelLayers[i + 1], dir);
                ShiftObjects(i, dir);
            }
        }
    }

    /// <summary>
    /// Mirror of ShiftLayersUp, working from the bottom. Layer 0's blocks are destroyed, then each
    /// higher layer moves into the one just emptied below it, and its objects drop by one unit.
    /// </summary>
    void ShiftLayersDown() {
        int dir = -1;
        for (int i = 0; i < levelLayers.Count; i++) {
            if (i == 0) {
                levelLayers[0].DestroyAll();
            } else {
                levelLayers[i].MoveToLayer(levelLayers[i - 1], dir);
                ShiftObjects(i, dir);
            }
        }
    }

    /// <summary>
    /// Moves objects standing on a layer by dir units. A layer index maps to height index - 3, so
    /// index 4 moves objects whose rounded y is 1. Only height is tested; matching objects move
    /// wherever they are in x and z.
    /// </summary>
    void ShiftObjects(int fromLayerIndex, int dir) {
        foreach (var decor in listDecor) {
            if (Mathf.Round(decor.transform.position.y) == (0 + fromLayerIndex) - 3) {
                decor.transform.position += Vector3.up * dir;
            }
        }

        foreach (var actor in listActors) {
            if (Mathf.Round(actor.transform.position.y) == (0 + fromLayerIndex) - 3) {
                actor.transform.position += Vector3.up * dir;
            }
        }

        foreach (var enemy in listEnemies) {
            if (Mathf.Round(enemy.transform.position.y) == (0 + fromLayerIndex) - 3) {
                enemy.transform.position += Vector3.up * dir;
            }
        }

        foreach (var pickup in listPickups) {
            if (Mathf.Round(pickup.transform.position.y) == (0 + fromLayerIndex) - 3) {
                pickup.transform.position += Vector3.up * dir;
            }
        }
    }

    bool mouseOverUi = false;

    /// <summary>
    /// Set from outside by UI elements. Update, Update_ObjectMode and Update_Navigation treat a
    /// true value the same as the pointer being over UI.
    /// </summary>
    public static void SetMouseOverUI(bool set) {
        instance.mouseOverUi = set;
    }

    /// <summary>
    /// A negative scroll moves one layer down and a positive one up; MoveLayerDown and MoveLayerUp
    /// stop at the ends.
    /// </summary>
    void ProcessGlobalShortcuts() {
        if (EventSystem.current.IsPointerOverGameObject()) {
            return;
        }


        if (Input.GetKey(KeyCode.LeftControl)) {
            if (Input.mouseScrollDelta.y < 0) {
                MoveLayerDown();
            }

            if (Input.mouseScrollDelta.y > 0) {
                MoveLayerUp();
            }
        }
    }

    /// <summary>
    /// Plays a 90-degree rotation animation and a paint sound on the block under the pointer;
    /// nothing happens when the pointer finds no block.
    /// </summary>
    void RotateWall(int dir) {
        GameObject found = placementPointer.GetObjectUnderPointer_Block();
        if(found != null) {
            TransformAnimator.PlayRotateAnimation(found.transform, 7f, 90f);
            SoundPlayer.PlaySound(Sounds.editorPaintTexture, Random.Range(0.9f, 1.1f));
        }
    }

    /// <summary>
    /// Wall-mode input. Holding C or V turns a left-click into an area fill, with C keeping only
    /// the outline. A plain held left button places one block per frame at the pointer, or erases
    /// one with Shift.
    /// </summary>
    void Update_WallMode() {
        if (InsideUi) {
            return;
        }

        bool inputDraw = Input.GetKey(KeyCode.C) || Input.GetKey(KeyCode.V);

        // Tab animates the block under the pointer through RotateWall.
        if(Input.GetKeyDown(KeyCode.Tab)) {
            RotateWall(1);
        }

        // X without Shift cycles the edge shape and wraps to the first value once the next value
        // reaches FenceType.last. The floor and ceiling branches below cycle FloorType the same
        // way.
        if (blockType == BlockType.edge) {
            if (Input.GetKeyDown(KeyCode.X) && !Input.GetKey(KeyCode.LeftShift)) {
                int add = (int)edgeType + 1;
                if (add >= (int)FenceType.last) {
                    add = 0;
                }

                SetEdgeType((FenceType)add);
            }
        }

        if (blockType == BlockType.floor) {
            if (Input.GetKeyDown(KeyCode.X) && !Input.GetKey(KeyCode.LeftShift)) {
                int add = (int)floorType + 1;
                if (add >= (int)FloorType.last) {
                    add = 0;
                }

                SetFloorType((FloorType)add);
            }
        }

        if (blockType == BlockType.ceiling) {
            if (Input.GetKeyDown(KeyCode.X) && !Input.GetKey(KeyCode.LeftShift)) {
                int add = (int)ceilingType + 1;
                if (add >= (int)FloorType.last) {
                    add = 0;
                }

                SetCeilingType((FloorType)add);
            }
        }
        
        // Shift+right-click works as an eyedropper plus a column copy. It clears every copy slot,
        // records the walls at and above the pointer, and copies texture and rotation from the
        // block the pointer hits.
        if(Input.GetMouseButtonDown(1) && Input.GetKey(KeyCode.LeftShift)) {
            GameObject found = placementPointer.GetObjectUnderPointer_Block();

            foreach (var item in copyData) {
                item.used = false;
            }

            // Walls from the pointer's height up to y 2 go into slot height + 3. With the pointer
            // at y 0, slots 3, 4 and 5 are checked; this loop never fills slot 6.
            var flatPosition = placementPointer.TilePosition;
            for (int i = flatPosition.y; i < 3; i++) {
                int lIndex = i + 3;
                GameWall block = levelLayers[lIndex].GetBlockOnPosition(flatPosition, BlockType.wall);
                if(block == null) {
                    continue;
                }

                copyData[lIndex].used = true;
                copyData[lIndex].position = new Vector3Int(flatPosition.x, i, flatPosition.z);
                copyData[lIndex].textureFrames = block.GetSideTiles();
            }

            // The hit block's kind decides which default it overwrites, with edges sharing
            // defaultFenceTexture with fences. The prefab root's rotation becomes the pointer's
            // rotation, quantised to quarter steps: 270 degrees gives 270 / 90 = 3.
            if (found != null) {
                var type = found.GetComponentInChildren<GameWall>();
                if (type != null) {
                    if (type.type == GameWall.Type.floor) {
                        defaultFloorTexture = type.GetSideTiles()[0];
                        placementPointer.poFloor.localRotation = type.transform.parent.localRotation;
                        placementPointer.floorRotation = Mathf.RoundToInt(placementPointer.poFloor.localRotation.eulerAngles.y / 90f);
                    } else if (type.type == GameWall.Type.ceiling) {
                        defaultCeilingTexture = type.GetSideTiles()[0];
                        placementPointer.poCeiling.localRotation = type.transform.parent.localRotation;
                        placementPointer.ceilingRotation = Mathf.RoundToInt(placementPointer.poCeiling.localRotation.eulerAngles.y / 90f);
                    } else if (type.type == GameWall.Type.fence) {
                        defaultFenceTexture = type.GetSideTiles()[0];
                        placementPointer.poFence.localRotation = type.transform.parent.localRotation;
                        placementPointer.fenceRotation = Mathf.RoundToInt(placementPointer.poFence.localRotation.eulerAngles.y / 90f);
                    } else if (type.type == GameWall.Type.fenceCorner) {
                        defaultFenceTexture = type.GetSideTiles()[0];
                        placementPointer.poFenceCorner.localRotation = type.transform.parent.localRotation;
                        placementPointer.fenceCornerRotation = Mathf.RoundToInt(placementPointer.poFenceCorner.localRotation.eulerAngles.y / 90f);
                    } else if (type.type == GameWall.Type.water) {
                        defaultWaterTexture = type.GetSideTiles()[0];
                        placementPointer.poWater.localRotation = type.transform.parent.localRotation;
                        placementPointer.waterRotation = Mathf.RoundToInt(placementPointer.poWater.localRotation.eulerAngles.y / 90f);
                    } else if (EditorUtil.IsEdgeWallType(type.type)) {
                        defaultFenceTexture = type.GetSideTiles()[0];
                        placementPointer.poEdge.localRotation = type.transform.parent.localRotation;
                        placementPointer.edgeRotation = Mathf.RoundToInt(placementPointer.poEdge.localRotation.eulerAngles.y / 90f);
                    } else {
                        defaultWallSideTiles = type.GetSideTiles();
                        placementPointer.poWall.localRotation = type.transform.parent.localRotation; // rotation
                        placementPointer.wallRotation = Mathf.RoundToInt(placementPointer.poWall.localRotation.eulerAngles.y / 90f);
                    }
                }
            }
        }

        // A fresh left-click while C or V is held fills the pointer's fill area with the current
        // block kind, or empties it with Shift. With C, only the border cells are touched.
        if(Input.GetMouseButtonDown(0) && inputDraw) {
            bool hole = Input.GetKey(KeyCode.C);
            var fillArea = placementPointer.GetFillArea();

            if(Input.GetKey(KeyCode.LeftShift)) {
                DeleteBlocksInArea(blockType, fillArea, hole);
            } else {
                PlaceBlocksInArea(blockType, fillArea, hole);
            }

            minimap.ApplyPixels();
        }

        // A held left button paints continuously. With Shift it erases at the pointer; otherwise a
        // block is placed when the active layer has no block of this kind on the tile.
        if(Input.GetMouseButton(0)) {
            if (Input.GetKey(KeyCode.LeftShift)) {
                DestroyBlockUnderPointer();
            } else {
                if (inputDraw == false && activeLayer.IsFreeSpot(placementPointer.TilePosition, blockType)) {
                    // Z pastes the column recorded by Shift+right-click. For each height from the
                    // pointer's up to y 2 whose slot holds a wall, a block goes on that height's
                    // own layer through PlaceBlock_Raw. Occupied tiles are skipped, and each new
                    // block gets the recorded side tiles.
                    if (Input.GetKey(KeyCode.Z)) {
                        bool succesful = false;
                        for (int i = placementPointer.TilePosition.y; i < 3; i++) {
                            int lIndex = i + 3;
                            if (copyData[lIndex].used) {
                                var dupeTargetTilePos = new Vector3Int(placementPointer.TilePosition.x, i, placementPointer.TilePosition.z);
                               
                                if(levelLayers[lIndex].IsFreeSpot(dupeTargetTilePos, blockType) == false) {
                                    continue;
                                }

                                GameWall dupeData = PlaceBlock_Raw(dupeTargetTilePos, blockType);
                                if(dupeData != null) {
                                    dupeData.SetTileAllSides( copyData[lIndex].textureFrames );
                                    
                                    succesful = true;
                                    minimap.ApplyPixels();
                                }
                            }
                        }

                        // One sound is played however many walls were pasted.
                        if(succesful) {
                            SoundPlayer.PlaySound(Sounds.editorPlaceWall, Random.Range(0.9f, 1.1f));
                        }
                    } else {
                        if(PlaceBlock(placementPointer.TilePosition, blockType) != null) {
                            SoundPlayer.PlaySound(Sounds.editorPlaceWall, Random.Range(0.9f, 1.1f));

                            minimap.ApplyPixels();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Deletes the current kind's block at the pointer's tile on the active layer, found by list
    /// lookup rather than raycast. The GameWall sits on a child of the spawned prefab, so its
    /// parent object is destroyed. The unsaved flag and minimap change only when a list removal
    /// succeeded.
    /// </summary>
    void DestroyBlockUnderPointer() {
       
        var block = activeLayer.GetBlockOnPosition(placementPointer.TilePosition, blockType);
        if(block == null) {
            return;
        }

        GameObject found = block.transform.parent.gameObject;
        if (found == null) {
            return;
        }

        SoundPlayer.PlaySound(Sounds.editorDelete, Random.Range(0.9f, 1.1f));

        // Each check uses the found block's own wall type, so the block is removed from the list
        // that matches its kind.
        bool worked = false;

        if (block.type == GameWall.Type.wall) {
            worked = activeLayer.walls.Remove(block);
        }
        if (EditorUtil.IsFloorWallType(block.type)) {
            worked = activeLayer.floors.Remove(block);
        }

        if (EditorUtil.IsCeilingWallType(block.type)) {
            worked = activeLayer.ceilings.Remove(block);
        }
        if (block.type == GameWall.Type.water) {
            worked = activeLayer.water.Remove(block);
        }
        if (EditorUtil.IsEdgeWallType(block.type)) {
            worked = activeLayer.edges.Remove(block);
        }
        if (EditorUtil.IsFenceWallType(block.type)) {
            worked = activeLayer.fences.Remove(block);
        }

        if (worked) {
            SetUnsavedChanges(true);
            minimap.ApplyPixels();
        }

        Object.Destroy(found);
    }

    /// <summary>
    /// Raycast variant. It removes the block object the pointer hits from the active layer's list
    /// for its kind and destroys it, without touching the unsaved flag or minimap.
    /// </summary>
    void DestroyAllBlocksUnderPointer() {
        GameObject found = placementPointer.GetObjectUnderPointer_Block();
        if (found == null) {
            return;
        }

        SoundPlayer.PlaySound(Sounds.editorDelete, Random.Range(0.9f, 1.1f));

        var type = found.GetComponentInChildren<GameWall>();

        if (type.type == GameWall.Type.wall) {
            activeLayer.walls.Remove(type);
        }
        if (type.FloorType) {
            activeLayer.floors.Remove(type);
        }

        if (type.CeilingType) {
            activeLayer.ceilings.Remove(type);
        }
        if (type.FenceType) {
            activeLayer.fences.Remove(type);
        }
        if (type.type == GameWall.Type.water) {
            activeLayer.water.Remove(type);
        }
        if (type.EdgeType) {
            activeLayer.edges.Remove(type);
        }

        Object.Destroy(found);
    }

    /// <summary>
    /// Places on the layer given by the tile's own height (layer = y + 3, so y 1 means
    /// levelLayers[4]) instead of the active layer. The Z paste uses this to fill several layers in
    /// one go. Unknown kinds fall back to a wall.
    /// </summary>
    GameWall PlaceBlock_Raw(Vector3Int position, BlockType type) {
        LevelLayer lLayer = levelLayers[position.y + 3];

        switch (type) {
            case BlockType.wall:
                return PlaceBlock(position, shapeWall, BlockType.wall, lLayer.containers.wall, ref lLayer.walls, true, lLayer);
            case BlockType.fenceCorner:
                return PlaceBlock(position, shapeFenceCorner, BlockType.fenceCorner, lLayer.containers.fence, ref lLayer.fences, true, lLayer);
            case BlockType.fence:
                return PlaceBlock(position, shapeFence, BlockType.fence, lLayer.containers.fence, ref lLayer.fences, true, lLayer);
            case BlockType.floor:
            case BlockType.floorHalf:
            case BlockType.floorQuart:
                return PlaceBlock(position, GetFloorShapeFromFloorType(floorType), type, lLayer.containers.floor, ref lLayer.floors, true, lLayer);
            case BlockType.ceiling:
            case BlockType.ceilingHalf:
            case BlockType.ceilingQuart:
                return PlaceBlock(position, GetCeilingShapeFromFloorType(ceilingType), type, lLayer.containers.ceiling, ref lLayer.ceilings, true, lLayer);
            case BlockType.liquid:
                return PlaceBlock(position, shapeWater, BlockType.liquid, lLayer.containers.water, ref lLayer.water, true, lLayer);
            case BlockType.edge:
            case BlockType.edgeCorner:
            case BlockType.edgeU:
                return PlaceBlock(position, GetEdgeBlockType(edgeType), type, lLayer.containers.edge, ref lLayer.edges, true, lLayer);
        }

        return PlaceBlock(position, shapeWall, BlockType.wall, lLayer.containers.wall, ref lLayer.walls, true, lLayer);
    }

    /// <summary>
    /// Places a block of the given kind on the active layer. Floor, ceiling and edge prefabs come
    /// from the current shape fields, while the BlockType argument still drives the free-spot check
    /// and rotation. Unknown kinds fall back to a wall.
    /// </summary>
    GameWall PlaceBlock(Vector3Int position, BlockType type) {
        switch (type) {
            case BlockType.wall:
                return PlaceBlock(position, shapeWall, BlockType.wall, activeLayer.containers.wall, ref activeLayer.walls);
            case BlockType.fenceCorner:
                return PlaceBlock(position, shapeFenceCorner, BlockType.fenceCorner, activeLayer.containers.fence, ref activeLayer.fences);
            case BlockType.fence:
                return PlaceBlock(position, shapeFence, BlockType.fence, activeLayer.containers.fence, ref activeLayer.fences);
            case BlockType.floor:
            case BlockType.floorHalf:
            case BlockType.floorQuart:
                return PlaceBlock(position, GetFloorShapeFromFloorType(floorType), type, activeLayer.containers.floor, ref activeLayer.floors);
            case BlockType.ceiling:
            case BlockType.ceilingHalf:
            case BlockType.ceilingQuart:
                return PlaceBlock(position, GetCeilingShapeFromFloorType(ceilingType), type, activeLayer.containers.ceiling, ref activeLayer.ceilings);
            case BlockType.liquid:
                return PlaceBlock(position, shapeWater, BlockType.liquid, activeLayer.containers.water, ref activeLayer.water);
            case BlockType.edge:
            case BlockType.edgeCorner:
            case BlockType.edgeU:
                return PlaceBlock(position, GetEdgeBlockType(edgeType), type, activeLayer.containers.edge, ref activeLayer.edges);
        }

        return PlaceBlock(position, shapeWall, BlockType.wall, activeLayer.containers.wall, ref activeLayer.walls);
    }

    /// <summary>
    /// Prefab for an edge BlockType; any other value yields the straight edge.
    /// </summary>
    GameObject GetEdgeBlockType(BlockType type) {
        if(type == BlockType.edge) {
            return shapeEdge;
        }

        if (type == BlockType.edgeCorner) {
            return shapeEdgeCorner;
        }

        if (type == BlockType.edgeU) {
            return shapeEdgeU;
        }

        return shapeEdge;
    }

    /// <summary>
    /// Prefab for the edge shape selected with X; values other than flat, corner and u yield the
    /// straight edge.
    /// </summary>
    GameObject GetEdgeBlockType(FenceType type) {
        if (type == FenceType.flat) {
            return shapeEdge;
        }

        if (type == FenceType.corner) {
            return shapeEdgeCorner;
        }

        if (type == FenceType.u) {
            return shapeEdgeU;
        }

        return shapeEdge;
    }

    /// <summary>
    /// Prefab for a saved edge GameWall.Type, used by the loaders; unmatched types fall back to the
    /// straight edge.
    /// </summary>
    GameObject GetEdgeShape(GameWall.Type type) {
        if(type == GameWall.Type.edge) {
            return shapeEdge;
        }

        if (type == GameWall.Type.edgeL) {
            return shapeEdgeCorner;
        }

        if (type == GameWall.Type.edgeU) {
            return shapeEdgeU;
        }

        return shapeEdge;
    }

    /// <summary>
    /// Prefab for the floor shape chosen in wall mode; any value other than full and half gives the
    /// quarter floor.
    /// </summary>
    GameObject GetFloorShapeFromFloorType(FloorType floorType) {
        if(floorType == FloorType.full) {
            return shapeFloor;
        }

        if(floorType == FloorType.half) {
            return shapeFloorHalf;
        }

        return shapeFloorQuart;
    }

    /// <summary>
    /// Prefab for a saved floor type; unmatched types give the full floor. The two ceiling lookups
    /// below map ceilings the same way.
    /// </summary>
    GameObject GetFloorShape(GameWall.Type type) {
        if(type == GameWall.Type.floor) {
            return shapeFloor;
        }

        if (type == GameWall.Type.floorHalf) {
            return shapeFloorHalf;
        }

        if (type == GameWall.Type.floorQuart) {
            return shapeFloorQuart;
        }

        return shapeFloor;
    }

    GameObject GetCeilingShapeFromFloorType(FloorType floorType) {
        if (floorType == FloorType.full) {
            return shapeCeiling;
        }

        if (floorType == FloorType.half) {
            return shapeCeilingHalf;
        }

        return shapeCeilingQuart;
    }

    GameObject GetCeilingShape(GameWall.Type type) {
        if (type == GameWall.Type.ceiling) {
            return shapeCeiling;
        }

        if (type == GameWall.Type.ceilingHalf) {
            return shapeCeilingHalf;
        }

        if (type == GameWall.Type.ceilingQuart) {
            return shapeCeilingQuart;
        }

        return shapeCeiling;
    }

    /// <summary>
    /// Core placement used by every path. It returns null on an occupied tile; otherwise it spawns
    /// and parents the prefab, adds its GameWall to list, applies the default tiles and the
    /// pointer's rotation for that kind, and marks the map unsaved. The free check uses layer while
    /// additions go to list, so the caller must pass a list belonging to that layer.
    /// </summary>
    GameWall PlaceBlock(Vector3Int position, GameObject prefab, BlockType type, Transform parent, ref List<GameWall> list, 
        bool animation = true, LevelLayer layer = null) {

        // Without an explicit layer the active layer is tested, which is why the loaders set
        // activeLayer before placing on each layer.
        if(layer == null) {
            layer = activeLayer;
        }

        if(layer.IsFreeSpot(position, type) == false) {
            return null;
        }

        // Blocks are centred half a unit above the tile, while floors sit on it. A wall on tile
        // (2, 0, 5) is spawned at (2, 0.5, 5); a floor stays at (2, 0, 5).
        Vector3 objectPosition = position + Vector3.up * 0.5f;
        if (EditorUtil.IsFloorBlockType(type)) {
            objectPosition = position;
        }
        
        GameObject newBlock = Instantiate(prefab, objectPosition, Quaternion.identity);
        if(animation) {
            // The creation animation targets the prefab's first child; the loaders pass false
            // here.
            EditorAnimator.Animate_Create(newBlock.transform.GetChild(0));
        }
        newBlock.transform.SetParent(parent);

        // The search includes inactive children, so the GameWall is found even on a disabled
        // child.
        GameWall type2 = newBlock.GetComponentInChildren<GameWall>(true);
        list.Add(type2);

        // Default tiles follow the spawned block's own kind, checked in this order: floor,
        // ceiling, fence, fence corner, water, edge, and otherwise the wall side array.
        if (type2.FloorType) {
            type2.SetTileAllSides(defaultFloorTexture);
        } else if (type2.CeilingType) {
            type2.SetTileAllSides(defaultCeilingTexture);
        } else if (type2.type == GameWall.Type.fence) {
            type2.SetTileAllSides(defaultFenceTexture);
        } else if (type2.type == GameWall.Type.fenceCorner) {
            type2.SetTileAllSides(defaultFenceTexture);
        } else if (type2.type == GameWall.Type.water) {
            type2.SetTileAllSides(defaultWaterTexture);
        } else if(type2.EdgeType) {
            type2.SetTileAllSides(defaultFenceTexture);
        } else {
            type2.SetTileAllSides(defaultWallSideTiles);
        }

        // Rotation is the pointer's rotation index for the kind times 90 degrees, so index 3 gives
        // 270. The loaders overwrite the root's rotation afterwards with the saved value.
        if(type == BlockType.fence) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.FenceRotation * 90);
        }

        if(type == BlockType.fenceCorner) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.FenceCornerRotation * 90);
        }

        if(EditorUtil.IsFloorBlockType(type)) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.FloorRotation * 90);
        }

        if(EditorUtil.IsCeilingBlockType(type)) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.CeilingRotation * 90);
        }

        if(type == BlockType.wall) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.WallRotation * 90);
        }

        if(type == BlockType.liquid) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.WaterRotation * 90);
        }

        if(EditorUtil.IsEdgeBlockType(type)) {
            newBlock.transform.localRotation = Quaternion.Euler(Vector3.up * placementPointer.EdgeRotation * 90);
        }

        SetUnsavedChanges(true);

        // Only walls at height 0 are drawn into the minimap here; callers then push the pixels
        // with ApplyPixels.
        if (type == BlockType.wall && Mathf.RoundToInt(position.y) == 0) {
            minimap.SetWall(position.x, position.z, false);
        }

        return type2;
    }

    /// <summary>
    /// Deletes blocks in a rectangle on the active layer. The loops run over the absolute size and
    /// the signs give the direction: size (3, -2) covers x offsets 0..2 and z offsets 0 and -1 from
    /// the rounded area position. A tile without a block yields null, which List.Remove rejects, so
    /// nothing is destroyed there.
    /// </summary>
    bool DeleteBlocksInArea(BlockType type, FillArea area, bool hole) {
        bool madeChanges = false;
        for (int x = 0; x < Mathf.Abs(area.size.x); x++) {
            for (int y = 0; y < Mathf.Abs(area.size.y); y++) {
                // With hole set only border cells pass: in a 3 x 3 area the eight edge cells are
                // handled and the centre one is skipped.
                if (hole == false || x == 0 || y == 0 || x == Mathf.Abs(area.size.x) - 1 || y == Mathf.Abs(area.size.y) - 1) {
                    Vector3Int vPos = Vector3Int.zero;
                    vPos.x = x * (int)Mathf.Sign(area.size.x);
                    vPos.z = y * (int)Mathf.Sign(area.size.y);

                    // area.size.y <-- paint direction
                    Vector3Int tilePos = Vector3Int.RoundToInt(area.position) + vPos;

                    var block = activeLayer.GetBlockOnPosition(tilePos, type);
                    bool worked = false;
                    if (blockType == BlockType.wall) {
                        worked = activeLayer.walls.Remove(block);
                    }
                    if (EditorUtil.IsFloorBlockType(blockType)) {
                        worked = activeLayer.floors.Remove(block);
                    }
                    if (EditorUtil.IsCeilingBlockType(blockType)) {
                        worked = activeLayer.ceilings.Remove(block);
                    }
                    if (blockType == BlockType.liquid) {
                        worked = activeLayer.water.Remove(block);
                    }
                    if (EditorUtil.IsFenceBlockType(blockType)) {
                        worked = activeLayer.fences.Remove(block);
                    }
                    if (EditorUtil.IsEdgeBlockType(blockType)) {
                        worked = activeLayer.edges.Remove(block);
                    }

                    if (worked) {
                        Object.Destroy(block.transform.parent.gameObject);
                    }
                }
            }
        }

        return madeChanges;
    }

    /// <summary>
    /// Clears a rectangle through all seven layers, trying BlockType values 0 to 13 on each tile.
    /// It then removes decor, actors, pickups and enemies lying strictly inside the rectangle and
    /// returns their ids to the pool.
    /// </summary>
    bool DeleteAllInArea(FillArea area) {
        bool madeChanges = false;

        for (int l = 0; l < 7; l++) {
            for (int x = 0; x < Mathf.Abs(area.size.x); x++) {
                for (int y = 0; y < Mathf.Abs(area.size.y); y++) {
                    Vector3Int vPos = Vector3Int.zero;
                    vPos.x = x * (int)Mathf.Sign(area.size.x);
                    vPos.z = y * (int)Mathf.Sign(area.size.y);

                    // area.size.y <-- paint direction
                    Vector3Int tilePos = Vector3Int.RoundToInt(area.position) + vPos;
                    // Tile height for layer l is l - 3, matching the layer's stored tiles.
                    tilePos.y = (-3 + l);

                    for (int i = 0; i < 14; i++) {
                        BlockType type = (BlockType)i;
                        var block = levelLayers[l].GetBlockOnPosition(tilePos, type);
                        if(block == null) {
                            continue;
                        }

                        bool worked = false;

                        if (type == BlockType.wall) {
                            worked = levelLayers[l].walls.Remove(block);
                        } else if (EditorUtil.IsFloorBlockType(type)) {
                            worked = levelLayers[l].floors.Remove(block);
                        } else if (EditorUtil.IsCeilingBlockType(type)) {
                            worked = levelLayers[l].ceilings.Remove(block);
                        } else if (EditorUtil.IsFenceBlockType(type)) {
                            worked = levelLayers[l].fences.Remove(block);
                        } else if (EditorUtil.IsEdgeBlockType(type)) {
                            worked = levelLayers[l].edges.Remove(block);
                        } else if (type == BlockType.liquid) {
                            worked = levelLayers[l].water.Remove(block);
                        }

                        if (worked) {
                            Object.Destroy(block.transform.parent.gameObject);
                        }
                    }
                }
            }
        }

        // Objects are tested against the open box between position and position + size on x and z,
        // so objects lying exactly on the border stay.
        Vector3 min, max;
        min = area.position;
        max = area.position + new Vector3(area.size.x, 0f, area.size.y);

        for (int i = 0; i < listDecor.Count; i++) {
            var decor = listDecor[i];
            Vector3 pos = decor.transform.position;
            if(pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                if(decor.info.hasUniqueId) {
                    ReturnUniqueEntityId(decor.UniqueId);
                }

                listDecor.Remove(decor);
                Object.Destroy(decor.gameObject);
                // Removal shifts later elements down by one, so the index steps back to visit the
                // element that moved into this slot.
                i--;
            }
        }

        for (int i = 0; i < listActors.Count; i++) {
            var actor = listActors[i];
            Vector3 pos = actor.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                // Actor ids are returned unconditionally and OnDelete runs before the object is
                // destroyed. Decor, pickups and enemies return an id only when they hold one.
                ReturnUniqueEntityId(actor.UniqueId);

                actor.OnDelete();

                listActors.Remove(actor);
                Object.Destroy(actor.gameObject);
                i--;
            }
        }

        for (int i = 0; i < listPickups.Count; i++) {
            var pickup = listPickups[i];
            Vector3 pos = pickup.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                if (pickup.ValidID) {
                    ReturnUniqueEntityId(pickup.UniqueId);
                }

                listPickups.Remove(pickup);
                Object.Destroy(pickup.gameObject);
                i--;
            }
        }

        for (int i = 0; i < listEnemies.Count; i++) {
            var enemy = listEnemies[i];
            Vector3 pos = enemy.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                if(enemy.ValidID) {
                    ReturnUniqueEntityId(enemy.UniqueId);
                }
                
                
                listEnemies.Remove(enemy);
                Object.Destroy(enemy.gameObject);
                i--;
            }
        }

        return madeChanges;
    }

    /// <summary>
    /// Fills a rectangle on the active layer with the same cell walk and hole rule as
    /// DeleteBlocksInArea; PlaceBlock skips occupied tiles. The sound and minimap refresh happen
    /// once, and only when at least one block was placed.
    /// </summary>
    bool PlaceBlocksInArea(BlockType type, FillArea area, bool hole) {
        bool madeChanges = false;

        for (int x = 0; x < Mathf.Abs(area.size.x); x++) {
            for (int y = 0; y < Mathf.Abs(area.size.y); y++) {
                if (hole == false || x == 0 || y == 0 || x == Mathf.Abs(area.size.x) - 1 || y == Mathf.Abs(area.size.y) - 1) {
                    Vector3Int vPos = Vector3Int.zero;
                    vPos.x = x * (int)Mathf.Sign(area.size.x);
                    vPos.z = y * (int)Mathf.Sign(area.size.y);

                    // area.size.y <-- paint direction
                    Vector3Int tilePos = Vector3Int.RoundToInt(area.position) + vPos;

                    if(PlaceBlock(tilePos, type) != null) {
                        madeChanges = true;
                    }

                    // Draws a debug line per painted cell, visible in the Scene view for two
                    // seconds.
                    Debug.DrawLine(placementPointer.TilePosition + vPos, area.position + Vector3.up * 2f,  Color.red , 2.0f);
                }
            }
        }

        if(madeChanges) {
            SoundPlayer.PlaySound(Sounds.editorPlaceWall, Random.Range(0.9f, 1.1f));
            minimap.ApplyPixels();
        }

        return madeChanges;
    }

    /// <summary>
    /// Texturing-mode input acting on the block under the pointer. Any branch that finds no target
    /// returns from the whole method, so later branches are skipped that frame.
    /// </summary>
    void Update_TextureMode() {
        if (InsideUi) {
            return;
        }

        // X or keypad plus toggles the block's vertex colour and ends this frame's handling.
        if (Input.GetKeyDown(KeyCode.KeypadPlus) || Input.GetKeyDown(KeyCode.X)) {
            GameWall type = placementPointer.TargetWall;

            if (type != null) {
                type.ToggleVertexColor();
                return;
            }
        }

        // Shift+left-click on a wall side with index 0 to 3 paints those four sides at once. Other
        // sides and other block kinds are left to the branches below.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetMouseButtonDown(0)) {
            GameWall type = placementPointer.TargetWall;
            if (type == null) {
                return;
            }

            int hitInfoQuad = placementPointer.TargetWallSide;

            if(type.type == GameWall.Type.wall && hitInfoQuad <= 3) {
                for (int i = 0; i < 4; i++) {
                    type.SetTile(textureBrowser.SelectedTileId, i);
                }
            }
        }

        // While the middle button is held, the shade in shadeValue is painted and the map is
        // flagged unsaved every frame.
        if(Input.GetMouseButton(2)) {
            GameWall type = placementPointer.TargetWall;
            if (type == null) {
                return;
            }

            type.SetVertexColor(shadeValue);

            SetUnsavedChanges(true);
        }

        // The left button paints the hit side only when its tile differs from the selection, so
        // the sound plays once per change while dragging. Fences, edges, floors, ceilings and
        // water always take the tile on every side.
        if (Input.GetMouseButton(0)) {
            GameWall type = placementPointer.TargetWall;
            if (type == null) {
                return;
            }

            int hitInfoQuad = placementPointer.TargetWallSide;

            int tileId = type.GetTileId(hitInfoQuad);
            if (tileId != textureBrowser.SelectedTileId) {
                SoundPlayer.PlaySound(Sounds.editorPaintTexture, Random.Range(0.9f, 1.1f));

                if (type.FenceType || type.EdgeType || type.CeilingType || type.FloorType || type.type == GameWall.Type.water) {
                    type.SetTileAllSides(textureBrowser.SelectedTileId);
                } else {
                    type.SetTile(textureBrowser.SelectedTileId, hitInfoQuad);
                }

                SetUnsavedChanges(true);
            }
        } else if 
            ( (FirstPersonMode() == false && Input.GetMouseButtonDown(1)) || 
            (FirstPersonMode() == true && Input.GetKeyDown(KeyCode.C)) ) {

            // Right-click, or C in first-person view, picks up the tile and shade of the targeted
            // side into the browser and shadeValue.
            GameWall type = placementPointer.TargetWall;
            if (type == null) {
                return;
            }

            SoundPlayer.PlaySound(Sounds.editorPaintTexture, Random.Range(1.3f, 1.4f), 0.5f);

            int tileId = type.GetTileId(placementPointer.TargetWallSide);
            textureBrowser.SetSelectedTileId(tileId);

            shadeValue = type.ShadeValue;
        }
    }

    /// <summary>
    /// Object-placement input shared by the decor, actor, pickup and enemy modes; ignored while the
    /// pointer is over UI.
    /// </summary>
    void Update_ObjectMode() {
        if (EditorUtil.IsPointerOverUIElement() || mouseOverUi) {
            return;
        }

        // X and C toggle the template's first and second parameters and remember the results for
        // later placements.
        if (Input.GetKeyDown(KeyCode.X)) {
            placementPointer.ToggleParameter(0);

            currentParameter1 = placementPointer.EditorParameter1;
        }

        if (Input.GetKeyDown(KeyCode.C)) {
            placementPointer.ToggleParameter(1);

            currentParameter2 = placementPointer.EditorParameter2;
        }

        // LMB
        if (Input.GetMouseButtonDown(0)) {
            // PLACE OBJECT
            GameObject prefab = placementPointer.SelectedObjectPrefab;

            // Placement needs a chosen prefab and a template hanging under the pointer.
            if (prefab && placementPointer.poObject.childCount > 0) {
                // drop object
                Transform objectDecor = placementPointer.poObject.GetChild(0);
                // The template child leaves the pointer and becomes the placed object. The pointer
                // then gets a fresh copy of the prefab, with rotation and parameters restored from
                // the remembered values.
                objectDecor.SetParent(containers.decor);

                EditorAnimator.Animate_Create(objectDecor);

                var decorType = objectDecor.GetComponent<EditorDecor>();
                // Decor takes an id only when its info says it has one. Actors and enemies below
                // always get a fresh pool id, and pickups get none here.
                if(decorType && decorType.info.hasUniqueId) {
                    decorType.SetUniqueId(GetUniqueEntityId());
                }

                placementPointer.SetObjectTemplate(prefab);
                
                // RESET DEFAULTS

                placementPointer.poObject.GetChild(0).GetComponent<EditorGameObject>().SetRotation(rotationDecor);
                placementPointer.SetParameter(0, currentParameter1);
                placementPointer.SetParameter(1, currentParameter2);

                SoundPlayer.PlaySound(Sounds.editorPlaceWall, Random.Range(1.1f, 1.2f));

                // The edit mode decides which list the object joins, and so which save section it
                // is written to.
                if (editMode == EditMode.doodads) {
                    listDecor.Add(objectDecor.GetComponent<EditorDecor>());
                } else if (editMode == EditMode.pickups) {
                    listPickups.Add(objectDecor.GetComponent<EditorPickup>());
                } else if (editMode == EditMode.enemies) {
                    var enemy = objectDecor.GetComponent<EditorEnemy>();
                    enemy.SetUniqueId(GetUniqueEntityId());
                    listEnemies.Add(enemy);
                } else if (editMode == EditMode.objects) {
                    var actor = objectDecor.GetComponent<EditorActor>();
                    string newID = GetUniqueEntityId();
                    actor.SetUniqueId(newID);
                    listActors.Add(actor);
                }

                SetUnsavedChanges(true);
            }
        }

        // Rotate
        if (Input.GetKey(KeyCode.LeftShift)) {
            // Shift+Q and Shift+E rotate the template one step either way and remember the
            // resulting step.
            if (Input.GetKeyDown(KeyCode.Q)) {
                EditorGameObject editorGO = placementPointer.poObject.GetChild(0).GetComponent<EditorGameObject>();
                editorGO.Rotate(-1);
                rotationDecor = editorGO.RotationStep;
            } else if (Input.GetKeyDown(KeyCode.E)) {
                EditorGameObject editorGO = placementPointer.poObject.GetChild(0).GetComponent<EditorGameObject>();
                editorGO.Rotate(1);
                rotationDecor = editorGO.RotationStep;
            }
        }
    }

    /// <summary>
    /// Marks an id read from a file as taken, so the pool does not hand it out again.
    /// </summary>
    public void RemoveUniqueId(string id) {
        idPool.RemoveId(id);
    }

    /// <summary>
    /// Takes the next free id from the pool.
    /// </summary>
    public string GetUniqueEntityId() {
        return idPool.GetId();
    }

    /// <summary>
    /// Gives a deleted object's id back to the pool for reuse.
    /// </summary>
    public void ReturnUniqueEntityId(string id) {
        idPool.ReturnId(id);
    }

    /// <summary>
    /// Stores the choice on a hovered ambient trigger as text of the form id&gt;weather&gt;sound,
    /// with flags written as 1 or 0. Ambient 5 with weather and without sound becomes
    /// "5&gt;1&gt;0". Other actor kinds are left alone.
    /// </summary>
    public static void OnAmbientSelected(int ambientId, bool weather, bool ambientSound) {
        if (instance.actorUnderCursor && instance.actorUnderCursor.info.type == ActorType.ambientTrigger) {
            instance.actorUnderCursor.SetTextValue(ambientId.ToString() + ">" +  (weather ? "1" : "0") +  ">" + (ambientSound ? "1" : "0"));
        }
    }

    /// <summary>
    /// Updates the hover target and the id label, clearing the actor and enemy references on every
    /// call. The label shows -1 for no target and the id of an enemy or actor; for other kinds it
    /// keeps its previous text.
    /// </summary>
    public void SetObjectUnderCursor(GameObject target) {
        actorUnderCursor = null;
        enemyUnderCursor = null;
        objectUnderCursor = target;

        if (target == null) {
            lblID.text = "-1";
            return;
        }

        EditorEnemy type = objectUnderCursor.GetComponent<EditorEnemy>();
        EditorActor type2 = objectUnderCursor.GetComponent<EditorActor>();
        if (type) {
            lblID.text = type.UniqueId;
        }
        if (type2) {
            lblID.text = type2.UniqueId;
        }
    }

    /// <summary>
    /// Navigation-mode input, handled in this order: setter windows, difficulty and parameter
    /// toggles, deleting and rotating the selection, linking actors to targets, hover raycasting,
    /// and click selection.
    /// </summary>
    void Update_Navigation() {
        if (EditorUtil.IsPointerOverUIElement() || mouseOverUi) {
            return;
        }

        // ------------ CONTEXT PAGES

        // show actor specific pages
        if (objectUnderCursor && Input.GetKeyDown(KeyCode.Tab) && editMode == EditMode.navigation) {
            // Tab opens the setter window matching the hovered actor's type, or the loot setter
            // for a decor with a Container, or remembers a hovered enemy.
            EditorGameObjectType gameType = objectUnderCursor.GetComponent<EditorGameObject>().Type;
            if (gameType == EditorGameObjectType.actors) {
                EditorActor actor = objectUnderCursor.GetComponent<EditorActor>();

                if (actor != null && actor.info.type == ActorType.passage) {
                    ambientSetter.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.teleport) {
                    ambientSetter.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.enemySpawner) {
                    lootSetter.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.message) {
                    customMessage.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.achievement) {
                    customMessage.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.combination) {
                    combinationSetter.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.loreScroll) {
                    customMessage.Show(actor);
                } else if (actor != null && actor.info.type == ActorType.ambientTrigger) {
                    ambientSetter.Show(actor);
                }

                // Returning here skips the hover raycast below, which would otherwise clear
                // actorUnderCursor in this same frame through SetObjectUnderCursor.
                // OnAmbientSelected later writes to this actor.
                this.actorUnderCursor = actor;
                return;
            } else if (gameType == EditorGameObjectType.decorations) {
                Container cont = objectUnderCursor.GetComponent<Container>();
                if (cont) {
                    lootSetter.Show(cont);
                }
            } else if (gameType == EditorGameObjectType.enemies) {
                EditorEnemy creature = objectUnderCursor.GetComponent<EditorEnemy>();

                enemyUnderCursor = creature;
            }
        }

        if (objectUnderCursor) {
            // Space toggles difficulty on the hovered object, trying an enemy, then a pickup, then
            // an actor whose info allows it.
            if (Input.GetKeyDown(KeyCode.Space)) {
                var enemy = objectUnderCursor.gameObject.GetComponent<EditorEnemy>();
                if (enemy) {
                    enemy.ToggleDifficulty();
                } else {
                    var pickup = objectUnderCursor.gameObject.GetComponent<EditorPickup>();
                    if (pickup) {
                        pickup.ToggleDifficulty();
                    } else {
                        var actor = objectUnderCursor.gameObject.GetComponent<EditorActor>();
                        if (actor && actor.info.canSetDifficulty) {
                            actor.ToggleDifficulty();
                        }
                    }
                }
            }

            // Ctrl+V pastes the remembered first and second parameters onto the hovered actor, and
            // Ctrl+C copies them from it.
            if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.V)) {
                EditorActor actor = objectUnderCursor.gameObject.GetComponent<EditorActor>();

                actor.SetParameter1(currentParameter1);
                actor.SetParameter2(currentParameter2);
            } else if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C)) {
                EditorActor actor = objectUnderCursor.gameObject.GetComponent<EditorActor>();

                currentParameter1 = actor.Parameter1;
                currentParameter2 = actor.Parameter2;
            }
        }

        // Delete removes the selection from its list and returns its id where it holds one; actors
        // always return theirs, followed by OnDelete. The object is then destroyed, the selector
        // cleared, and the rest of the frame skipped.
        if (objectSelected && Input.GetKeyDown(KeyCode.Delete)) {
            if (objectSelected.Type == EditorGameObjectType.decorations) {
                var decor = objectSelected.gameObject.GetComponent<EditorDecor>();
                if(decor.info.hasUniqueId) {
                    ReturnUniqueEntityId(decor.UniqueId);
                }

                listDecor.Remove(decor);
            }

            if (objectSelected.Type == EditorGameObjectType.enemies) {
                var enemy = objectSelected.gameObject.GetComponent<EditorEnemy>();
                if(enemy.ValidID) {
                    ReturnUniqueEntityId(enemy.UniqueId);
                }

                listEnemies.Remove(objectSelected.gameObject.GetComponent<EditorEnemy>());
            }

            if (objectSelected.Type == EditorGameObjectType.actors) {
                var actor = objectSelected.gameObject.GetComponent<EditorActor>();

                ReturnUniqueEntityId(actor.UniqueId);

                actor.OnDelete();

                listActors.Remove(actor);
            }

            if (objectSelected.Type == EditorGameObjectType.pickups) {
                var pickup = objectSelected.gameObject.GetComponent<EditorPickup>();
                if (pickup.ValidID) {
                    ReturnUniqueEntityId(pickup.UniqueId);
                }

                listPickups.Remove(pickup);
            }

            Object.Destroy(objectSelected.gameObject);
            objectSelected = null;
            objectSelector.DeselectObject();
            return;
        } else {
            // Shift+Q/E rotate the selection when Delete was not pressed.
            if (objectSelected && Input.GetKey(KeyCode.LeftShift)) {
                if (Input.GetKeyDown(KeyCode.Q)) {
                    objectSelected.Rotate(-1);
                } else if (Input.GetKeyDown(KeyCode.E)) {
                    objectSelected.Rotate(1);
                }
            }
        }

        // Plain X toggles the parameter of the hovered object, or of the selection when nothing is
        // hovered, trying actor, decor and enemy in turn. Plain C below does the same for an
        // actor's second parameter.
        if(Input.GetKey(KeyCode.LeftControl) == false && Input.GetKeyDown(KeyCode.X)) {
            EditorGameObject obj = (objectSelectorHover.Target != null) ? objectSelectorHover.Target : objectSelected;

            if(obj != null) {
                EditorActor actor = obj.GetComponent<EditorActor>();
                if(actor != null) {
                    actor.ToggleParameter();
                } else {
                    EditorDecor decor = obj.GetComponent<EditorDecor>();
                    if (decor != null) {
                        decor.ToggleParameter();
                    } else {
                        EditorEnemy enemy = obj.GetComponent<EditorEnemy>();
                        if (enemy != null) {
                            enemy.ToggleParameter();
                        }
                    }
                }
            }
        }

        if (Input.GetKey(KeyCode.LeftControl) == false && Input.GetKeyDown(KeyCode.C)) {
            EditorGameObject obj = (objectSelectorHover.Target != null) ? objectSelectorHover.Target : objectSelected;

            EditorActor actor = null;

            if (obj != null) {
                actor = obj.GetComponent<EditorActor>();
            }

            if (actor) {
                actor.ToggleParameter2();
            }
        }

        // A right-button press remembers the hovered object so the release can confirm it is the
        // same one.
        if (Input.GetMouseButtonDown(1)) {
            objectOnMoseDown = objectSelectorHover.Target;
        }

        // set targets
        if (Input.GetMouseButtonUp(1) &&
            objectSelectorHover.Target != null &&
            objectOnMoseDown == objectSelectorHover.Target &&
            objectSelected && objectSelected.Type == EditorGameObjectType.actors &&
            objectSelected != objectSelectorHover.Target) {

            // Links the selected actor to the hovered object, or unlinks them with Shift. The
            // selected actor's info flags decide which kinds it may target. A target actor must
            // accept triggers in general or from this actor's type.
            EditorGameObject target = objectSelectorHover.Target;
            EditorActor actorsel = objectSelected.GetComponent<EditorActor>();

            if (actorsel && actorsel.info.canTriggerObjects && target.Type == EditorGameObjectType.actors) {
                EditorActor actor = target.GetComponent<EditorActor>();
                if (actor && (actor.info.canBeTriggered || actor.info.CanBeTriggeredBy(actorsel.info.type))) {
                    if (Input.GetKey(KeyCode.LeftShift)) {
                        objectSelected.GetComponent<EditorActor>().RemoveTarget(actor);
                    } else {
                        objectSelected.GetComponent<EditorActor>().SetTarget(actor);
                    }
                } else {
                    ShowScreenMessage("'<b>" + actorsel.info.DisplayName + "</b>' can't be linked to '<b>" + actor.info.DisplayName + "</b>'.", 2.0f, Notification.Type.warning);
                }
            } else if (actorsel && actorsel.info.canTriggerEnemies && target.Type == EditorGameObjectType.enemies) {
                EditorEnemy enemy = target.GetComponent<EditorEnemy>();
                if (enemy) {
                    if (Input.GetKey(KeyCode.LeftShift)) {
                        objectSelected.GetComponent<EditorActor>().RemoveTarget(enemy);
                    } else {
                        objectSelected.GetComponent<EditorActor>().SetTarget(enemy);
                    }
                }
            } else if (actorsel && actorsel.info.canTriggerPickups && target.Type == EditorGameObjectType.pickups) {
                EditorPickup pickup = target.GetComponent<EditorPickup>();
                if (pickup) {
                    if (Input.GetKey(KeyCode.LeftShift)) {
                        objectSelected.GetComponent<EditorActor>().RemoveTarget(pickup);
                    } else {
                        objectSelected.GetComponent<EditorActor>().SetTarget(pickup);
                    }
                }
            } else if (actorsel && !actorsel.info.canTriggerObjects) {
                // Reached when no branch matched and the selected actor cannot trigger objects,
                // for example an actor with neither object nor enemy triggering while an enemy is
                // hovered.
                ShowScreenMessage("'<b>" + actorsel.info.DisplayName + "</b>' can't trigger anything.", 2.0f, Notification.Type.warning);
            }
        }

        // select enemy/obj on ray trace
        if (!Input.GetMouseButton(0) || !objectSelected) {
            // Hover raycast straight down for 1 unit from 1.1 units above the pointer's ground
            // point, so only editor-object colliders in the band 0.1 to 1.1 above that point are
            // hit. It is skipped while a selection is dragged with the left button.
            var hits = Physics.RaycastAll(placementPointer.grid.PointOnGround + Vector3.up * 1.1f, Vector3.down, 1f, Game.Defines.layers.editorObject);

            int index = -1;

            // Picks the nearest hit whose kind passes the selection filters; with no qualifying
            // hit the index stays -1.
            for (int i = 0; i < hits.Length; i++) {
                if (CanSelectType(hits[i].collider.GetComponent<EditorGameObject>().Type)) {
                    if (index < 0 || hits[index].distance > hits[i].distance) {
                        index = i;
                    }
                }
            }

            if (index >= 0) {
                RaycastHit hit = hits[index];
                if (hit.collider) {
                    SetObjectUnderCursor(hit.collider.gameObject);

                    // Cursor on object, not selected
                    if (objectSelected == null || objectSelected.gameObject != hit.collider.gameObject) {
                        if (objectSelectorHover.SelectObject(hit.collider.gameObject)) {
                            objectSelectorHover.transform.position = hit.collider.transform.position;
                        }
                    } else { // cursor on object, selected
                        // The hovered object is the selection itself, so the hover marker is
                        // removed and nothing counts as under the cursor.
                        objectSelectorHover.DeselectObject();
                        SetObjectUnderCursor(null);
                    }
                }
            } else {
                if (objectSelectorHover) {
                    objectSelectorHover.DeselectObject();
                }

                SetObjectUnderCursor(null);
            }
        }

        // LMB select
        if (Input.GetMouseButtonDown(0)) {
            // Left-click selects the hovered object and starts dragging it; clicking empty ground
            // clears the selection.
            if (objectUnderCursor) {
                bool _sameObject = objectUnderCursor == objectSelected;

                objectSelected = objectUnderCursor.GetComponent<EditorGameObject>();

                if (!_sameObject)
                    SoundPlayer.PlaySound(SoundPlayer.SoundBank.editorDrag);


                objectSelector.SelectObject(objectUnderCursor);
                objectSelector.transform.position = objectSelected.transform.position;

                EditorGameObjectType ga = objectUnderCursor.GetComponent<EditorGameObject>().Type;
                if (ga == EditorGameObjectType.actors) {
                    actorUnderCursor = objectUnderCursor.GetComponent<EditorActor>();

                    // The range helper appears only for actors with a positive range and is scaled
                    // to the diameter: range 4 gives a scale of 8.
                    rangeHelper.gameObject.SetActive( actorUnderCursor.info.range > 0f );

                    if(rangeHelper.gameObject.activeSelf) {
                        rangeHelper.localScale = Vector3.one * (actorUnderCursor.info.range * 2f);
                    }
                }

                if (ga == EditorGameObjectType.decorations) {
                    decorUnderCursor = objectUnderCursor.GetComponent<EditorDecor>();
                }

                // Dragging snaps to tiles only when the clicked object is an actor whose info asks
                // for it.
                placementPointer.SetObjectDragging(objectSelected.transform, (actorUnderCursor != null) && actorUnderCursor.info.snapToTile);

                objectSelectorHover.DeselectObject();
            } else {
                objectSelector.DeselectObject();
                objectSelected = null;
            }
        }
        
        // While dragging, the selection marker follows the object every frame.
        if (Input.GetMouseButton(0) && objectSelected) {
            objectSelector.transform.position = objectSelected.transform.position;
        }
    }

    /// <summary>
    /// Rounds the target's x and z to whole tiles, so (2.4, 1, 3.6) becomes (2, 1, 4), and moves
    /// the selection marker there. The target itself does not move.
    /// </summary>
    void SnapObjectToTile(Transform target) {
        Vector3 newPos = target.position;

        float x = Mathf.Round(newPos.x);
        float z = Mathf.Round(newPos.z);

        newPos.x = x;
        newPos.z = z;

        objectSelector.transform.position = newPos;
    }

    /// <summary>
    /// Entering UI hides the placement pointer, and leaving shows it again.
    /// </summary>
    void OnPointerEnterUI() {
        insideUi = true;
        placementPointer.Show(!insideUi);
    }

    void OnPointerExitUI() {
        insideUi = false;
        placementPointer.Show(!insideUi);
    }

    /// <summary>
    /// Stores the block kind and lets the pointer update its preview.
    /// </summary>
    void SetNewBlockType(BlockType newBlockType) {
        blockType = newBlockType;

        placementPointer.OnWallTypeChanged();
    }

    /// <summary>
    /// Applies a new edit mode. It hides the texture browser and shows the tip node for the mode;
    /// pickups and enemies have none. The block bar shows only in wall mode, and the object panel
    /// opens on the matching category or hides for modes without one. AllowLayerSwitchOnEditMode
    /// returns true for every mode, so the layer call only re-enables the layer buttons.
    /// </summary>
    void SetNewEditMode(EditMode newEditMode) {
        editMode = newEditMode;

        if (textureBrowser.Visible) {
            textureBrowser.Hide();
        }
      
        tipNodes.tipNodeTextures.gameObject.SetActive(newEditMode == EditMode.texturing);
        tipNodes.tipNodeWalls.gameObject.SetActive(newEditMode == EditMode.walls);
        tipNodes.tipNodeDecor.gameObject.SetActive(newEditMode == EditMode.doodads);
        tipNodes.tipNodeActor.gameObject.SetActive(newEditMode == EditMode.objects);
        tipNodes.tipNodeNormal.gameObject.SetActive(newEditMode == EditMode.navigation);

        placementPointer.OnEditModeChanged();

        blockBar.Show(editMode == EditMode.walls);

        switch (editMode) {
            case EditMode.objects: objectPanel.Show(EditorGameObjectType.actors); break;
            case EditMode.doodads: objectPanel.Show(EditorGameObjectType.decorations); break;
            case EditMode.pickups: objectPanel.Show(EditorGameObjectType.pickups); break;
            case EditMode.enemies: objectPanel.Show(EditorGameObjectType.enemies); break;
        }

        LockToGroundLayer(!AllowLayerSwitchOnEditMode(editMode));

        if (!AllowObjectPanel(editMode)) {
            objectPanel.Hide();
        }
    }

    /// <summary>
    /// Swaps the tileset material between the default texture and the adventure's custom one and
    /// refreshes the atlas preview. With no adventure or no custom texture it does nothing.
    /// </summary>
    void ToggleTexture() {
        if(LiveData.AdventureSelected == null || LiveData.AdventureSelected.customTilesetTexture == null) {
            return;
        }

        if (Game.Defines.materialTileset.mainTexture == Game.Defines.defaultTilesetTexture) {
            Game.Defines.materialTileset.mainTexture = LiveData.AdventureSelected.customTilesetTexture;
        } else {
            Game.Defines.materialTileset.mainTexture = Game.Defines.defaultTilesetTexture;
        }

        instance.atlasTileset.texture = Game.Defines.materialTileset.mainTexture;
    }

    /// <summary>
    /// Light check used before playtesting: only a player start, identified by its info reference,
    /// is required.
    /// </summary>
    bool ValidateLevel() {
        bool playerFound = false;

        foreach (var item in listActors) {
            if(item.info == Game.Defines.entitiesBank.special.playerStart) {
                playerFound = true;
            }
        }

        if (playerFound == false) {
            MessageBox.ShowMessage("Player start missing",
                "You need to place <color=#FBBD57>player start</color> before playing or publishing the level",
                null);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Full check run by Command_ValidateLevel. It stops at the first problem, moving the camera to
    /// the offending actor where there is one. Success is reported only after all rules pass:
    /// player start, level exit, every enemy spawner targeted by something, and every kill counter
    /// fed by enemies or a spawner and pointing at some target.
    /// </summary>
    public bool ValidateLevelHard() {
        if(listActors.Exists(x => x.info.type == ActorType.playerStart) == false) {
            MessageBox.ShowMessage("Player start missing",
                "You need to place <color=#FBBD57>player start</color> before playing or publishing the level",
                null);
            return false;
        }

        if (listActors.Exists(x => x.info.type == ActorType.levelEnd) == false) {
            MessageBox.ShowMessage("Level Exit missing",
                "You need to place <color=#FBBD57>Level Exit</color> before playing or publishing the level",
                null);
            return false;
        }

        foreach (var actor in listActors) {
            // --SpawnerWithoutConnection--
            if (actor.info.type == ActorType.enemySpawner) {
                if(actor.TargetedByCount == 0) {
                    editorCamera.SetPosition(actor.transform.position);

                    MessageBox.ShowMessage("Enemy Spawner",
                        "This <color=#FBBD57>Enemy Spawner</color> has no connections so it will never be activated.",
                        null);
                    return false;
                }
            }

            // --KillCounterWithoutConnection--
            if (actor.info.type == ActorType.killCounter) {
                if (actor.EnemyTargetsCount == 0 && actor.ContainsTargetType(ActorType.enemySpawner) == false) {
                    editorCamera.SetPosition(actor.transform.position);

                    MessageBox.ShowMessage("Kill Counter",
                        "This <color=#FBBD57>Kill Counter</color> is not connected to any enemies so it will never trigger.",
                        null);
                    return false;
                }

                if(actor.TargetsCount == 0) {
                    editorCamera.SetPosition(actor.transform.position);

                    MessageBox.ShowMessage("Kill Counter",
                        "This <color=#FBBD57>Kill Counter</color> is not connected to any activation target.",
                        null);
                    return false;
                }
            }
        }

        ShowScreenMessage("No errors found, well done!", 2.0f, Notification.Type.bonus);
        return true;
    }

    #region Commands

    /// <summary>
    /// Asks before discarding unsaved work; otherwise clears at once.
    /// </summary>
    public void Command_NewMap() {
        if (unsavedChanges) {
            MessageBox.ShowConfirmation("Unsaved changes", "You have unsaved changes. Do you really want to create a new map?", delegate {
                ClearMap();
            }, null);
        } else {
            ClearMap();
        }
    }

    public void Command_OpenMap() {
        browserLoadMap.Show();
    }

    /// <summary>
    /// Saves under the current name, or opens the Save As browser when there is none.
    /// </summary>
    public void Command_SaveMap() {
        if(string.IsNullOrEmpty(currentMapFileName)) {
            Command_SaveMapAs();
            return;
        }

        SaveMap(currentMapFileName, true);
    }

    public void Command_SaveMapAs() {
        browserSaveMap.Show();
    }

    public void Command_Settings() {
        levelSettings.Show();
    }

    public void Command_ValidateLevel() {
        ValidateLevelHard();
    }

    public void Command_ToggleMinimap() {

    }

    public void Command_AdventureSettings() {
        adventureEditor.Show();
    }

    /// <summary>
    /// Playtest entry point; it needs a player start and a saved map name. With Shift held, the
    /// difficulty window opens and TestLevelDifficulty continues from there. Otherwise Medium is
    /// used, the map is saved over its own file so the game loads the current state, and the game
    /// starts in editor mode.
    /// </summary>
    public void Command_TestLevel() {
        if (ValidateLevel() == false) {
            return;
        }

        if(string.IsNullOrEmpty(currentMapFileName)) {
            MessageBox.ShowMessage("Save Map", "Please save map before playing!", null);
            return;
        }

        if(Input.GetKey(KeyCode.LeftShift)) {
            playtestWindow.Show();
            return;
        }

        LiveData.SetDifficulty(Difficulty.Medium);
        SaveMap(currentMapFileName, false);

        GameUtil.CheckForUserTileset(false);
        GameUtil.LoadGame_Editor(currentMapFileName);
    }

    /// <summary>
    /// Toggles the global shader integer _CleanRender between 1 and 0; shaders that read it decide
    /// what changes.
    /// </summary>
    public void Command_ToggleCleanMode() {
        cleanView = !cleanView;

        Shader.SetGlobalInt("_CleanRender", cleanView ? 1 : 0);
    }

    /// <summary>
    /// Receives a Difficulty value as an int and casts it directly, then saves over the current
    /// file and starts the game as Command_TestLevel does.
    /// </summary>
    public void TestLevelDifficulty(int difficulty) {
        LiveData.SetDifficulty((Difficulty)difficulty);

        playtestWindow.Hide();

        SaveMap(currentMapFileName, false);
        GameUtil.LoadGame_Editor(currentMapFileName);
    }

    #endregion //Commands

    /// <summary>
    /// Any type other than down, over and hold falls back to the normal cursor. The hotspot is the
    /// texture's top-left corner.
    /// </summary>
    public void SetCursor(CursorType type) {
        Texture2D cursor = cursorNormal;
        switch (type) {
            case CursorType.down: cursor = cursorDown; break;
            case CursorType.over: cursor = cursorOver; break;
            case CursorType.hold: cursor = cursorHold; break;
        }

        Cursor.SetCursor(cursor, Vector2.zero, CursorMode.Auto);
    }

    /// <summary>
    /// The id label is shown only in navigation mode, where hovering sets it.
    /// </summary>
    public static void SetEditMode(EditMode newEditMode) {
        instance.SetNewEditMode(newEditMode);
        instance.lblID.gameObject.SetActive(newEditMode == EditMode.navigation);
    }

    public static EditMode GetEditMode() {
        return instance.editMode;
    }

    /// <summary>
    /// Besides storing the kind, resets the fence and edge shapes to match it. Ceiling containers
    /// on all layers stay visible only while the plain ceiling kind is chosen; half and quarter
    /// ceilings hide them like every other kind.
    /// </summary>
    public static void SetBlockType(BlockType newBlockType) {
        if (EditorUtil.IsFenceBlockType(newBlockType) ) {
            instance.fenceType = (newBlockType == BlockType.fence) ? FenceType.flat : FenceType.corner; // reset not to make confusion
        }

        if(EditorUtil.IsEdgeBlockType(newBlockType)) {
            instance.edgeType = FenceType.flat;

            if(newBlockType == BlockType.edgeCorner) {
                instance.edgeType = FenceType.corner;
            }

            if (newBlockType == BlockType.edgeU) {
                instance.edgeType = FenceType.u;
            }
        }

        foreach (var layer in instance.levelLayers) {
            layer.containers.ceiling.gameObject.SetActive(newBlockType == BlockType.ceiling);
        }

        instance.SetNewBlockType(newBlockType);
    }

    public static BlockType GetBlockType() {
        return instance.blockType;
    }

    /// <summary>
    /// Turns a panel click into the pointer's template. The entity bank gives the editor prefab for
    /// the index, and the remembered parameters reset to 0. A missing prefab leaves the pointer
    /// unchanged.
    /// </summary>
    public static void OnListItemObjectSelected(EditorGameObjectType type, int selectionId) {
        GameObject prefab = null;

        if (type == EditorGameObjectType.decorations) {
            prefab = Game.Defines.entitiesBank.GetDecorFromIndex(selectionId).prefabEditor;

        }else if (type == EditorGameObjectType.actors) {
            prefab = Game.Defines.entitiesBank.GetActorFromIndex(selectionId).prefabEditor;

        } else if (type == EditorGameObjectType.pickups) {
            prefab = Game.Defines.entitiesBank.GetPickupFromIndex(selectionId).prefabEditor;

        } else if (type == EditorGameObjectType.enemies) {
            prefab = Game.Defines.entitiesBank.GetCreatureFromIndex(selectionId).prefabEditor;

        }

        if (prefab == null) {
            return;
        }

        instance.currentParameter1 = 0;
        instance.currentParameter2 = 0;
        instance.currentParameter3 = 0;

        instance.placementPointer.SetObjectTemplate( prefab );
    }

    /// <summary>
    /// Steps the active layer up; at index 6 it stays.
    /// </summary>
    public void MoveLayerUp() {
        if(activeLayer.index >= 6) {
            return;
        }

        int targetLayerId = activeLayer.index + 1;
        SelectLayer( targetLayerId );
    }

    /// <summary>
    /// Steps the active layer down; at index 0 it stays.
    /// </summary>
    public void MoveLayerDown() {
        if(activeLayer.index <= 0) {
            return;
        }

        int targetLayerId = activeLayer.index - 1;
        SelectLayer(targetLayerId);
    }

    public void MoveToGroundLayer() {
        SelectLayer(groundLayerId);
    }

    bool AllowLayerSwitchOnEditMode(EditMode mode) {
        return true;
    }

    bool AllowObjectPanel(EditMode mode) {
        if(mode == EditMode.objects || mode == EditMode.doodads || mode == EditMode.enemies || mode == EditMode.pickups) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Makes a layer active. The id is clamped to 0..6 and the grid is given the height id - 3, so
    /// id 5 puts the grid at 2.
    /// </summary>
    public void SelectLayer(int layerId) {
        // not allowed on pickups,enemies,editor
        if(layerId != GroundLayerIndex && AllowLayerSwitchOnEditMode(editMode) == false) {
            return;
        }

        layerId = Mathf.Clamp(layerId, 0, 6);
        activeLayer = levelLayers[layerId];

        placementPointer.grid.SetLayer(layerId - 3);
        editorUI.SelectLayerMarker(layerId);
    }

    /// <summary>
    /// Locking jumps to the ground layer; the layer bar buttons are enabled only when unlocked.
    /// </summary>
    void LockToGroundLayer(bool lockLayers) {
        if(lockLayers) {
            SelectLayer(GroundLayerIndex);
        }

        layersBar.EnableButtons(!lockLayers);
    }

    /// <summary>
    /// Clears the map first, even if reading then fails. The path is the adventure folder, the name
    /// and the map extension. The name and saved state change only on success, while the level name
    /// label is refreshed either way.
    /// </summary>
    public static bool LoadMap(string mapName, bool temporary = false) {
        instance.ClearMap();

        string fullPath = ActiveAdventure.path + "/" + mapName + "." + GameDefines.mapExtension;
        bool res = instance._LoadMap(fullPath);

        if (res) {
            instance.currentMapFileName = mapName;

            SetUnsavedChanges(false);
        }

        UpdateLevelName();

        return res;
    }

    /// <summary>
    /// After a successful write the map becomes current and saved. A file name the adventure does
    /// not yet list is added to its unused maps and counted.
    /// </summary>
    public static bool SaveMap(string mapName, bool temporary = false) {
        string fullPath = ActiveAdventure.path + "/" + mapName + "." + GameDefines.mapExtension;
        bool res = instance._SaveMap(fullPath);

        if (res) {
            instance.currentMapFileName = mapName;

            SetUnsavedChanges(false);

            string newMapFileName = mapName + "." + GameDefines.mapExtension;
            if(ActiveAdventure.ContainsMap(newMapFileName) == false) {
                ActiveAdventure.mapsFilesUnused.Add(newMapFileName);
                ActiveAdventure.mapsCountAll++;
            }
        }

        return res;
    }

    /// <summary>
    /// Destroys everything placed and resets per-map state: minimap, name, id pool, link
    /// connectors, blocks on all layers, the four object lists, selection markers and level
    /// settings. Finally it marks the map as saved.
    /// </summary>
    public void ClearMap() {
        minimap.Clear();

        currentMapFileName = "";
        idPool.Reset();

        foreach (var connector in lineConnectors) {
            if(connector != null) {
                Object.Destroy(connector.gameObject);
            }
        }
        lineConnectors.Clear();

        // Blocks are destroyed through GameWall.Destroy before each layer's lists are emptied.
        foreach (var layer in levelLayers) {
            foreach (var item in layer.ceilings) {
                item.Destroy();
            }

            foreach (var item in layer.floors) {
                item.Destroy();
            }

            foreach (var item in layer.walls) {
                item.Destroy();
            }

            foreach (var item in layer.fences) {
                item.Destroy();
            }

            foreach (var item in layer.fences) {
                item.Destroy();
            }

            foreach (var item in layer.water) {
                item.Destroy();
            }

            foreach(var item in layer.edges) {
                item.Destroy();
            }

            layer.ceilings.Clear();
            layer.floors.Clear();
            layer.walls.Clear();
            layer.fences.Clear();
            layer.water.Clear();
            layer.edges.Clear();
        }

        // Decors
        for (int i = 0; i < listDecor.Count; i++) {
            EditorDecor decor = listDecor[i];
            Destroy(decor.gameObject);
        }

        // Actors
        for (int i = 0; i < listActors.Count; i++) {
            EditorActor decor = listActors[i];
            Destroy(decor.gameObject);
        }

        // Enemies
        for (int i = 0; i < listEnemies.Count; i++) {
            EditorEnemy decor = listEnemies[i];
            Destroy(decor.gameObject);
        }

        // Pickups
        for (int i = 0; i < listPickups.Count; i++) {
            EditorPickup decor = listPickups[i];
            Destroy(decor.gameObject);
        }

        // The lists are emptied only after all four destroy loops, so no list shrinks while it is
        // being walked.
        listDecor.Clear();
        listActors.Clear();
        listEnemies.Clear();
        listPickups.Clear();

        objectSelectorHover.DeselectObject();
        objectSelector.DeselectObject();

        levelSettings.Clear();

        UpdateLevelName();
        SetUnsavedChanges(false);
    }

    /// <summary>
    /// The single place that changes the saved state; the save button's notification mirrors it.
    /// </summary>
    public static void SetUnsavedChanges(bool set) {
        instance.unsavedChanges = set;
        instance.buttonSave.SetNotification(set);
    }

    /// <summary>
    /// True when any editor window reports Visible or the object panel search is active; Update
    /// stops its mode handling in that case.
    /// </summary>
    public static bool AnyWindowOpened() {
        foreach (var item in instance.windows) {
            if(item.Visible) {
                return true;
            }
        }

        if (EditorObjectPanel.SearchActive == true) {
            return true;
        }
        return false;
    }

    public static void ShowScreenMessage(string message, float duration, Notification.Type type = Notification.Type.message) {
        instance.editorUI.ShowScreenMessage(message, duration, type);
    }

    /// <summary>
    /// Flips a whole layer's visibility, taking the new state from the walls container and applying
    /// it to all six. If SetBlockType had hidden the ceilings while the walls were shown, one call
    /// hides both and the next shows both.
    /// </summary>
    public static void ToggleLayer(int layerIndex) {
        bool set = !instance.layerContainers[layerIndex].wall.gameObject.activeSelf;

        instance.layerContainers[layerIndex].wall.gameObject.SetActive(set);
        instance.layerContainers[layerIndex].floor.gameObject.SetActive(set);
        instance.layerContainers[layerIndex].fence.gameObject.SetActive(set);
        instance.layerContainers[layerIndex].ceiling.gameObject.SetActive(set);
        instance.layerContainers[layerIndex].water.gameObject.SetActive(set);
        instance.layerContainers[layerIndex].edge.gameObject.SetActive(set);
    }

    /// <summary>
    /// Spawns a link connector under nodeLineConnectors, which the actors view toggle hides
    /// together with actors, and records it for ClearMap.
    /// </summary>
    public static EditorLineConnector GetLineConnector() {
        var result = Instantiate(instance.lineConnection, instance.nodeLineConnectors).GetComponent<EditorLineConnector>();
        instance.lineConnectors.Add(result);

        return result;
    }

    public void SetSettings(MapHeader header) {
        levelSettings.SetSettings(header);
    }

    public void GetSettings(MapHeader header) {
        levelSettings.GetSettings(header);
    }

    /// <summary>
    /// True while cameras[1] is active; texturing then uses C instead of right-click for the
    /// eyedropper.
    /// </summary>
    public static bool FirstPersonMode() {
        return instance.cameras[1].gameObject.activeSelf;
    }

    /// <summary>
    /// Activates the camera after the active one and deactivates the current one. With two cameras,
    /// 0 active turns on 1, placed 3 units above the pointer; 1 active wraps back to 0, which keeps
    /// its position.
    /// </summary>
    void ToggleCamera() {
        for (int i = 0; i < cameras.Length; i++) {
            if(cameras[i].gameObject.activeSelf) {
                if(i == cameras.Length-1) {
                    cameras[0].gameObject.SetActive(true);
                } else {
                    cameras[i + 1].gameObject.SetActive(true);
                    cameras[i+1].transform.position = placementPointer.transform.position + Vector3.up * 3f;
                }

                cameras[i].gameObject.SetActive(false);
                return;
            }
        }
    }

    public static void UpdateLevelName() {
        instance.lblLevelName.text = (instance.levelSettings.LevelName);

    }

    /// <summary>
    /// Object kinds without a filter are always selectable.
    /// </summary>
    public static bool CanSelectType(EditorGameObjectType type) {
        switch (type) {
            case EditorGameObjectType.actors: return CanSelectActor;
            case EditorGameObjectType.decorations: return CanSelectDecor;
            case EditorGameObjectType.enemies: return CanSelectCreature;
            case EditorGameObjectType.pickups: return CanSelectPickup;
        }

        return true;
    }

    public static GameObject DifficultyLabelPrefab { get => instance.difficultyLabel; }

    /// <summary>
    /// Loads cover.png from the adventure folder into the cached texture, creating a 2 x 2 texture
    /// the first time; Texture2D.LoadImage resizes it to the image. Without the file, the previous
    /// cover stays.
    /// </summary>
    public static void SetAdventureCoverTexture(string path) {
        path = path + "/cover.png";

        if (File.Exists(path)) {
            var bytes = File.ReadAllBytes(path);

            var texture = instance.activeAdventureCover == null ? new Texture2D(2, 2) : instance.activeAdventureCover;

            texture.LoadImage(bytes);

            instance.activeAdventureCover = texture;
        }
    }

    /// <summary>
    /// Opens the load browser and refreshes the atlas preview from the tileset material.
    /// </summary>
    internal static void ShowLoadMap() {
        instance.Command_OpenMap();
        instance.atlasTileset.texture = Game.Defines.materialTileset.mainTexture;
    }

    void SetEdgeType(FenceType type) {
        edgeType = type;
        placementPointer.SetEdgeType(type);
    }

    void SetFloorType(FloorType type) {
        floorType = type;
        placementPointer.SetFloorType(type);
    }

    void SetCeilingType(FloorType type) {
        ceilingType = type;
        placementPointer.SetCeilingType(type);
    }

    void SetFenceType(FenceType type) {
        fenceType = type;
        placementPointer.SetEdgeType(type);
    }

    /// <summary>
    /// Logs every pair of objects with valid ids that share an id, across actors, decor, pickups
    /// and enemies. Each clash is logged twice, once per order of the pair, and nothing is changed.
    /// </summary>
    public void ValidateIDs() {
        List<EditorGameObject> gameObjects = new List<EditorGameObject>();

        foreach (var item in listActors) {
            gameObjects.Add(item);
        }

        foreach (var item in listDecor) {
            gameObjects.Add(item);
        }

        foreach (var item in listPickups) {
            gameObjects.Add(item);
        }

        foreach (var item in listEnemies) {
            gameObjects.Add(item);
        }

        for (int i = 0; i < gameObjects.Count; i++) {
            if(gameObjects[i].ValidID == false) {
                continue;
            }

            for (int j = 0; j < gameObjects.Count; j++) {
                if (gameObjects[j].ValidID == false) {
                    continue;
                }

                if (i == j) {
                    continue;
                }

                if (gameObjects[i].UniqueId == gameObjects[j].UniqueId) {
                    Debug.Log("Duplicate ID - " + gameObjects[i].UniqueId + " - " + gameObjects[i].name + "<>" + gameObjects[j].name);
                }
            }
        }
    }

    /// <summary>
    /// Current theme, applied by SetTheme and stored by OnThemeToggle under the editortheme key.
    /// </summary>
    bool darkTheme = false;
    public void OnThemeToggle() {
        SetTheme(!darkTheme);

        PlayerPrefs.SetInt("editortheme", darkTheme ? 1 : 0);
    }

    /// <summary>
    /// Tints the theme button and sets the background colour of every camera found on or below each
    /// cameras entry.
    /// </summary>
    void SetTheme(bool dark) {
        darkTheme = dark;

        buttonTheme.color = dark ? new Color(0.5254902f, 0.8431373f, 1.0f) : new Color(0.7f, 0.7f, 0.7f);

        foreach (var cameraTransform in cameras) {
            Camera camera = cameraTransform.GetComponent<Camera>();
            if(camera == null) {
                camera = cameraTransform.GetComponentInChildren<Camera>();
            }

            if(camera) {
                camera.backgroundColor = darkTheme ? themeCamBcgDark : themeCamBcgLight;
            }
        }
    }

    /// <summary>
    /// Moves what lies inside the last fill area so its corner lands at the pointer, shifting only
    /// x and z. An area at (2, 0, 3) with the pointer at (7, 0, 3) gives delta (5, 0, 0). Blocks
    /// found on all seven layers move, and objects move only when strictly inside the area.
    /// </summary>
    void MoveSelectedAreaToPointerPos() {
        var fillArea = PlacementPointer.LastFillArea;
        Vector3 delta = Vector3.zero;
        delta.x = placementPointer.Position.x - fillArea.position.x;
        delta.z = placementPointer.Position.z - fillArea.position.z;

        for (int l = 0; l < 7; l++) {
            for (int x = 0; x < Mathf.Abs(fillArea.size.x); x++) {
                for (int y = 0; y < Mathf.Abs(fillArea.size.y); y++) {
                    var vPos = Vector3Int.zero;
                    vPos.x = x * (int)Mathf.Sign(fillArea.size.x);
                    vPos.z = y * (int)Mathf.Sign(fillArea.size.y);

                    var tilePos = Vector3Int.RoundToInt(fillArea.position) + vPos;
                    tilePos.y = (-3 + l);

                    for (int i = 0; i < 14; i++) {
                        BlockType type = (BlockType)i;
                        var block = levelLayers[l].GetBlockOnPosition(tilePos, type);
                        if (block == null) {
                            continue;
                        }
                        block.transform.position += delta;
                    }
                }
            }
        }

        Vector3 min, max;
        min = fillArea.position;
        max = fillArea.position + new Vector3(fillArea.size.x, 0, fillArea.size.y);

        for (int i = 0; i < listDecor.Count; i++) {
            var decor = listDecor[i];
            Vector3 pos = decor.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                decor.transform.position += delta;
            }
        }

        for (int i = 0; i < listActors.Count; i++) {
            var actor = listActors[i];
            Vector3 pos = actor.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                actor.transform.position += delta;
            }
        }

        for (int i = 0; i < listPickups.Count; i++) {
            var pickup = listPickups[i];
            Vector3 pos = pickup.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                pickup.transform.position += delta;


            }
        }

        for (int i = 0; i < listEnemies.Count; i++) {
            var enemy = listEnemies[i];
            Vector3 pos = enemy.transform.position;
            if (pos.x > min.x && pos.x < max.x && pos.z > min.z && pos.z < max.z) {
                enemy.transform.position += delta;
            }
        }
    }

    /// <summary>
    /// Writes the map as text: the marker line "w", the header line, then SmData. FileMode.Create
    /// replaces an existing file. Tiles are grouped per layer index as floors, ceilings, fences,
    /// edges, walls and water; walls are written with type 0, water with GameWall.Type.water, and
    /// the rest with their own type. IO errors from the FileStream constructor reach the caller as
    /// exceptions.
    /// </summary>
    bool _SaveMap(string path) {
        FileStream fs = new FileStream(path, FileMode.Create);
        if (fs == null)
            return false;

        StreamWriter lvlWriter = new StreamWriter(fs);

        SmData sm = new SmData();

        MapHeader header = new MapHeader();
        header.mapFormat = MAP_FORMAT_VERSION;
        levelSettings.GetSettings(header);

        lvlWriter.WriteLine("w");
        lvlWriter.WriteLine(header.ToSaveString());

        int layerId = 0;
        foreach (LevelLayer layer in levelLayers) {
            sm.tiles[layerId] = new List<SaveWallData>();

            foreach (GameWall t in layer.floors) {
                // Rotation is saved as the root's quarter turns, so 180 degrees gives 2.
                byte rot = (byte)Mathf.RoundToInt(t.transform.parent.localRotation.eulerAngles.y / 90);
                sm.tiles[layerId].Add(new SaveWallData((int)t.type, t.ShadeValue, t.TilePos, t.SaveSideTiles, rot));
            }

            foreach (GameWall t in layer.ceilings) {
                byte rot = (byte)Mathf.RoundToInt(t.transform.parent.localRotation.eulerAngles.y / 90);
                sm.tiles[layerId].Add(new SaveWallData((int)t.type, t.ShadeValue, t.TilePos, t.SaveSideTiles, rot));
            }

            foreach (GameWall t in layer.fences) {
                byte rot = (byte)Mathf.RoundToInt(t.transform.parent.localRotation.eulerAngles.y / 90);
                sm.tiles[layerId].Add(new SaveWallData((int)t.type, t.ShadeValue, t.TilePos, t.SaveSideTiles, rot));
            }

            foreach (GameWall t in layer.edges) {
                byte rot = (byte)Mathf.RoundToInt(t.transform.parent.localRotation.eulerAngles.y / 90);
                sm.tiles[layerId].Add(new SaveWallData((int)t.type, t.ShadeValue, t.TilePos, t.SaveSideTiles, rot));
            }

            foreach (GameWall t in layer.walls) {
                byte rot = (byte)Mathf.RoundToInt(t.transform.parent.localRotation.eulerAngles.y / 90);
                sm.tiles[layerId].Add(new SaveWallData(0, t.ShadeValue, t.TilePos, t.SaveSideTiles, rot));
            }

            foreach (GameWall t in layer.water) {
                byte rot = (byte)Mathf.RoundToInt(t.transform.parent.localRotation.eulerAngles.y / 90);
                sm.tiles[layerId].Add(new SaveWallData((int)GameWall.Type.water, t.ShadeValue, t.TilePos, t.SaveSideTiles, rot));
            }

            layerId++;
        }

        // SAVE DECORATIONS AND CONTAINERS
        foreach (EditorDecor decor in listDecor) {
            sm.decor.Add(new SmDecor(decor.info.uid, decor.UniqueId, decor.RotationStep, decor.transform.position, decor.Parameter));

            // A container record is written only for decor whose container holds items. It is
            // keyed by the decor's UniqueId, which the decor record also carries, and the loaders
            // match the two again.
            if (decor.container != null && decor.container.items.Count > 0) {
                SmContainer container = new SmContainer(decor.UniqueId);

                foreach (var item in decor.container.items) {
                    container.cids.Add(item.uid);
                }

                sm.containers.Add(container);
            }
        }

        // SAVE PICKUPS
        foreach (EditorPickup pickup in listPickups) {
            // Pickups get ids only here, when they lack a valid one, so every saved pickup carries
            // an id.
            if(pickup.ValidID == false) {
                pickup.SetUniqueId(GetUniqueEntityId());
            }

            sm.pickups.Add(new SmLoot(pickup.info.uid, pickup.UniqueId,  pickup.transform.position, (int)pickup.DifficultyLevel));
        }

        // SAVE ACTORS
        foreach (EditorActor actor in listActors) {
            string uniqueID = actor.UniqueId;

            sm.actors.Add(new SmActor(
                    actor.info.uid,
                    uniqueID,
                    actor.RotationStep,
                    actor.transform.position,
                    actor.GetTargetIds(),
                    actor.Parameter1,
                    actor.Parameter2,
                    actor.Parameter3,
                    actor.Message,
                    actor.DifficultyLevel
                    ));
        }

        // SAVE ENEMIES
        foreach (EditorEnemy enemy in listEnemies) {
            SmEnemy e = new SmEnemy(enemy.info.uid, enemy.RotationStep, enemy.transform.position, enemy.UniqueId, (int)enemy.DifficultyLevel);

            e.SetParameter(enemy.Parameter);

            sm.enemies.Add(e);
        }

        // SmData writes its own sections; both writers are closed afterwards, which flushes the
        // text.
        sm.WriteToFile(lvlWriter);

        lvlWriter.Close();
        fs.Close();

        ShowScreenMessage("Map succesfully saved!", 2.0f, Notification.Type.message);

        return true;
    }

    /// <summary>
    /// Reads the first line to tell formats apart. A file starting with w is the text format and
    /// continues from its second line. Anything else is rewound to byte 0 and read with
    /// BinaryFormatter through MapFileBinder, header first.
    /// </summary>
    bool _LoadMap(string path) {
        FileStream fs = new FileStream(path, FileMode.Open);
        if (fs == null)
            return false;

        bool result = false;

        StreamReader lvlReader = new StreamReader(fs);

        string metaLine = lvlReader.ReadLine();
        bool saveLoader = (metaLine[0] == 'w');

        if (saveLoader == true) {
            result = _LoadMap(lvlReader);

            lvlReader.Close();
        } else {
            fs.Position = 0;
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new MapFileBinder();
            MapHeader header = bf.Deserialize(fs) as MapHeader;

            levelSettings.SetSettings(header);

            // Binary maps pick their reader by header.mapFormat: 0 means the SaveMapData layout,
            // any other value the SmData layout.
            if (header.mapFormat == 0) {
                result = _LoadMapOld(bf, fs, header);
            }else {
                result = _LoadMapBinary(bf, fs, header);
            }

        }

        // Whatever the format, decor that needs an id but holds none, or "0", gets a fresh one
        // from the pool.
        foreach (var decor in instance.listDecor) {
            if (decor.info.hasUniqueId) {
                if (string.IsNullOrEmpty(decor.UniqueId) || decor.UniqueId == "0") {
                    decor.SetUniqueId(idPool.GetId());
                }
            }
        }

        fs.Close();

        return result;
    }

    /// <summary>
    /// Text reader. The caller already consumed the first line, so after ReadToEnd and splitting on
    /// newlines, element 0 is the header and SmData parses from element 1.
    /// </summary>
    bool _LoadMap(StreamReader stream) {
        string metadataString = stream.ReadToEnd();
        string[] strings = metadataString.Split('\n');

        string m = strings[0];
        MapHeader header = new MapHeader();
        header.FromSaveString(m);

        levelSettings.SetSettings(header);

        SmData sm = new SmData();
        sm.GenerateFromFileStream(strings, 1);

        sm.Check();

        Vector3Int offset = Vector3Int.zero;

        for (int layer = 0; layer < sm.tiles.Length; layer++) {
            // PlaceBlock below tests free spots against activeLayer, so activeLayer is pointed at
            // the layer being filled.
            activeLayer = levelLayers[layer];

            GameWall lastWall = null;

            foreach (var tile in sm.tiles[layer]) {
                Vector3Int flatPosition = tile.pos.ToVector3Int() + offset;
                // Height comes from the layer index, not the file: layer 0 becomes y -3.
                flatPosition.y = (0 + layer) - 3;

                if (tile.type == (int)GameWall.Type.wall) {
                    // Animation is off while loading. The saved quarter turns replace the rotation
                    // PlaceBlock took from the pointer, so rot 3 gives 270 degrees.
                    lastWall = PlaceBlock(flatPosition, shapeWall, BlockType.wall, layerContainers[layer].wall, ref levelLayers[layer].walls, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (EditorUtil.IsFloorWallType((GameWall.Type)tile.type)) {
                    lastWall = PlaceBlock(flatPosition, GetFloorShape((GameWall.Type)tile.type), EditorUtil.WallTypeToBlockType((GameWall.Type)tile.type), layerContainers[layer].floor, ref levelLayers[layer].floors, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (EditorUtil.IsCeilingWallType((GameWall.Type)tile.type)) {
                    lastWall = PlaceBlock(flatPosition, GetCeilingShape((GameWall.Type)tile.type), EditorUtil.WallTypeToBlockType((GameWall.Type)tile.type), layerContainers[layer].ceiling, ref levelLayers[layer].ceilings, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.fence) {
                    lastWall = PlaceBlock(flatPosition, shapeFence, BlockType.fence, layerContainers[layer].fence, ref levelLayers[layer].fences, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.fenceCorner) {
                    lastWall = PlaceBlock(flatPosition, shapeFenceCorner, BlockType.fenceCorner, layerContainers[layer].fence, ref levelLayers[layer].fences, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.water) {
                    lastWall = PlaceBlock(flatPosition, shapeWater, BlockType.liquid, layerContainers[layer].water, ref levelLayers[layer].water, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (EditorUtil.IsEdgeWallType((GameWall.Type)tile.type)) {
                    lastWall = PlaceBlock(flatPosition, GetEdgeShape((GameWall.Type)tile.type), EditorUtil.WallTypeToBlockType((GameWall.Type)tile.type), layerContainers[layer].edge, ref levelLayers[layer].edges, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                }

                // The saved shade goes into the vertex colour, and each saved side index gets its
                // tile.
                if (lastWall)
                {
                    lastWall.SetVertexColor(tile.parameter);
                }

                if (tile.sides != null) {
                    for (int i = 0; i < tile.sides.Count; i++) {
                        lastWall.SetTile(tile.sides[i], i);
                    }
                }
            }
        }

        foreach (var item in sm.decor) {
            // Decor types missing from the entity bank are skipped. A type with replaceInfo is
            // swapped for its replacement, and the saved parameter is overridden with
            // replaceTargetParam.
            DecorInfo decorType = Game.Defines.entitiesBank.GetDecorFromTypeId(item.tid);

            if (decorType == null) {
                continue; // not found
            }

            if (decorType.replaceInfo) {
                item.p = (byte)decorType.replaceTargetParam;
                decorType = decorType.replaceInfo;
            }

            GameObject decor = Instantiate(decorType.prefabEditor, containers.decor);
            decor.transform.position = item.pos.ToVector3Detail() + offset;
            EditorDecor editorDecoration = decor.GetComponent<EditorDecor>();

            editorDecoration.SetParam(item.p);
            editorDecoration.SetRotation(item.rot);
            listDecor.Add(editorDecoration);

            if (decorType.hasUniqueId) {
                RemoveUniqueId(editorDecoration.UniqueId);
            }

            // Containers are matched by id: every container record whose tid equals the saved
            // decor uid adds its pickup types to this decor's container.
            if (sm.containers != null && editorDecoration.container != null) {
                foreach (var cItem in sm.containers) {
                    if (cItem.tid == item.uid) {
                        foreach (var ciItem in cItem.cids) {
                            editorDecoration.container.items.Add(Game.Defines.entitiesBank.GetPickupFromTypeId(ciItem));
                        }
                    }
                }
            }
        }

        foreach (var item in sm.pickups) {
            PickupInfo pickupInfo = Game.Defines.entitiesBank.GetPickupFromTypeId(item.tid);

            GameObject pickup = Instantiate(pickupInfo.prefabEditor, containers.pickups);
            pickup.transform.position = item.pos.ToVector3Detail() + offset;
            var editorPickup = pickup.GetComponent<EditorPickup>();
            editorPickup.SetDifficulty((Difficulty)item.dif);

            listPickups.Add(editorPickup);
        }

        // Actor links are resolved only after all actors and enemies exist, since a target may
        // appear later in the file. Each actor's raw target id list is kept here until then.
        List<SmLoadActorRef> loadActors = new List<SmLoadActorRef>();

        foreach (var item in sm.actors) {
            ActorInfo actorType = Game.Defines.entitiesBank.GetActorFromTypeId(item.tid);

            GameObject actor = Instantiate(actorType.prefabEditor, containers.objects);
            actor.transform.position = item.pos.ToVector3Detail() + offset;

            var editorActor = actor.GetComponent<EditorActor>();
            editorActor.SetUniqueId(item.uid);
            editorActor.SetRotation(item.rot);
            editorActor.SetParameter1(item.p1);
            editorActor.SetParameter2(item.p2);
            editorActor.SetParameter3(item.p3);
            editorActor.SetTextValue(item.val);
            editorActor.SetDifficulty((Difficulty)item.d);
            // Loaded ids are removed from the pool so later placements cannot reuse them.
            RemoveUniqueId(item.uid);

            listActors.Add(editorActor);

            // The camera starts at the player start when the map has one.
            if (actorType == Game.Defines.entitiesBank.special.playerStart) {
                editorCamera.SetPosition(actor.transform.position);
            }

            SmLoadActorRef smActor = new SmLoadActorRef();
            smActor.actor = editorActor;
            smActor.tids = item.tgs;

            loadActors.Add(smActor);
        }

        foreach (var item in sm.enemies) {
            CreatureInfo creatureType = Game.Defines.entitiesBank.GetCreatureFromInfo(item.tid);
            if (creatureType == null) {
                continue; // not found
            }

            GameObject enemy = Instantiate(creatureType.prefabEditor, containers.enemies);
            enemy.transform.position = item.pos.ToVector3Detail() + offset;
            EditorEnemy editorEnemy = enemy.GetComponent<EditorEnemy>();
            editorEnemy.SetRotation(item.rot);
            editorEnemy.SetUniqueId(item.uid);
            // An enemy id of "0" is logged; the later pass reissues ids for enemies whose ValidID
            // is false.
            if (item.uid == "0")
                Debug.LogWarning("Invalid enemy ID - " + item.uid);

            editorEnemy.SetDifficulty((Difficulty)item.dif);

            RemoveUniqueId(item.uid);

            editorEnemy.SetParameter(item.param);

            listEnemies.Add(editorEnemy);
        }

        // Target lists hold actor ids first, then the marker "-100", then enemy ids. ["12", "15",
        // "-100", "40"] links actors 12 and 15 and enemy 40. Ids with no matching object are
        // dropped.
        foreach (var item in loadActors) {
            if (item.tids != null) {
                bool lookingForEnemies = false;
                for (int i = 0; i < item.tids.Count; i++) {
                    var target = item.tids[i];
                    if (target == "-100") {
                        lookingForEnemies = true;
                        continue;
                    }

                    if (lookingForEnemies == false) {
                        foreach (var refActor in loadActors) {
                            if (refActor.actor.UniqueId == target) {
                                item.actor.SetTarget(refActor.actor);
                                break;
                            }
                        }
                    } else {
                        foreach (var enemy in listEnemies) {
                            if (enemy.UniqueId == target) {

                                item.actor.SetTarget(enemy);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Fresh ids are issued only after every loaded id has been removed from the pool, so they
        // cannot collide with ids still in the map.
        foreach (var actor in listActors) {
            if (actor.ValidID == false) {
                actor.SetUniqueId(GetUniqueEntityId());
            }
        }


        foreach (var enemy in listEnemies) {
            if (enemy.ValidID == false) {
                enemy.SetUniqueId(GetUniqueEntityId());
            }
        }

        foreach (var decor in listDecor) {
            if (decor.info.hasUniqueId && decor.ValidID == false) {
                decor.SetUniqueId(GetUniqueEntityId());
            }
        }

        // Loading leaves activeLayer on the last layer filled, so the ground layer is selected
        // again.
        SelectLayer(groundLayerId);
        ShowScreenMessage("Map loaded!", 2.0f, Notification.Type.message);

        // The header's ambient becomes the level default, and the minimap is drawn once for the
        // whole map.
        ambientSetter.SetLevelDefaultAmbient(header.ambientId);
        minimap.ApplyPixels();

        return true;
    }

    /// <summary>
    /// Reader for the oldest binary layout, SaveMapData. It mirrors the text reader with three
    /// differences: ids are numeric and turned into strings, only full floors and ceilings are
    /// recognised, and enemies with an id of 0 or below get a fresh pool id.
    /// </summary>
    bool _LoadMapOld(BinaryFormatter formatter, FileStream fs, MapHeader header) {
        SaveMapData sm = formatter.Deserialize(fs) as SaveMapData;

        sm.Check();

        Vector3Int offset = Vector3Int.zero;

        for (int layer = 0; layer < sm.tiles.Length; layer++) {
            activeLayer = levelLayers[layer];

            GameWall lastWall = null;

            foreach (var tile in sm.tiles[layer]) {
                Vector3Int flatPosition = tile.pos.ToVector3Int() + offset;
                flatPosition.y = (0 + layer) - 3;

                if (tile.type == (int)GameWall.Type.wall) {
                    lastWall = PlaceBlock(flatPosition, shapeWall, BlockType.wall, layerContainers[layer].wall, ref levelLayers[layer].walls, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.floor) {
                    lastWall = PlaceBlock(flatPosition, shapeFloor, BlockType.floor, layerContainers[layer].floor, ref levelLayers[layer].floors, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.ceiling) {
                    lastWall = PlaceBlock(flatPosition, shapeCeiling, BlockType.ceiling, layerContainers[layer].ceiling, ref levelLayers[layer].ceilings, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.fence) {
                    lastWall = PlaceBlock(flatPosition, shapeFence, BlockType.fence, layerContainers[layer].fence, ref levelLayers[layer].fences, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.fenceCorner) {
                    lastWall = PlaceBlock(flatPosition, shapeFenceCorner, BlockType.fenceCorner, layerContainers[layer].fence, ref levelLayers[layer].fences, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.water) {
                    lastWall = PlaceBlock(flatPosition, shapeWater, BlockType.liquid, layerContainers[layer].water, ref levelLayers[layer].water, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (EditorUtil.IsEdgeWallType((GameWall.Type)tile.type)) {
                    lastWall = PlaceBlock(flatPosition, GetEdgeShape((GameWall.Type)tile.type), EditorUtil.WallTypeToBlockType((GameWall.Type)tile.type), layerContainers[layer].edge, ref levelLayers[layer].edges, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                }

                if (lastWall)
                {
                    lastWall.SetVertexColor(tile.parameter);
                }

                if (tile.sides != null) {
                    for (int i = 0; i < tile.sides.Count; i++) {
                        lastWall.SetTile(tile.sides[i], i);
                    }
                }
            }
        }

        foreach (var item in sm.decor) {
            DecorInfo decorType = Game.Defines.entitiesBank.GetDecorFromTypeId(item.tid);

            if (decorType == null) {
                continue; // not found
            }

            if (decorType.replaceInfo) {
                item.p = (byte)decorType.replaceTargetParam;
                decorType = decorType.replaceInfo;
            }

            GameObject decor = Instantiate(decorType.prefabEditor, containers.decor);
            decor.transform.position = item.pos.ToVector3Detail() + offset;
            EditorDecor editorDecoration = decor.GetComponent<EditorDecor>();

            editorDecoration.SetParam(item.p);
            editorDecoration.SetRotation(item.rot);
            listDecor.Add(editorDecoration);

            if (decorType.hasUniqueId) {
                RemoveUniqueId(editorDecoration.UniqueId);
            }

            if (sm.containers != null && editorDecoration.container != null) {
                foreach (var cItem in sm.containers) {
                    if (cItem.tid == item.uid) {
                        foreach (var ciItem in cItem.cids) {
                            editorDecoration.container.items.Add(Game.Defines.entitiesBank.GetPickupFromTypeId(ciItem));
                        }
                    }
                }
            }
        }

        foreach (var item in sm.pickups) {
            PickupInfo pickupInfo = Game.Defines.entitiesBank.GetPickupFromTypeId(item.tid);

            GameObject pickup = Instantiate(pickupInfo.prefabEditor, containers.pickups);
            pickup.transform.position = item.pos.ToVector3Detail() + offset;
            var editorPickup = pickup.GetComponent<EditorPickup>();
            editorPickup.SetDifficulty((Difficulty)item.dif);

            listPickups.Add(editorPickup);
        }

        List<LoadActorRef> loadActors = new List<LoadActorRef>();

        foreach (var item in sm.actors) {
            ActorInfo actorType = Game.Defines.entitiesBank.GetActorFromTypeId(item.tid);

            GameObject actor = Instantiate(actorType.prefabEditor, containers.objects);
            actor.transform.position = item.pos.ToVector3Detail() + offset;

            var editorActor = actor.GetComponent<EditorActor>();
            editorActor.SetUniqueId(item.uid.ToString());
            editorActor.SetRotation(item.rot);
            editorActor.SetParameter1(item.p1);
            editorActor.SetParameter2(item.p2);
            editorActor.SetParameter3(item.p3);
            editorActor.SetTextValue(item.val);
            editorActor.SetDifficulty((Difficulty)item.d);
            RemoveUniqueId(item.uid.ToString());

            listActors.Add(editorActor);

            if (actorType == Game.Defines.entitiesBank.special.playerStart) {
                editorCamera.SetPosition(actor.transform.position);
            }

            LoadActorRef smActor = new LoadActorRef();
            smActor.actor = editorActor;
            smActor.tids = item.tgs;

            loadActors.Add(smActor);
        }

        foreach (var item in sm.enemies) {
            CreatureInfo creatureType = Game.Defines.entitiesBank.GetCreatureFromInfo(item.tid);
            if (creatureType == null) {
                continue; // not found
            }

            GameObject enemy = Instantiate(creatureType.prefabEditor, containers.enemies);
            enemy.transform.position = item.pos.ToVector3Detail() + offset;
            EditorEnemy editorEnemy = enemy.GetComponent<EditorEnemy>();
            editorEnemy.SetRotation(item.rot);

            string newID = "";
            if (item.uid <= 0) {
                newID = idPool.GetId();
            } else {
                newID = item.uid.ToString();
            }

            editorEnemy.SetUniqueId(newID);
            editorEnemy.SetDifficulty((Difficulty)item.dif);

            RemoveUniqueId(editorEnemy.UniqueId);

            listEnemies.Add(editorEnemy);
        }

        foreach (var item in loadActors) {
            if (item.tids != null) {
                bool lookingForEnemies = false;
                for (int i = 0; i < item.tids.Count; i++) {
                    string targetId;

                    var target = item.tids[i];
                    // Numeric target ids are compared as strings, so the -100 marker splits actor
                    // and enemy targets just as in the text format.
                    targetId = target.ToString();

                    if (targetId == "-100") {
                        lookingForEnemies = true;
                        continue;
                    }

                    if (lookingForEnemies == false) {
                        foreach (var refActor in loadActors) {
                            if (refActor.actor.UniqueId == targetId) {
                                item.actor.SetTarget(refActor.actor);
                                break;
                            }
                        }
                    } else {
                        foreach (var enemy in listEnemies) {
                            if (enemy.UniqueId == targetId) {
                                item.actor.SetTarget(enemy);
                                break;
                            }
                        }
                    }
                }
            }
        }

        foreach (var actor in listActors) {
            if (actor.ValidID == false) {
                actor.SetUniqueId(GetUniqueEntityId());
            }
        }

        foreach (var enemy in listEnemies) {
            if (enemy.ValidID == false) {
                enemy.SetUniqueId(GetUniqueEntityId());
            }
        }

        foreach (var decor in listDecor) {
            if (decor.info.hasUniqueId && decor.ValidID == false) {
                decor.SetUniqueId(GetUniqueEntityId());
            }
        }


        SelectLayer(groundLayerId);
        ShowScreenMessage("Map loaded!", 2.0f, Notification.Type.message);

        ambientSetter.SetLevelDefaultAmbient(header.ambientId);
        minimap.ApplyPixels();

        return true;
    }

    /// <summary>
    /// Reader for the SmData binary layout. It follows the text reader, except that floors and
    /// ceilings are recognised only in their full form.
    /// </summary>
    bool _LoadMapBinary(BinaryFormatter formatter, FileStream fs, MapHeader header) {
        SmData sm = formatter.Deserialize(fs) as SmData;

        sm.Check();

        Vector3Int offset = Vector3Int.zero;

        for (int layer = 0; layer < sm.tiles.Length; layer++) {
            activeLayer = levelLayers[layer];

            GameWall lastWall = null;

            foreach (var tile in sm.tiles[layer]) {
                Vector3Int flatPosition = tile.pos.ToVector3Int() + offset;
                flatPosition.y = (0 + layer) - 3;

                if (tile.type == (int)GameWall.Type.wall) {
                    lastWall = PlaceBlock(flatPosition, shapeWall, BlockType.wall, layerContainers[layer].wall, ref levelLayers[layer].walls, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.floor) {
                    lastWall = PlaceBlock(flatPosition, shapeFloor, BlockType.floor, layerContainers[layer].floor, ref levelLayers[layer].floors, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.ceiling) {
                    lastWall = PlaceBlock(flatPosition, shapeCeiling, BlockType.ceiling, layerContainers[layer].ceiling, ref levelLayers[layer].ceilings, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.fence) {
                    lastWall = PlaceBlock(flatPosition, shapeFence, BlockType.fence, layerContainers[layer].fence, ref levelLayers[layer].fences, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.fenceCorner) {
                    lastWall = PlaceBlock(flatPosition, shapeFenceCorner, BlockType.fenceCorner, layerContainers[layer].fence, ref levelLayers[layer].fences, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (tile.type == (int)GameWall.Type.water) {
                    lastWall = PlaceBlock(flatPosition, shapeWater, BlockType.liquid, layerContainers[layer].water, ref levelLayers[layer].water, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                } else if (EditorUtil.IsEdgeWallType((GameWall.Type)tile.type)) {
                    lastWall = PlaceBlock(flatPosition, GetEdgeShape((GameWall.Type)tile.type), EditorUtil.WallTypeToBlockType((GameWall.Type)tile.type), layerContainers[layer].edge, ref levelLayers[layer].edges, false);
                    lastWall.transform.parent.localRotation = Quaternion.Euler(Vector3.up * tile.rot * 90);
                }

                if (lastWall)
                {
                    lastWall.SetVertexColor(tile.parameter);
                }

                if (tile.sides != null) {
                    for (int i = 0; i < tile.sides.Count; i++) {
                        lastWall.SetTile(tile.sides[i], i);
                    }
                }
            }
        }

        foreach (var item in sm.decor) {
            DecorInfo decorType = Game.Defines.entitiesBank.GetDecorFromTypeId(item.tid);

            if (decorType == null) {
                continue; // not found
            }

            if (decorType.replaceInfo) {
                item.p = (byte)decorType.replaceTargetParam;
                decorType = decorType.replaceInfo;
            }

            GameObject decor = Instantiate(decorType.prefabEditor, containers.decor);
            decor.transform.position = item.pos.ToVector3Detail() + offset;
            EditorDecor editorDecoration = decor.GetComponent<EditorDecor>();

            editorDecoration.SetParam(item.p);
            editorDecoration.SetRotation(item.rot);
            listDecor.Add(editorDecoration);

            if (decorType.hasUniqueId) {
                RemoveUniqueId(editorDecoration.UniqueId);
            }

            if (sm.containers != null && editorDecoration.container != null) {
                foreach (var cItem in sm.containers) {
                    if (cItem.tid != item.uid) {
                        continue;
                    }

                    foreach (var ciItem in cItem.cids) {
                        editorDecoration.container.items.Add(Game.Defines.entitiesBank.GetPickupFromTypeId(ciItem));
                    }
                }
            }
        }

        foreach (var item in sm.pickups) {
            PickupInfo pickupInfo = Game.Defines.entitiesBank.GetPickupFromTypeId(item.tid);

            GameObject pickup = Instantiate(pickupInfo.prefabEditor, containers.pickups);
            pickup.transform.position = item.pos.ToVector3Detail() + offset;
            var editorPickup = pickup.GetComponent<EditorPickup>();
            editorPickup.SetDifficulty((Difficulty)item.dif);

            listPickups.Add(editorPickup);
        }
        List<SmLoadActorRef> loadActors = new List<SmLoadActorRef>();

        foreach (var item in sm.actors) {
            ActorInfo actorType = Game.Defines.entitiesBank.GetActorFromTypeId(item.tid);

            GameObject actor = Instantiate(actorType.prefabEditor, containers.objects);
            actor.transform.position = item.pos.ToVector3Detail() + offset;

            var editorActor = actor.GetComponent<EditorActor>();
            editorActor.SetUniqueId(item.uid);
            editorActor.SetRotation(item.rot);
            editorActor.SetParameter1(item.p1);
            editorActor.SetParameter2(item.p2);
            editorActor.SetParameter3(item.p3);
            editorActor.SetTextValue(item.val);
            editorActor.SetDifficulty((Difficulty)item.d);
            RemoveUniqueId(item.uid);

            listActors.Add(editorActor);

            if (actorType == Game.Defines.entitiesBank.special.playerStart) {
                editorCamera.SetPosition(actor.transform.position);
            }

            SmLoadActorRef smActor = new SmLoadActorRef();
            smActor.actor = editorActor;
            smActor.tids = item.tgs;

            loadActors.Add(smActor);
        }

        foreach (var item in sm.enemies) {
            CreatureInfo creatureType = Game.Defines.entitiesBank.GetCreatureFromInfo(item.tid);
            if (creatureType == null) {
                continue; // not found
            }

            GameObject enemy = Instantiate(creatureType.prefabEditor, containers.enemies);
            enemy.transform.position = item.pos.ToVector3Detail() + offset;
            EditorEnemy editorEnemy = enemy.GetComponent<EditorEnemy>();
            editorEnemy.SetRotation(item.rot);
            editorEnemy.SetUniqueId(item.uid);
            if (item.uid == "0")
                Debug.LogWarning("Invalid enemy ID - " + item.uid);

            editorEnemy.SetDifficulty((Difficulty)item.dif);

            RemoveUniqueId(item.uid);

            listEnemies.Add(editorEnemy);
        }

        foreach (var item in loadActors) {
            if (item.tids != null) {
                bool lookingForEnemies = false;
                for (int i = 0; i < item.tids.Count; i++) {
                    var targetId = item.tids[i];
                    if (targetId == "-100") {
                        lookingForEnemies = true;
                        continue;
                    }

                    if (lookingForEnemies == false) {
                        foreach (var refActor in loadActors) {
                            if (refActor.actor.UniqueId == targetId) {
                                item.actor.SetTarget(refActor.actor);
                                break;
                            }
                        }
                    } else {
                        foreach (var enemy in listEnemies) {
                            if (enemy.UniqueId == targetId) {

                                item.actor.SetTarget(enemy);
                                break;
                            }
                        }
                    }
                }
            }
        }

        foreach (var actor in listActors) {
            if (actor.ValidID == false) {
                actor.SetUniqueId(GetUniqueEntityId());
            }
        }


        foreach (var enemy in listEnemies) {
            if (enemy.ValidID == false) {
                enemy.SetUniqueId(GetUniqueEntityId());
            }
        }

        foreach (var decor in listDecor) {
            if (decor.info.hasUniqueId && decor.ValidID == false) {
                decor.SetUniqueId(GetUniqueEntityId());
            }
        }

        SelectLayer(groundLayerId);
        ShowScreenMessage("Map loaded!", 2.0f, Notification.Type.message);

        ambientSetter.SetLevelDefaultAmbient(header.ambientId);
        minimap.ApplyPixels();

        return true;
    }

    /// <summary>
    /// Builds a map from an external game-maps file through the Wulfordum converter. When the file
    /// loads, the first level's cell grid is walked and ProcessCell turns each cell into blocks and
    /// objects.
    /// </summary>
    void ImportWolf3DLevel() {
        string wolfOriginalData = @"C:\Program Files (x86)\Steam\steamapps\common\Wolfenstein 3D\base\GAMEMAPS.wl6";
        if (Wulfordum.Wolf3DToWizordum.LoadGameMaps(wolfOriginalData) == false) {
            return;
        }

        var headers = Wulfordum.Wolf3DToWizordum.GetLevelHeaders();
        var grid = Wulfordum.Wolf3DToWizordum.GetLevelData(headers[0].index);

        ref var test = ref grid[0, 0];

        for (int x = 0; x < grid.GetLength(0); x++) {
            for (int y = 0; y < grid.GetLength(1); y++) {
                ref var t = ref grid[x, y];
                ProcessCell(ref t, x, y, ref grid);
            }
        }
    }

    /// <summary>
    /// Spawns an actor by type id at pos with a fresh pool id and registers it; unknown ids return
    /// null. The object is left at the scene root rather than under a container.
    /// </summary>
    GameObject PlaceActor(int id, Vector3 pos) {
        ActorInfo prefab = Game.Defines.entitiesBank.GetActorFromTypeId(id);
        if (prefab == null) {
            return null;
        }

        GameObject actor = Object.Instantiate(prefab.prefabEditor);
        var editorActor = actor.GetComponent<EditorActor>();
        var newID = GetUniqueEntityId();
        editorActor.SetUniqueId(newID);
        listActors.Add(editorActor);
        actor.transform.position = pos;

        return actor;
    }

    /// <summary>
    /// Same as PlaceActor for pickups, without taking an id.
    /// </summary>
    GameObject PlacePickup(int id, Vector3 pos) {
        PickupInfo prefab = Game.Defines.entitiesBank.GetPickupFromTypeId(id);
        if (prefab == null) {
            return null;
        }

        GameObject actor = Object.Instantiate(prefab.prefabEditor);
        var editorActor = actor.GetComponent<EditorPickup>();
        listPickups.Add(editorActor);
        actor.transform.position = pos;

        return actor;
    }

    /// <summary>
    /// Same as PlaceActor for enemies, without taking an id.
    /// </summary>
    GameObject PlaceEnemy(int id, Vector3 pos) {
        CreatureInfo prefab = Game.Defines.entitiesBank.GetCreatureFromInfo(id);
        if (prefab == null) {
            return null;
        }

        GameObject actor = Object.Instantiate(prefab.prefabEditor);
        var editorActor = actor.GetComponent<EditorEnemy>();
        listEnemies.Add(editorActor);
        actor.transform.position = pos;

        return actor;
    }

    /// <summary>
    /// Same as PlaceActor for decor, without taking an id.
    /// </summary>
    GameObject PlaceDecor(int id, Vector3 pos) {
        DecorInfo prefab = Game.Defines.entitiesBank.GetDecorFromTypeId(id);
        if (prefab == null) {
            return null;
        }

        GameObject actor = Instantiate(prefab.prefabEditor);
        var editorActor = actor.GetComponent<EditorDecor>();
        listDecor.Add(editorActor);
        actor.transform.position = pos;

        return actor;
    }

    /// <summary>
    /// Turns one converted cell into editor content at tile (64 - x, 0, y), mirroring the grid on
    /// x: cell x 10 lands at tile x 54.
    /// </summary>
    void ProcessCell(ref Wulfordum.Wolf3DToWizordum.CellData cell, int x, int y, ref Wulfordum.Wolf3DToWizordum.CellData[,] grid) {
        var offset = new Vector3Int(64 - x, 0, y);

        // A wall id above 0 becomes a wall with that tile id on every side. Other cells get a
        // ceiling and a floor, plus a door actor when the cell has a door type.
        if (cell.wall.ID > 0) {
            PlaceBlock(offset, BlockType.wall).SetTileAllSides(cell.wall.ID);
        } else {
            if (cell.wall.DoorType != Wulfordum.DoorType.None) {
                GameObject actor = PlaceActor(61, offset);
                actor.transform.position = offset;
                // The door is rotated one step when walls flank it on both x sides.
                if (actor && grid[x - 1, y].wall.ID > 0 && grid[x + 1, y].wall.ID > 0) {
                    actor.GetComponent<EditorActor>().Rotate(1);
                }
            }
            PlaceBlock(offset, BlockType.ceiling); // place ceiling
            PlaceBlock(offset, BlockType.floor).SetTile(71, 0);// place floor tile 00
        }

        // Entity ids above 0 are mapped case by case to editor actors, pickups, enemies or decor.
        // Cases listed without a body, and entity types not listed, add nothing.
        if (cell.entity.ID > 0) {
            switch (cell.entity.EntityType) {
                case Wulfordum.WizordumEntity.PlayerStart:
                    var player = PlaceActor(0, offset).GetComponent<EditorActor>();

                    // Rotation step is 3 - rotation / 90 + 1, that is 4 - rotation / 90: 0 degrees
                    // gives 4, 90 gives 3, 270 gives 1. A pickup is then placed one unit in front
                    // of the player along the actor's forward.
                    player.SetRotation(3 - (int)cell.entity.Rotation / 90 + 1);
                    PlacePickup(13, offset).transform.position += player.transform.forward * 1;
                    break;

                case Wulfordum.WizordumEntity.FlowerPot1:
                    PlaceDecor(48, offset);
                    break;

                case Wulfordum.WizordumEntity.WaterDrip:
                    PlaceDecor(90, offset);
                    break;

                case Wulfordum.WizordumEntity.PickupKeyGold:
                case Wulfordum.WizordumEntity.PickupKeySilver:
                case Wulfordum.WizordumEntity.Pottery1:
                case Wulfordum.WizordumEntity.PickupGreaterHealthPotion:
                case Wulfordum.WizordumEntity.PickupWeapon1:
                case Wulfordum.WizordumEntity.PickupWeapon2:
                case Wulfordum.WizordumEntity.PickupBreastplateArmor:
                case Wulfordum.WizordumEntity.EnemyBat:
                    break;

                case Wulfordum.WizordumEntity.PickupAmmo:
                    PlacePickup(25, offset);
                    break;

                // Secret push walls become two actors on an open cell with a ceiling and a floor.
                case Wulfordum.WizordumEntity.PushWallSecret:
                    PlaceActor(9, offset);
                    PlaceActor(2, offset);
                    PlaceBlock(offset, BlockType.ceiling); // place ceiling
                    PlaceBlock(offset, BlockType.floor);// place floor
                    break;

                case Wulfordum.WizordumEntity.PickupMinorHealthPotion:
                    PlacePickup(29, offset);
                    break;

                case Wulfordum.WizordumEntity.PickupTreasureBox:
                    PlacePickup(12, offset);
                    break;

                case Wulfordum.WizordumEntity.PickupTreasurePile:
                    PlacePickup(37, offset);
                    break;

                case Wulfordum.WizordumEntity.PickupGoldChalice:
                    PlacePickup(11, offset);
                    break;

                case Wulfordum.WizordumEntity.PickupGoldCoins:
                    PlacePickup(10, offset);
                    break;

                case Wulfordum.WizordumEntity.EnemyGoblinBerserk:
                    PlaceEnemy(4, offset);
                    break;

                case Wulfordum.WizordumEntity.EnemyGoblinCaster:
                    PlaceEnemy(1, offset);
                    break;

                case Wulfordum.WizordumEntity.EnemyEliteOgre:
                    PlaceEnemy(19, offset);
                    break;

                case Wulfordum.WizordumEntity.EnemyShieldOgre:
                    PlaceEnemy(0, offset);
                    break;

                case Wulfordum.WizordumEntity.Barrel:
                    PlaceDecor(8, offset);
                    break;
                case Wulfordum.WizordumEntity.MageBody1:
                    PlaceDecor(9, offset);
                    break;
                case Wulfordum.WizordumEntity.WaterBasin:
                    PlaceDecor(49, offset);
                    break;
                case Wulfordum.WizordumEntity.BonesBig1:
                    PlaceDecor(42, offset);
                    break;
                // BonesBig2 and BonesBig4 reuse the BonesBig1 decor with parameters 1 and 3.
                case Wulfordum.WizordumEntity.BonesBig2:
                    PlaceDecor(42, offset).GetComponent<EditorDecor>().SetParam(1);
                    break;

                case Wulfordum.WizordumEntity.BonesBig4:
                    PlaceDecor(42, offset).GetComponent<EditorDecor>().SetParam(3);
                    break;
            }
        }
    }

    /// <summary>
    /// Rectangle used by the area tools. position is the starting corner; size holds the x extent
    /// in x and the z extent in y, each signed to give direction.
    /// </summary>
    [System.Serializable]
    public struct FillArea {
        public Vector3 position;
        public Vector2 size;

        public void Set(Vector3 pos, int width, int height) {
            position = pos;
            size = new Vector2(width, height);
        }
    }

    /// <summary>
    /// Per-layer parents for each block kind, created in Awake.
    /// </summary>
    [System.Serializable]
    public class LayerContainer {
        public Transform wall;
        public Transform ceiling;
        public Transform floor;
        public Transform fence;
        public Transform water;
        public Transform edge;
    }

    /// <summary>
    /// Scene parents the loaders use for enemies, pickups, actors and decor.
    /// </summary>
    [System.Serializable]
    public class Containers {
        public Transform enemies;
        public Transform pickups;
        public Transform objects;
        public Transform decor;
    }

    /// <summary>
    /// Block store for one layer, with one list per block kind. Placement refuses a tile whose x
    /// and z already hold a block in the same list.
    /// </summary>
    public class LevelLayer {
        public int index;
        public LayerContainer containers;

        public List<GameWall> walls = new List<GameWall>();
        public List<GameWall> floors = new List<GameWall>();
        public List<GameWall> ceilings = new List<GameWall>();
        public List<GameWall> fences = new List<GameWall>();
        public List<GameWall> water = new List<GameWall>();
        public List<GameWall> edges = new List<GameWall>();

        /// <summary>
        /// A tile is free when no block in the kind's list shares its x and z; half and quarter
        /// variants share their list with the full kind. Unhandled kinds are reported as not free,
        /// so PlaceBlock refuses them.
        /// </summary>
        public bool IsFreeSpot(Vector3Int tilePos, BlockType blockType) {
            switch (blockType) {
                case BlockType.wall:
                    return GetBlockOnPosition(tilePos, ref walls) == null;
                case BlockType.floor:
                case BlockType.floorHalf:
                case BlockType.floorQuart:
                    return GetBlockOnPosition(tilePos, ref floors) == null;
                case BlockType.ceiling:
                case BlockType.ceilingHalf:
                case BlockType.ceilingQuart:
                    return GetBlockOnPosition(tilePos, ref ceilings) == null;
                case BlockType.fence:
                case BlockType.fenceCorner:
                    return GetBlockOnPosition(tilePos, ref fences) == null;
                case BlockType.liquid:
                    return GetBlockOnPosition(tilePos, ref water) == null;
                case BlockType.edge:
                case BlockType.edgeCorner:
                case BlockType.edgeU:
                    return GetBlockOnPosition(tilePos, ref edges) == null;
            }

            return false;
        }

        /// <summary>
        /// Lookup by kind. Only the full floor and ceiling kinds are handled; half and quarter
        /// kinds, like any unhandled value, return null.
        /// </summary>
        public GameWall GetBlockOnPosition(Vector3Int tilePos, BlockType blockType) {
            switch (blockType) {
                case BlockType.wall:
                    return GetBlockOnPosition(tilePos, ref walls);
                case BlockType.floor:
                    return GetBlockOnPosition(tilePos, ref floors);
                case BlockType.ceiling:
                    return GetBlockOnPosition(tilePos, ref ceilings);
                case BlockType.fence:
                case BlockType.fenceCorner:
                    return GetBlockOnPosition(tilePos, ref fences);
                case BlockType.liquid:
                    return GetBlockOnPosition(tilePos, ref water);
                case BlockType.edge:
                case BlockType.edgeCorner:
                case BlockType.edgeU:
                    return GetBlockOnPosition(tilePos, ref edges);
            }

            return null;
        }

        /// <summary>
        /// Linear scan returning the first block with matching x and z; height is ignored because
        /// each list belongs to one layer.
        /// </summary>
        GameWall GetBlockOnPosition(Vector3Int tilePos, ref List<GameWall> list) {
            foreach (var block in list) {
                Vector3Int blockPos = block.TilePos;
                if (blockPos.x == tilePos.x && blockPos.z == tilePos.z) {
                    return block;
                }
            }

            return null;
        }

        /// <summary>
        /// Destroys the GameObject each GameWall sits on, across all six lists, then empties them.
        /// </summary>
        internal void DestroyAll() {
            foreach (var item in walls) {
                Object.Destroy(item.gameObject);
            }

            foreach (var item in fences) {
                Object.Destroy(item.gameObject);
            }

            foreach (var item in edges) {
                Object.Destroy(item.gameObject);
            }

            foreach (var item in floors) {
                Object.Destroy(item.gameObject);
            }

            foreach (var item in ceilings) {
                Object.Destroy(item.gameObject);
            }

            foreach (var item in water) {
                Object.Destroy(item.gameObject);
            }

            walls.Clear();
            fences.Clear();
            edges.Clear();
            floors.Clear();
            ceilings.Clear();
            water.Clear();
        }

        /// <summary>
        /// Hands every block to levelLayer's matching list and moves it dir units vertically, then
        /// empties this layer. Parenting to the original containers stays as it was.
        /// </summary>
        internal void MoveToLayer(LevelLayer levelLayer, int dir) {
            foreach (var item in walls) {
                levelLayer.walls.Add(item);
                item.transform.position += Vector3.up * dir;
            }

            foreach (var item in fences) {
                levelLayer.fences.Add(item);
                item.transform.position += Vector3.up * dir;
            }

            foreach (var item in edges) {
                levelLayer.edges.Add(item);
                item.transform.position += Vector3.up * dir;
            }

            foreach (var item in floors) {
                levelLayer.floors.Add(item);
                item.transform.position += Vector3.up * dir;
            }

            foreach (var item in ceilings) {
                levelLayer.ceilings.Add(item);
                item.transform.position += Vector3.up * dir;
            }

            foreach (var item in water) {
                levelLayer.water.Add(item);
                item.transform.position += Vector3.up * dir;
            }

            walls.Clear();
            fences.Clear();
            edges.Clear();
            floors.Clear();
            ceilings.Clear();
            water.Clear();
        }
    }

    /// <summary>
    /// One slot of the wall column copy, indexed like levelLayers; used tells whether the slot
    /// holds a recorded wall.
    /// </summary>
    private class CopyData {
        public bool used;
        public Vector3Int position;
        public GameWall.Type type;
        public int[] textureFrames = new int[16];
    }

    [System.Serializable]
    public struct EditorMaterials {
        public Material materialWalls;
        public Material materialFences;
    }

    /// <summary>
    /// Hint panels; SetNewEditMode shows the one for the current mode.
    /// </summary>
    [System.Serializable]
    public struct TipNodes {
        public Transform tipNodeWalls;
        public Transform tipNodeTextures;
        public Transform tipNodeActor;
        public Transform tipNodeDecor;
        public Transform tipNodeNormal;
    }
}
