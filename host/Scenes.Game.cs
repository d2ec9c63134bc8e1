using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

// The scenes that hold a level: the main menu's backdrop, "Game", "Shop"; and "Story".
public static partial class Scenes
{
    static void GameScene()
    {
        Common(GameState.Type.game, "Menu");
        WonScreen(LevelWorld(true));
        var unusedMainMenu = Root("Main Menu (unused)"); // the menu screens' main-menu references point at an unused, inactive one
        unusedMainMenu.SetActive(false);
        PauseMenu(unusedMainMenu.AddComponent<MainMenu>());
    }

    // The pause menu: its panel (hidden), buttons, settings (the main menu's rows and key bindings), save and load browsers,
    // message box; the scene's menu input is its own.
    static void PauseMenu(MainMenu unusedMainMenu)
    {
        var menu = Root("Game Menu", typeof(RectTransform)).AddComponent<GameMenu>();
        var root = menu.root = Child(menu.transform, "Root", typeof(RectTransform)).GetComponent<RectTransform>();
        root.gameObject.SetActive(false);
        var main = menu.sectionMain = Child(root, "Section Main", typeof(RectTransform)).transform;
        var navigation = main.gameObject.AddComponent<NavigationGroup>();
        Set(navigation, "sectionOwner", menu);
        menu.btnResume = Button(main, "Resume", () => menu.Show(false));
        Set(navigation, "firstSelected", menu.btnResume);
        menu.btnSaveGame = Button(main, "Save Game", menu.ShowSection_SaveGame);
        menu.btnLoadGame = Button(main, "Load Game", menu.ShowSection_LoadGame);
        menu.btnContinueFromLastSaveGame = Button(main, "Continue From Last Save", menu.OnContinueFromLastSave);
        menu.btnContinueFromLastSaveGame.gameObject.SetActive(false);
        menu.btnSettings = Button(main, "Settings", menu.ShowSection_Settings);
        Button(main, "Restart Level", menu.OnRestartLevel);
        Button(main, "Main Menu", menu.OnMainMenu);
        menu.btnQuit = Button(main, "Quit", menu.OnQuitGame);
        menu.btnLevelEditor = Button(main, "Back To Level Editor", menu.OnBackToLevelEditor);
        menu.keys = Child(root, "Keys", typeof(RectTransform)).transform;
        var settings = menu.sectionSettings = SettingsSection(root, unusedMainMenu);
        Set(settings, "gameMenu", menu);
        menu.saveGameBrowser = SaveBrowser(root, menu, SaveGameBrowser.Type.save);
        menu.loadGameBrowser = SaveBrowser(root, menu, SaveGameBrowser.Type.load);
        menu.messageBox = MessageBoxWindow(root);
        Set(menu, "menuInput", Array.Find(Object.FindObjectsOfType<PlayerInput>(), p => p.name == "Input")); // the scene's, not the console's
        NoButtonGroup(menu);
        Widgets(menu);
    }

    // Buttons that belong to no button group: the scene leaves their group empty.
    static void NoButtonGroup(Component owner)
    {
        foreach (var button in owner.GetComponentsInChildren<MainMenuButton>(true)) SerializedFill.LeaveEmpty(button, "buttonGroup");
    }

    static void ShopScene()
    {
        Common(GameState.Type.shop, "Menu");
        LevelWorld(false, "Maps/Menu Backdrop");
        ShopScreen();
    }

