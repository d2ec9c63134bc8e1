/*
 * Builds the main menu's sections from code: each builder makes child GameObjects under the given
 * parent, adds the section's component, passes its members by name to Set, and returns the
 * component or transform for the caller to keep. SettingsSection is the one with state: its local
 * Slider, Toggle and Selector functions add rows to groups[current] and collect them in rows.
 * EndGroup links that list, clears it and moves current on, so rows must be made group by group in
 * tab order, with one EndGroup after each group. Back buttons and the changelog's hide event lead
 * back to MainMenu methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// The main menu's sections (settings, leaderboards, load browser, custom adventures, difficulty, changelog): their rows and events.
public static partial class Scenes
{
    // Settings: tabs, four groups of rows (each a navigation group: arrow keys move and change, Enter toggles), Back; Escape leaves.
    static MenuSettings SettingsSection(Transform parent, MainMenu menu)
    {
        var settings = Section<MenuSettings>(parent, "Section Settings", false);
        Set(settings, "mainMenu", menu);
        settings.keyBindings = KeyBindingsSection(settings);
        var tabs = Child(settings.transform, "Tabs", typeof(RectTransform)).transform;
        string[] names = { "Gameplay", "Video", "Audio", "Input" };
        // The three arrays share an index: entry i is the tab, row group and command bar named
        // names[i], so index 3 is Input.
        var groups = new Transform[4];
        var commands = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            // A copy for each pass: the lambda would otherwise capture the single loop variable i,
            // and every tab would call ShowGroup(4) once the loop ends.
            int index = i;
            Button(tabs, names[i], () => settings.ShowGroup(index));
            groups[i] = Child(settings.transform, "Group " + names[i], typeof(RectTransform)).transform;
            groups[i].gameObject.SetActive(false);
            commands[i] = Child(settings.transform, "Commands " + names[i], typeof(RectTransform)).transform;
            // Each command bar gets its own Back button, and all four call the same OnBackButton.
            Button(commands[i], "Back", settings.OnBackButton);
        }
        // Only the Input bar (index 3) gets a Key Bindings button.
        Button(commands[3], "Key Bindings", () => settings.ShowKeybindings(true));
        Set(settings, "groupGameplay", groups[0]); Set(settings, "groupVideo", groups[1]);
        Set(settings, "groupAudio", groups[2]); Set(settings, "groupInput", groups[3]);
        Set(settings, "buttonsCommands", commands);

        var rows = new List<NavigationObject>();
        // Index into groups: the row helpers place rows into groups[current] and EndGroup raises
        // it, so after the fourth EndGroup any further row would index past the array.
        int current = 0; // the group being built
        // The step depends on integral: Gore Amount (max 3, integral) gets 1/3 ≈ 0.333, while
        // every non-integral slider steps by 0.1 whatever its max. Decimals show only when the
        // slider is non-integral with max ≤ 10, so Mouse Sensitivity (10) shows them and the
        // volumes (100) do not.
        SettingsSlider Slider(string label, float max, bool integral = false, UnityAction changed = null)
        {
            var row = Child(groups[current], label, typeof(RectTransform)).AddComponent<SettingsSlider>();
            Set(row, "label", Text(row.transform, "Label", label));
            Set(row, "labelValue", Text(row.transform, "Label Value", ""));
            Set(row, "slider", Child(row.transform, "Slider", typeof(RectTransform), typeof(Slider)).GetComponent<Slider>());
            Set(row, "displayRange", new RangeFloat(0f, max));
            Set(row, "integralValue", integral);
            Set(row, "showDecimalPoint", !integral && max <= 10f);
            Set(row, "tickValueChange", integral ? 1f / max : 0.1f);
            // Each row gets its own event; with no callback it stays empty rather than null.
            var onChanged = new UnityEvent();
            if (changed != null) onChanged.AddListener(changed);
            Set(row, "onValueChanged", onChanged);
            rows.Add(row);
            return row;
        }
        Toggle Toggle(string label, UnityAction changed = null)
        {
            var row = Child(groups[current], label, typeof(RectTransform), typeof(Toggle));
            var check = row.AddComponent<SettingsCheckbox>();
            var toggle = row.GetComponent<Toggle>();
            Set(check, "toggle", toggle);
            Set(check, "label", Text(row.transform, "Label", label));
            // The toggle's event passes a bool; the lambda drops it to fit the parameterless
            // callback.
            if (changed != null) toggle.onValueChanged.AddListener(_ => changed());
            rows.Add(check);
            return toggle;
        }
        // Each value's numValue is its position: Window Mode maps Windowed to 0, Fullscreen Window
        // to 1 and Exclusive Fullscreen to 2. Resolution and Crosshair pass no values, so their
        // lists start empty here.
        SelectorBar Selector(string label, UnityAction changed, params string[] values)
        {
            var row = Child(groups[current], label, typeof(RectTransform)).AddComponent<SelectorBar>();
            Set(row, "mainLabel", Text(row.transform, "Label", label));
            Set(row, "label", Text(row.transform, "Label Value", ""));
            Set(row, "buttonLeft", Child(row.transform, "<", typeof(RectTransform), typeof(Button)).GetComponent<Button>());
            Set(row, "buttonRight", Child(row.transform, ">", typeof(RectTransform), typeof(Button)).GetComponent<Button>());
            Set(row, "image", Child(row.transform, "Image", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            var onChanged = new UnityEvent();
            if (changed != null) onChanged.AddListener(changed);
            Set(row, "onSelectionChanged", onChanged);
            var list = new List<SelectorBar.ValueData>();
            for (int i = 0; i < values.Length; i++) list.Add(new SelectorBar.ValueData { displayValue = values[i], numValue = i });
            Set(row, "values", list);
            rows.Add(row);
            return row;
        }
        // Each group's rows link up and down; the group starts on its first row and answers to the settings section.
        void EndGroup()
        {
            var group = groups[current].gameObject.AddComponent<NavigationGroup>();
            Set(group, "sectionOwner", settings);
            // rows[0] needs at least one row since the last EndGroup, or this throws
            // ArgumentOutOfRangeException; each call below follows some rows.
            Set(group, "firstSelected", rows[0]);
            // Links neighbours in build order: Gameplay's eight rows get seven pairs, and the
            // first row's up and the last row's down are not set here.
            for (int i = 1; i < rows.Count; i++) { rows[i - 1].down = rows[i]; rows[i].up = rows[i - 1]; }
            // Clearing keeps the groups apart: without it, the next group's firstSelected would be
            // this group's first row and its links would cross groups.
            rows.Clear();
            current++;
        }

        // Build order is navigation order: each group's rows below are added top to bottom before
        // its EndGroup.
        settings.sliderWeaponBobbing = Slider("Weapon Bobbing", 1f);
        settings.sliderCameraBobbing = Slider("Camera Bobbing", 1f);
        settings.sliderScreenFlashFactor = Slider("Screen Flash", 1f);
        settings.toggleScreenFlashColors = Toggle("Screen Flash Colors");
        settings.sliderGoreAmount = Slider("Gore Amount", 3f, true);
        settings.toggleAutoswitchWeapons = Toggle("Auto Switch Weapons");
        settings.toggleTime = Toggle("Show Time", settings.OnToggleGameplayTimer);
        settings.toggleScore = Toggle("Show Score", settings.OnToggleScore);
        EndGroup();
        // Made with max 1, then only the range and the decimal point are replaced, so its step
        // stays at the 0.1 that Slider set for a non-integral slider.
        settings.sliderFOV = Slider("Field Of View", 1f);
        Set(settings.sliderFOV, "displayRange", new RangeFloat(60f, 100f)); // degrees, as GameSettings.FovValues (Start sets them after the first label)
        Set(settings.sliderFOV, "showDecimalPoint", false);
        settings.selectorResolution = Selector("Resolution", settings.OnResolutionChanged);
        settings.selectorWindowMode = Selector("Window Mode", settings.OnWindowModeChanged, "Windowed", "Fullscreen Window", "Exclusive Fullscreen");
        settings.toggleLighting = Toggle("Retro Lighting", settings.OnToggleLightingChanged);
        settings.selectorCrosshair = Selector("Crosshair", null);
        EndGroup();
        // All four volume sliders share one change handler.
        settings.sliderVolumeMaster = Slider("Master Volume", 100f, false, settings.OnVolumeSliderChanged);
        settings.sliderVolumeMusic = Slider("Music Volume", 100f, false, settings.OnVolumeSliderChanged);
        settings.sliderVolumeSound = Slider("Sound Volume", 100f, false, settings.OnVolumeSliderChanged);
        settings.sliderVolumeAmbient = Slider("Ambient Volume", 100f, false, settings.OnVolumeSliderChanged);
        EndGroup();
        settings.toggleInvertMouseY = Toggle("Invert Mouse Y");
        settings.sliderMouseSensitivity = Slider("Mouse Sensitivity", 10f);
        settings.toggleAutorun = Toggle("Autorun");
        settings.sliderGamepadSensitivity = Slider("Gamepad Sensitivity", 10f);
        EndGroup();
        // Apply sits on the section's root, outside every group and command bar, and is stored by
        // its transform.
        settings.buttonApply = Button(settings.transform, "Apply", settings.OnApply).transform;
        return settings;
    }

    // Leaderboards: a window of score rows (rank, name, score) and the player's own row; Escape or Back returns.
    static Leaderboards LeaderboardsSection(Transform parent, MainMenu menu)
    {
        var board = Section<Leaderboards>(parent, "Leaderboards", false);
        Set(board, "window", HiddenWindow(board));
        Set(board, "mainMenu", menu);
        var content = Child(board.transform, "Content", typeof(RectTransform)).transform;
        Set(board, "catContent", content);
        Set(board, "catLoading", Text(board.transform, "Loading", "Loading...").transform);
        var scores = Child(content, "Scores", typeof(RectTransform)).GetComponent<RectTransform>();
        Set(board, "scoreContainer", scores);
        // Eleven fixed rows, Score 1 to Score 11, go inside the scores container; the player's row
        // below sits in content, outside it.
        for (int i = 0; i < 11; i++) ScoreRow(scores, "Score " + (i + 1));
        Set(board, "yourEntry", ScoreRow(content, "Your Score"));
        Button(board.transform, "Back", board.OnBackButton);
        Set(board, "scroller", Child(board.transform, "Scroller", typeof(RectTransform)).AddComponent<MenuScroller>());
        Widgets(board);
        return board;
    }

    // A leaderboard row: rank, name, score and medal icon.
    static ScoreEntry ScoreRow(Transform rowParent, string name)
    {
        var row = Child(rowParent, name, typeof(RectTransform)).AddComponent<ScoreEntry>();
        Set(row, "labelId", Text(row.transform, "Rank", ""));
        Set(row, "labelName", Text(row.transform, "Name", ""));
        Set(row, "labelScore", Text(row.transform, "Score", ""));
        Set(row, "imgIcon", Child(row.transform, "Icon", typeof(RectTransform), typeof(Image)).GetComponent<Image>());
        return row;
    }

    // Custom adventures (installed mod.io adventures): a window listing one entry per adventure, its details, Back.
    static CustomLevelBrowser CustomLevelsSection(Transform parent, MainMenu menu)
    {
        var browser = Section<CustomLevelBrowser>(parent, "Custom Level Browser", false);
        Set(browser, "window", HiddenWindow(browser));
        Set(browser, "mainMenu", menu);
        // Resources.Load returns null when no asset is at that path.
        Set(browser, "prefabLevelEntry", Resources.Load<GameObject>("UI/Level Entry"));
        Set(browser, "levelsContainer", Child(browser.transform, "Levels", typeof(RectTransform)).GetComponent<RectTransform>());
        // Each string is both the member passed to Set and the child label's name.
        foreach (var label in new[] { "labelTitle", "labelAuthor", "labelDescription", "labelScore", "labelTime" })
            Set(browser, label, Text(browser.transform, label, ""));
        Set(browser, "buttonBack", Button(browser.transform, "Back", browser.OnBackButton));
        // Unlike the settings groups, this group gets no firstSelected here.
        var navigation = browser.gameObject.AddComponent<NavigationGroup>();
        Set(navigation, "sectionOwner", browser);
        Set(browser, "navigationGroup", navigation);
        Set(browser, "scroller", Child(browser.transform, "Scroller", typeof(RectTransform)).AddComponent<MenuScroller>());
        Widgets(browser);
        return browser;
    }

    // The difficulty of a custom adventure: a choice starts it; Back returns to the list.
    static Transform DifficultySection(Transform parent, MainMenu menu)
    {
        var section = Section<NavigationGroup>(parent, "Section Difficulty", false);
        // The three choices pass 0, 1 and 2 to OnDifficultySelectedCustom; Easy is the section's
        // first selection.
        var easy = Button(section.transform, "Easy", () => menu.OnDifficultySelectedCustom(0));
        Set(section, "firstSelected", easy);
        Button(section.transform, "Normal", () => menu.OnDifficultySelectedCustom(1));
        Button(section.transform, "Hard", () => menu.OnDifficultySelectedCustom(2));
        Button(section.transform, "Back", menu.ShowSection_CustomLevelsRaw);
        Column(section.transform);
        return section.transform;
    }

    // Saved games to load: the browser with its slots (the save files in <persistent>/Saves), answering to the main menu.
    static SaveGameBrowser LoadGameSection(Transform parent, MainMenu menu)
    {
        // The main menu has no GameMenu, so SaveBrowser gets null, and a load browser gets twelve
        // slots.
        var browser = SaveBrowser(parent, null, SaveGameBrowser.Type.load);
        Set(browser, "mainMenu", menu);
        browser.GetComponent<Window>().hideOnStart = false;
        return browser;
    }

    // A window on a section that is hidden in the scene: it shows when the section's Show calls it (no hiding on its first start).
    static Window HiddenWindow(Component section)
    {
        // Added on the section's own object, so the window and the section share one GameObject.
        var window = section.gameObject.AddComponent<Window>();
        window.hideOnStart = false;
        return window;
    }

    // The menu's windows: the changelog with its text (Escape or Back closes it, the menu comes back on its hide event),
    // the welcome and demo-end messages (empty here: they hide on their first start), and the mod.io browser.
    static void MenuWindows(Transform parent, MainMenu menu)
    {
        menu.welcomeMessage = Section<Window>(parent, "Welcome Message", false);
        menu.demoEndMessage = Section<Window>(parent, "Demo End Message", false);
        foreach (var w in new[] { menu.welcomeMessage, menu.demoEndMessage }) Widgets(w);
        // The chained assignment stores the window in menu.changelog and keeps a local handle for
        // the lines below.
        var window = menu.changelog = Section<Window>(parent, "Changelog", false);
        window.hideOnStart = false;
        Text(window.transform, "Title", "Changelog");
        // The text asset is read once, at build time; a missing UI/Changelog asset makes .text
        // throw NullReferenceException.
        Text(window.transform, "Text", Resources.Load<TextAsset>("UI/Changelog").text);
        // A new event replaces any earlier one, so ShowMenu is its only listener.
        window.EventOnHide = new UnityEvent();
        window.EventOnHide.AddListener(menu.ShowMenu);
        Button(window.transform, "Back", window.Hide);
        Widgets(window);
        // The mod.io browser is built under the same parent and stored on the menu.
        menu.browser = ModIoBrowser(parent);
    }
}
