using MapEditor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// "Level Editor": the editor, its camera and grid, the pointer, the editor canvas (toolbar, panels, windows) and the adventure picker.
public static partial class Scenes
{
    static void LevelEditorScene()
    {
        Common(GameState.Type.levelEditor, "Menu");

        // Camera rig: EditorCamera turns its own node; the orthographic camera looks down on the grid (pitch 60°, turned 45°).
        var rig = Root("Editor Camera").AddComponent<EditorCamera>();
        var camGo = Child(rig.transform, "Main Camera", typeof(Camera));
        camGo.tag = "MainCamera";
        camGo.transform.localRotation = Quaternion.Euler(60f, 45f, 0f);
        camGo.transform.localPosition = camGo.transform.localRotation * Vector3.back * 30f;
        var camera = camGo.GetComponent<Camera>();
        camera.orthographic = true;
        rig.targetCamera = camera;
        var freeRoam = Root("Free Roam Camera", typeof(Camera)).AddComponent<EditorFreeRoamCamera>();
        freeRoam.tag = "MainCamera";
        freeRoam.gameObject.SetActive(false);

        var pointer = Root("Placement Pointer").AddComponent<PlacementPointer>();
        var grid = Root("Editor Grid", typeof(MeshRenderer)).AddComponent<EditorGrid>();
        grid.editorCamera = camera;
        grid.placementPointer = pointer;
        pointer.grid = grid;
        // A placed block or object grows from nothing to its size (a small overshoot).
        Root("Editor Animator").AddComponent<EditorAnimator>().curveCreate = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.1f), new Keyframe(1f, 1f));

        // The editor canvas: EditorUI (toolbar, layer markers, screen message) and the windows over it.
        var canvas = Root("Canvas Editor", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup)).transform;
        var ui = canvas.gameObject.AddComponent<EditorUI>();
        ui.canvasGroup = canvas.GetComponent<CanvasGroup>();
        ui.prefabLayerMarker = Resources.Load<GameObject>("Editor/Layer Marker");
        ui.layerMarkersCollection = Child(canvas, "Layer Markers", typeof(RectTransform)).GetComponent<RectTransform>();
        ui.labelScreenMessage = Text(Child(canvas, "Screen Message", typeof(RectTransform)).transform, "Label Screen Message", "");

        // Toolbar (its bars start before the editor, which uses them in its Start): the file commands, the edit-mode bar
        // (keys 1–7 = navigation, walls, texturing, decor, objects, pickups, enemies) and the layers bar.
        LevelEditor editor = null;
        var toolbar = Child(canvas, "Toolbar", typeof(RectTransform)).transform;
        var save = ToolbarButton(toolbar, "Button Save", () => editor.Command_SaveMap());
        ToolbarButton(toolbar, "Button Save As", () => editor.Command_SaveMapAs());
        ToolbarButton(toolbar, "Button Open", () => editor.Command_OpenMap());
        ToolbarButton(toolbar, "Button New", () => editor.Command_NewMap());
        ToolbarButton(toolbar, "Button Settings", () => editor.Command_Settings());
        ToolbarButton(toolbar, "Button Adventure", () => editor.Command_AdventureSettings());
        ToolbarButton(toolbar, "Button Test", () => editor.Command_TestLevel());
        ToolbarButton(toolbar, "Button Validate", () => editor.Command_ValidateLevel());
        ToolbarButton(toolbar, "Button Clean Mode", () => editor.Command_ToggleCleanMode());
        ToolbarButton(toolbar, "Button Theme", () => editor.OnThemeToggle());
        ToolbarButton(toolbar, "Button Help", () => editor.ShowEditorHelpPrompt());
        // The layers bar: the layer up / down / ground buttons (greyed out in the modes that stay on the ground layer).
        var layersBar = Child(toolbar, "Layers Bar", typeof(RectTransform)).AddComponent<EditorSwitchButtonBar>();
        foreach (var (name, action) in new (string, UnityEngine.Events.UnityAction)[] { ("Layer Up", () => editor.MoveLayerUp()),
            ("Layer Down", () => editor.MoveLayerDown()), ("Ground Layer", () => editor.MoveToGroundLayer()) })
        {
            var button = Child(layersBar.transform, name, typeof(RectTransform)).AddComponent<EditorSwitchModeButton>();
            button.usePressedState = false;
            button.OnClick = new UnityEngine.Events.UnityEvent();
            button.OnClick.AddListener(action);
        }
        var modes = Child(toolbar, "Mode Bar", typeof(RectTransform)).AddComponent<EditorSwitchButtonBar>();
        foreach (LevelEditorDefines.EditMode mode in new[] { LevelEditorDefines.EditMode.navigation, LevelEditorDefines.EditMode.walls,
            LevelEditorDefines.EditMode.texturing, LevelEditorDefines.EditMode.doodads, LevelEditorDefines.EditMode.objects,
            LevelEditorDefines.EditMode.pickups, LevelEditorDefines.EditMode.enemies })
        {
            var button = Child(modes.transform, "Mode " + mode, typeof(RectTransform)).AddComponent<EditorSwitchModeButton>();
            button.editMode = mode;
            button.shortuctKey = KeyCode.Alpha1 + (int)mode;
            button.OnClick = new UnityEngine.Events.UnityEvent();
        }
        // The block bar (shown in the walls mode): wall, floor, ceiling, fence (Shift+1–4).
        var blockBar = Child(toolbar, "Block Bar", typeof(RectTransform)).AddComponent<EditorBlockBar>();
        foreach (LevelEditorDefines.BlockType type in new[] { LevelEditorDefines.BlockType.wall, LevelEditorDefines.BlockType.floor,
            LevelEditorDefines.BlockType.ceiling, LevelEditorDefines.BlockType.fence })
        {
            var button = Child(blockBar.transform, "Block " + type, typeof(RectTransform)).AddComponent<EditorSwitchBlockTypeButton>();
            button.blockType = type;
            button.shortuctKey = KeyCode.Alpha1 + blockBar.transform.childCount - 1;
            button.OnClick = new UnityEngine.Events.UnityEvent();
        }
        editor = Root("Level Editor").AddComponent<LevelEditor>();
        editor.blockBar = blockBar;
        editor.buttonSave = save;
        pointer.labelPosition = Text(canvas, "Label Position", "");
        editor.lblLevelName = Text(canvas, "Label Level Name", "");
        editor.lblID = Text(canvas, "Label ID", "");
        editor.layersBar = layersBar;
        editor.valueRange = new RangeFloat(0f, 1f);
        editor.cameras = new[] { rig.transform, freeRoam.transform };
        editor.shapeWall = Shape("Editor/Shape Wall");
        editor.shapeFloor = Shape("Editor/Shape Floor", 0f, 4);
        editor.shapeCeiling = Shape("Editor/Shape Ceiling", 0f, 4);
        editor.shapeFence = Shape("Editor/Shape Fence", 0f, 8);
        var minimap = Child(canvas, "Minimap", typeof(RectTransform), typeof(RawImage)).AddComponent<EditorMinimap>();
        Set(minimap, "image", minimap.GetComponent<RawImage>());
        editor.minimap = minimap;
        editor.atlasTileset = Child(canvas, "Atlas Tileset", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
        editor.objectPanel = Child(canvas, "Object Panel", typeof(RectTransform)).AddComponent<EditorObjectPanel>();
        editor.objectPanel.entitiesBank = Resources.Load<EntitiesBank>("Entities Bank");
        editor.objectPanel.prefabItem = Resources.Load<GameObject>("Editor/Object List Item");
        // Placed objects' containers (the view toggles show/hide them as nodes).
        var placed = Root("- Objects -").transform;
        editor.containers = new LevelEditor.Containers { decor = Child(placed, "Decor").transform, pickups = Child(placed, "Pickups").transform,
            objects = Child(placed, "Actors").transform, enemies = Child(placed, "Enemies").transform };
        editor.nodeDecor = editor.containers.decor;
        editor.nodePickups = editor.containers.pickups;
        editor.nodeActors = editor.containers.objects;
        editor.nodeCreatures = editor.containers.enemies;
        // The links between actors (a line from each trigger to its target).
        editor.nodeLineConnectors = Child(placed, "Line Connectors").transform;
        editor.lineConnection = Resources.Load<GameObject>("Editor/Line Connector");
        // The selection filters (what the pointer may pick up), all on.
        var filters = Child(canvas, "Filters", typeof(RectTransform)).transform;
        editor.toggleDecor = FilterToggle(filters, "Toggle Decor");
        editor.toggleActors = FilterToggle(filters, "Toggle Actors");
        editor.togglePickups = FilterToggle(filters, "Toggle Pickups");
        editor.toggleCreatures = FilterToggle(filters, "Toggle Creatures");
        editor.objectSelector = Root("Object Selector").AddComponent<EditorObjectSelector>();
        editor.objectSelectorHover = Root("Object Selector Hover").AddComponent<EditorObjectSelector>();

        var windows = Child(Root("Canvas Windows", typeof(RectTransform), typeof(Canvas)).transform, "Windows", typeof(RectTransform)).transform;
        editor.messageBox = MessageBoxWindow(windows);
        editor.levelSettings = LevelSettingsWindow(windows);
        editor.browserSaveMap = FileBrowser(windows, "Save Map Browser", EditorFileBrowser.Type.save);
        editor.browserLoadMap = FileBrowser(windows, "Load Map Browser", EditorFileBrowser.Type.open);
        editor.textureBrowser = Section<EditorTextureBrowser>(windows, "Texture Browser", true);
        editor.textureBrowser.prefabTileSelector = Resources.Load<GameObject>("Editor/Tile Selector");
        editor.ambientSetter = Section<EditorAmbientSetter>(windows, "Ambient Setter", true);
        editor.ambientSetter.prefabListItem = Resources.Load<GameObject>("Editor/Object List Item");
        Label(editor.ambientSetter, "labelTitle", "Label Title");
        Label(editor.ambientSetter, "labelViewDistance", "Label View Distance");
        editor.ambientSetter.selectorWeather = Selector(editor.ambientSetter.transform, "Selector Weather");
        Set(editor.levelSettings, "ambientSetter", editor.ambientSetter);
        // The ambient page's two toggles (in a row of their own): a passage keeps them as they change.
        var ambientToggles = Child(editor.ambientSetter.transform, "Toggles", typeof(RectTransform)).transform;
        editor.ambientSetter.toggleWeather = Child(ambientToggles, "Toggle Weather", typeof(RectTransform)).AddComponent<Toggle>();
        editor.ambientSetter.toggleAmbient = Child(ambientToggles, "Toggle Ambient Sound", typeof(RectTransform)).AddComponent<Toggle>();
        editor.ambientSetter.toggleWeather.onValueChanged.AddListener(_ => editor.ambientSetter.OnToggleWeather());
        editor.ambientSetter.toggleAmbient.onValueChanged.AddListener(_ => editor.ambientSetter.OnToggleAmbientSound());
        // The other context pages (Tab on a placed object): loot / spawner creature, custom message, combination.
        editor.lootSetter = Section<EditorLootSetter>(windows, "Loot Setter", true);
        Set(editor.lootSetter, "prefabListItem", Resources.Load<GameObject>("Editor/Object List Item"));
        Label(editor.lootSetter, "labelTitle", "Label Loot Title");
        Label(editor.lootSetter, "labelContent", "Label Loot Content");
        UiButton(editor.lootSetter.transform, "Clear Loot", editor.lootSetter.ClearItems);
        UiButton(editor.lootSetter.transform, "Close Loot", editor.lootSetter.Close);
        editor.customMessage = Section<EditorCustomMessage>(windows, "Custom Message", true);
        Set(editor.customMessage, "input", Input(editor.customMessage.transform, "Input Message"));
        UiButton(editor.customMessage.transform, "Save Message", editor.customMessage.Save);
        UiButton(editor.customMessage.transform, "Cancel Message", editor.customMessage.Cancel);
        editor.combinationSetter = Section<EditorCombinationSetter>(windows, "Combination Setter", true);
        var toggles = new Toggle[8];
        for (int i = 0; i < toggles.Length; i++)
            toggles[i] = Child(editor.combinationSetter.transform, "Toggle Switch " + (i + 1), typeof(RectTransform)).AddComponent<Toggle>();
        Set(editor.combinationSetter, "toggles", toggles);
        UiButton(editor.combinationSetter.transform, "Save Combination", editor.combinationSetter.Save);
        UiButton(editor.combinationSetter.transform, "Cancel Combination", editor.combinationSetter.Cancel);
        editor.adventureEditor = AdventureEditorWindow(windows);
        ui.loading = EditorLoadingWindow(windows);
        editor.windows = new Window[] { editor.messageBox, editor.browserSaveMap, editor.browserLoadMap, editor.textureBrowser, editor.ambientSetter,
            editor.levelSettings, editor.adventureEditor, editor.lootSetter, editor.customMessage, editor.combinationSetter };

        // Adventure picker and the new-adventure form.
        var select = Section<EditorAdventureSelect>(windows, "Adventure Select", false);
        editor.adventureSelect = select;
        var create = Section<EditorCreateAdventure>(windows, "Create Adventure", false);
        Set(select, "listItemPrefab", Resources.Load<GameObject>("Editor/Adventure Item"));
        var newItem = Child(select.transform, "Create New Adventure", typeof(RectTransform)).AddComponent<EditorAdventureItem>();
        newItem.labelName = Text(newItem.transform, "Label", "Create New Adventure");
        newItem.labelLevelsCount = Text(newItem.transform, "Label Levels Count", "");
        newItem.OnClick.AddListener(() => create.Show(true));
        Set(select, "createNewAdventureItem", newItem.gameObject);
        UiButton(select.transform, "Open", select.Open);
        var inputName = Input(create.transform, "Input Name");
        Set(create, "inputName", inputName);
        Set(create, "inputAuthor", Input(create.transform, "Input Author"));
        Set(create, "inputDescription", Input(create.transform, "Input Description"));
        Set(create, "adventureSelect", select);
        Set(create, "selectorIcon", Selector(create.transform, "Selector Icon"));
        // Create is greyed out until a name is typed; its click makes the adventure and closes the picker.
        var createButton = UiButton(create.transform, "Create", create.OnConfirm);
        createButton.onClick.AddListener(() => select.Show(false));
        createButton.interactable = false;
        createButton.image = createButton.GetComponent<Image>();
        Set(create, "buttonCreate", createButton.gameObject.AddComponent<ButtonEffect>());
        Set(createButton.GetComponent<ButtonEffect>(), "uiButton", createButton);
        inputName.onValueChanged.AddListener(_ => create.OnNameLabelChanged());
    }

    // A block shape prefab; its mesh (a model asset, which the JSON data cannot hold) is the model's box of one cell, 4 vertices
    // and UVs per side (sides 0-3 around: +z, +x, -z, -x; 4 top, 5 bottom), centred on the block (a floor's box lies below it).
    // The editor's flat shapes have models of another UV count (4 per side): a mesh with that many UVs.
    static GameObject Shape(string name, float centerY = 0f, int uvCount = 24)
    {
        var shape = Resources.Load<GameObject>(name);
        var filter = shape.GetComponentInChildren<MeshFilter>(true);
        if (filter.sharedMesh != null) return shape;
        if (uvCount != 24) { filter.sharedMesh = new Mesh { name = name, vertices = new Vector3[uvCount], uv = new Vector2[uvCount] }; return shape; }
        var normals = new[] { Vector3.forward, Vector3.right, Vector3.back, Vector3.left, Vector3.up, Vector3.down };
        var vertices = new Vector3[24];
        var triangles = new int[36];
        for (int side = 0; side < 6; side++)
        {
            Vector3 n = normals[side], up = side < 4 ? Vector3.up : Vector3.forward, right = Vector3.Cross(up, n);
            Vector3 c = n * 0.5f + Vector3.up * centerY;
            vertices[side * 4] = c + (right - up) * 0.5f; // bottom right, bottom left, up right, up left
            vertices[side * 4 + 1] = c + (-right - up) * 0.5f;
            vertices[side * 4 + 2] = c + (right + up) * 0.5f;
            vertices[side * 4 + 3] = c + (-right + up) * 0.5f;
            int[] quad = { 0, 2, 1, 2, 3, 1 }; // clockwise seen from outside: the front faces, which queries hit
            for (int i = 0; i < 6; i++) triangles[side * 6 + i] = side * 4 + quad[i];
        }
        filter.sharedMesh = new Mesh { name = name, vertices = vertices, uv = new Vector2[24], triangles = triangles };
        filter.sharedMesh.RecalculateNormals();
        foreach (var collider in shape.GetComponentsInChildren<MeshCollider>(true)) collider.sharedMesh = filter.sharedMesh;
        return shape;
    }

    static Toggle FilterToggle(Transform parent, string name)
    {
        var toggle = Child(parent, name, typeof(RectTransform)).AddComponent<Toggle>();
        toggle.isOn = true;
        return toggle;
    }

    static EditorToolbarButton ToolbarButton(Transform parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        var button = Child(parent, name, typeof(RectTransform)).AddComponent<EditorToolbarButton>();
        button.OnClick = new UnityEngine.Events.UnityEvent();
        button.OnClick.AddListener(onClick);
        return button;
    }

    static EditorFileBrowser FileBrowser(Transform parent, string name, EditorFileBrowser.Type type)
    {
        var browser = Section<EditorFileBrowser>(parent, name, true);
        Set(browser, "type", type);
        Label(browser, "labelTitle", "Label Title");
        Set(browser, "inputFileName", Input(browser.transform, "Input File Name"));
        Set(browser, "fileEntryPrefab", Resources.Load<GameObject>("Editor/File Entry"));
        Set(browser, "button", UiButton(browser.transform, type == EditorFileBrowser.Type.save ? "Save" : "Load", null));
        return browser;
    }

    // Message box: title, message, and the yes / no buttons (each label sits on its button).
    static MessageBox MessageBoxWindow(Transform parent)
    {
        var box = Section<MessageBox>(parent, "Message Box", true);
        box.labelTitle = Text(box.transform, "Label Title", "");
        box.labelMessage = Text(box.transform, "Label Message", "");
        box.buttonYes = UiButton(box.transform, "Yes", null);
        box.buttonNo = UiButton(box.transform, "No", null);
        box.labelButtonPositive = box.buttonYes.GetComponentInChildren<TextMeshProUGUI>(true); // (true: the box may sit in a hidden menu)
        box.labelButtonNegative = box.buttonNo.GetComponentInChildren<TextMeshProUGUI>(true);
        // The menu-style buttons it also drives are unused here: hidden ones of its own (else it would rewire the scene's first button).
        var unused = Child(box.transform, "Unused Menu Buttons");
        unused.SetActive(false);
        box.buttonPositive = unused.AddComponent<MainMenuButton>();
        box.buttonNegative = Child(unused.transform, "Negative").AddComponent<MainMenuButton>();
        return box;
    }

    // Level settings: the map header's fields, each its own input or selector.
    static EditorLevelSettings LevelSettingsWindow(Transform parent)
    {
        var settings = Section<EditorLevelSettings>(parent, "Level Settings", true);
        foreach (var field in new[] { "labelLevelName", "labelAuthor", "labelDescription", "labelParTime" })
            Set(settings, field, Input(settings.transform, "Input " + field.Substring(5)));
        Label(settings, "labelAmbient", "Label Ambient");
        UiButton(settings.transform, "Select Ambient", settings.OnAmbientSelectButtonClicked);
        foreach (var field in new[] { "selectorSkybox", "selectorWeather", "selectorMusic", "selectorAmbientSound", "selectorLevelType", "selectorLevelSubType" })
            Set(settings, field, Selector(settings.transform, "Selector " + field.Substring(8)));
        return settings;
    }

    // A value selector: its label, arrows and icon.
    static EditorSelectorBar Selector(Transform parent, string name)
    {
        var bar = Child(parent, name, typeof(RectTransform)).AddComponent<EditorSelectorBar>();
        Label(bar, "label", "Label");
        Set(bar, "buttonLeft", UiButton(bar.transform, "<", null));
        Set(bar, "buttonRight", UiButton(bar.transform, ">", null));
        Set(bar, "icon", Child(bar.transform, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        return bar;
    }

    // A text label of its own for a serialized label field (left empty, it would get another object's label).
    static void Label(Component owner, string field, string name) => Set(owner, field, Text(owner.transform, name, ""));

    // A Unity UI button with its label and the method its onClick calls.
    static Button UiButton(Transform parent, string label, UnityEngine.Events.UnityAction onClick)
    {
        var button = Child(parent, "Button " + label, typeof(RectTransform), typeof(Image)).AddComponent<Button>();
        Text(button.transform, "Label", label);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static TMP_InputField Input(Transform parent, string name)
    {
        var field = Child(parent, name, typeof(RectTransform)).AddComponent<TMP_InputField>();
        field.textComponent = Text(field.transform, "Text", "");
        return field;
    }
}