    static void StoryScene()
    {
        Common(GameState.Type.story, "Menu");
        Root("Main Camera", typeof(Camera), typeof(CameraFader)).tag = "MainCamera";
        var story = Root("Story", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<StoryScreen>();
        Set(story, "canvasGroup", story.GetComponent<CanvasGroup>());
        Set(story, "labelTitle", Text(story.transform, "Label Title", ""));
        Set(story, "txtPrologue", Text(story.transform, "Prologue", "The order's keep has fallen silent. Someone has to go in."));
        Set(story, "txtEndingEp1", Text(story.transform, "Ending Episode 1", "The keep is quiet again, for now."));
        Set(story, "txtEndingEp2", Text(story.transform, "Ending Episode 2", "The last gate closes behind you."));
        var prompt = Text(story.transform, "Prompt", "Press any key");
        prompt.gameObject.SetActive(false);
        Set(story, "prompt", prompt);
    }

    // The main menu's backdrop map and the camera viewpoints the menu moves between.
    static void MenuBackdrop(MainMenu menu)
    {
        LevelWorld(false, "Maps/Menu Backdrop");
        Object.FindObjectOfType<Hud>().GetComponent<Canvas>().enabled = false; // the menu does not show the HUD canvas
        NoButtonGroup(menu);
        var looks = Root("Camera Looks").transform;
        menu.lookDefault = Child(looks, "Look Default").transform;
        menu.lookLeaderboards = Child(looks, "Look Leaderboards").transform;
        menu.lookCustomLevel = Child(Root("Look Custom Level Pivot").transform, "Look Custom Level").transform;
    }

    // Level, its loader and the player (camera tagged MainCamera with its fader); maps = the backdrop maps Level.Start picks from.
    static Level LevelWorld(bool game, params string[] maps)
    {
        var level = Root("Level").AddComponent<Level>();
        level.levelToLoadOnStart = Array.ConvertAll(maps, m => Resources.Load<TextAsset>(m));
        var loader = level.levelLoader = Root("Level Loader").AddComponent<LevelLoader>();
        loader.level = level;
        loader.containerWater = Root("-- Water --").transform;
        loader.shapeWall = Shape("Shapes/Wall"); // with its model's mesh (Scenes.Editor.cs), which SetTile reads and the merge joins
        loader.shapeFloor = Shape("Shapes/Floor", -0.5f);
        loader.shapeCeiling = Shape("Shapes/Ceiling", 1f); // placed half a unit up: its box over the cell
        loader.shapeFence = Shape("Shapes/Fence"); // the editor's fence block: a thin panel across the cell (its box scaled)
        // The merged meshes: one object per surface kind, each with the collider the merge gives its mesh. The solid ones lie on the
        // Wall layer, where the code looks for walls, floors and ceilings (Game Defines layers.wall: GravityObject, Boulder, sticky objects).
        foreach (var field in new[] { "meshFloor", "meshWalls", "meshCeiling", "meshWater", "meshWaterLight", "meshWaterSewage",
            "meshWaterLava", "meshWaterBlood", "meshWaterGore", "meshFence" })
        {
            var mesh = Child(loader.transform, field, typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
            if (!field.StartsWith("meshWater")) mesh.layer = LayerMask.NameToLayer("Wall");
            Set(loader, field, mesh.GetComponent<MeshFilter>());
        }

        // The systems the player and the loader reach, made before the player (the HUD starts first: its consumable selector makes its
        // entries before the player selects one); a game scene adds its screens (their own references are blank-filled).
        var systems = new List<Type> { typeof(Hud), typeof(Minimap), typeof(GameLog), typeof(Notification), typeof(Paper), typeof(CinematicHud),
            typeof(DecalManager), typeof(ObjectsPool), typeof(ChunkManager), typeof(TilesAnimator), typeof(WeatherManager),
            typeof(LocalNavMeshBuilder), typeof(PushManager), typeof(AudioSourcePool), typeof(Transitioner), typeof(VehicleController),
            typeof(BloodScreen), typeof(TutorialScreen), typeof(DemoEndScreen), typeof(FPSCounter) };
        if (game) systems.AddRange(new[] { typeof(GameWonScreen), typeof(DivineBlast) });
        foreach (var type in systems) Widgets(Root(type.Name, typeof(RectTransform)).AddComponent(type));
        MinimapPanel(Object.FindObjectOfType<Minimap>());
        // The lore page: its text and sheet shown by its animator's "show" clip and put away by "hide" (each holds its last frame), on
        // unscaled time (the game is paused while it is read).
        var paper = Object.FindObjectOfType<Paper>();
        var pages = new[] { new AnimationClip { name = "hide", wrapMode = WrapMode.ClampForever }, new AnimationClip { name = "show", wrapMode = WrapMode.ClampForever } };
        for (int i = 0; i < 2; i++)
            foreach (var part in new[] { "labelText", "imgPaper" }) pages[i].SetCurve(part, typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, i)));
        paper.animator = paper.gameObject.AddComponent<Animator>();
        paper.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        paper.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = pages };
        var push = Object.FindObjectOfType<PushManager>(); // a push's path: eased, and straight when it is cut short by a wall
        push.pushCurveSmooth = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        push.pushCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        var hud = Object.FindObjectOfType<Hud>();
        var selector = hud.consumableSelector = Child(hud.transform, "Consumable Selector", typeof(RectTransform)).AddComponent<HudConsumableSelector>();
        selector.iconPrefab = Resources.Load<GameObject>("UI/Consumable Icon");
        Widgets(selector);

        var player = Root("Player", typeof(CharacterController));
        player.tag = "Player";
        var controller = player.AddComponent<PlayerController>();
        controller.controller = player.GetComponent<CharacterController>();
        // The player's body: feet just above its layer's floor, head under the ceiling of a one-cell-high room.
        controller.controller.center = Vector3.up * 0.5f;
        controller.controller.height = 0.9f;
        controller.controller.radius = 0.3f;
        var holder = Child(player.transform, "Camera Holder").transform;
        holder.localPosition = Vector3.up * 0.5f;
        controller.cameraHolder = holder;
        var camera = Child(holder, "Main Camera", typeof(Camera), typeof(AudioListener), typeof(AudioSource));
        camera.tag = "MainCamera";
        controller.fader = camera.AddComponent<CameraFader>();
        var weapons = Child(hud.transform, "Weapons", typeof(RectTransform)).AddComponent<WeaponsInterface>(); // the hands drawn on the HUD
        controller.weapons = weapons;
        weapons.weaponMace = Child(weapons.transform, "Mace").AddComponent<WeaponMace>();
        Set(weapons.weaponMace, "info", Resources.Load<WeaponInfo>("Weapons/Mace"));
        Set(weapons.weaponMace, "directionTransform", camera.transform); // where the player looks
        var input = player.AddComponent<PlayerInput>();
        Set(input, "m_Actions", Resources.Load<InputActionAsset>(InputActions));
        Set(input, "m_DefaultActionMap", "Player");
        input.enabled = game; // a backdrop's player (main menu, shop) takes no gameplay input
        var cinematic = Object.FindObjectOfType<CinematicHud>();
        Set(cinematic, "animator", Animation(cinematic.gameObject, "Level Intro", 3f, (1.5f, "OnLevelIntro_WeaponShow"), (2.5f, "OnCinematicEnd"), (3f, "OnReallyEnd")));
        hud.gameObject.AddComponent<Canvas>();
        Object.FindObjectOfType<DemoEndScreen>().gameObject.SetActive(false); // shown when a demo ends
        PlayerForPlay(controller, weapons.weaponMace, hud);
        Arsenal(controller, weapons, hud);
        for (int i = 0; i < hud.spellIcons.Length; i++)
            Widgets(hud.spellIcons[i] = Child(hud.transform, "Spell Icon " + (i + 1), typeof(RectTransform)).AddComponent<SpellIcon>());
        hud.bombIcon = Child(hud.transform, "Bomb Icon", typeof(RectTransform), typeof(UnityEngine.UI.Image)).transform;
        hud.labelConsumable.transform.SetParent(Child(hud.transform, "Consumable Panel", typeof(RectTransform)).transform, false);
        hud.actionPanel = Child(hud.transform, "Action Panel", typeof(RectTransform)).transform; // what can be used, shown by the player's aim
        hud.labelActionKey.transform.SetParent(hud.actionPanel, false);
        hud.labelActionName.transform.SetParent(hud.actionPanel, false);
        Set(Object.FindObjectOfType<GameLog>(), "gameLogEntryPrefab", Resources.Load<GameObject>("UI/Game Log Entry"));
        Object.FindObjectOfType<AudioSourcePool>().audioSourcePrefab = Resources.Load<GameObject>("Objects/Audio Source"); // sounds played on a position
        foreach (var c in new Component[] { level, loader, controller, weapons, weapons.weaponMace }) Widgets(c);
        return level;
    }

    // A screen's own widgets (canvas groups, images, labels, holders): children of its own, as its prefab holds them
    // (left empty, the filling would hand it the scene's first object of that type, e.g. the menu's canvas group).
    static void Widgets(Component owner)
    {
        for (var t = owner.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var ft = f.FieldType;
                if (!typeof(Component).IsAssignableFrom(ft) || ft.Assembly != typeof(Component).Assembly || ft == typeof(Transform) || ft.IsAbstract
                    || f.GetValue(owner) as Object || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                var go = Child(owner.transform, f.Name, typeof(RectTransform));
                f.SetValue(owner, ft == typeof(RectTransform) ? go.transform : go.AddComponent(ft));
            }
    }

    // The minimap's panel (map layers, player marker, waypoints, counts): hidden in the scene, shown and hidden by its animator's
    // "show" and "hide" clips (each holds its last frame); the sprite sheet its tiles are cut from (4×4 cells; the fog's base
    // colour at (31, 0), the solid colour at (0, 31)); four waypoint markers, each with its "above" and "below" arrows.
    static void MinimapPanel(Minimap minimap)
    {
        var panel = minimap.mapMain;
        panel.gameObject.SetActive(false);
        minimap.waypointsRoot = Child(panel, "Waypoints", typeof(RectTransform)).transform;
        foreach (var widget in new Component[] { minimap.minimapImage, minimap.minimapHiddenImage, minimap.minimapFogImage, minimap.playerHolder,
            minimap.labelSecrets, minimap.labelEnemies, minimap.labelLoot })
            widget.transform.SetParent(panel, false);
        minimap.imgPlayer.transform.SetParent(minimap.playerHolder, false);
        var clips = new[] { new AnimationClip { name = "hide", length = 0.25f }, new AnimationClip { name = "show", length = 0.25f } };
        for (int i = 0; i < 2; i++)
        {
            clips[i].wrapMode = WrapMode.ClampForever;
            clips[i].SetCurve("mapMain", typeof(GameObject), "m_IsActive", new AnimationCurve(new Keyframe(0f, i)));
        }
        minimap.animator = minimap.gameObject.AddComponent<Animator>();
        minimap.animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
        var sheet = minimap.minimapSprite = new Texture2D(32, 32) { name = "Minimap Sheet" };
        sheet.SetPixel(31, 0, Color.black);
        sheet.SetPixel(0, 31, Color.white);
        Sprite Cell(int x, Color color)
        {
            for (int i = 0; i < 16; i++) sheet.SetPixel(x * 4 + i % 4, 4 + i / 4, color);
            return Sprite.Create(sheet, new Rect(x * 4, 4, 4, 4), Vector2.zero);
        }
        minimap.sWall = Cell(0, Color.white);
        minimap.sGround = Cell(1, Color.gray);
        minimap.sExit = Cell(2, Color.green);
        minimap.sSecret = Cell(3, Color.yellow);
        for (int i = 0; i < 4; i++)
        {
            var waypoint = Child(minimap.waypointsRoot, "Waypoint " + (i + 1), typeof(RectTransform));
            Child(waypoint.transform, "Above", typeof(RectTransform));
            Child(waypoint.transform, "Below", typeof(RectTransform));
            waypoint.SetActive(false);
        }
    }
}
