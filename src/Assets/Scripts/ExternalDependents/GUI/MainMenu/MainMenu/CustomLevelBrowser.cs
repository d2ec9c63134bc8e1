/*
 * Lists installed mod.io adventures and local adventures as LevelEntry rows, links their up and
 * down navigation, and scrolls them a page at a time. Hovering or focusing a row calls the static
 * OnLevelSelected through instance, which fills the info labels and the best score and time.
 * Confirming stores the chosen adventure in LiveData and hands control to the main menu. The
 * goingToDifficulty flag tells OnBack whether the window is closing to go forward or back.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using ModIO;

public class CustomLevelBrowser : MenuSection
{
    /// <summary>
    /// Set in Awake and Initialize; the static OnLevelSelected and LevelEntry.ConfirmSelection
    /// reach the browser only through this field.
    /// </summary>
    public static CustomLevelBrowser instance;

    [SerializeField] GameObject prefabLevelEntry;
    [SerializeField] RectTransform levelsContainer;
    [SerializeField] Window window;
    [SerializeField] MainMenu mainMenu;
    [SerializeField] MenuScroller scroller;
    [Header("About Field")]
    [SerializeField] TextMeshProUGUI labelTitle;
    [SerializeField] TextMeshProUGUI labelAuthor;
    [SerializeField] TextMeshProUGUI labelDescription;
    [SerializeField] TextMeshProUGUI labelScore;
    [SerializeField] TextMeshProUGUI labelTime;
    [SerializeField] MainMenuButton buttonBack;
    [SerializeField] NavigationGroup navigationGroup;

    List<LevelEntry> levelEntries;
    int pageOffset;
    /// <summary>
    /// These are defaults. RefreshEntries replaces itemHeight with the prefab row height, and
    /// itemsPerPage is the number of rows visible without scrolling.
    /// </summary>
    float itemHeight = 34f;
    int itemsPerPage = 11;

    ModIO.UserInstalledMod[] mods;

    public LevelEntry SelectedLevel => selectedLevel;

    LevelEntry selectedLevel;
    private bool Initialized => levelEntries != null;
    private int LevelsCount => levelEntries.Count;

    private void Awake()
    {
        instance = this;
        // Entries exist here only if Initialize ran before Awake. In that case the first row
        // becomes the navigation start and is selected.
        if (levelEntries == null) return;

        if (levelEntries.Count > 0)
        {
            navigationGroup.SetFirstSelected(levelEntries[0]);
            navigationGroup.SelectFirstOne();
            levelEntries[0].Select(true, true);
        }
    }

    public void Initialize()
    {
        instance = this;
        // Builds the list only once. Later refreshes go through Show.
        if (levelEntries == null)
        {
            levelEntries = new List<LevelEntry>();
            RefreshEntries();
        }
    }

    private void RefreshEntries()
    {
        if (levelEntries == null)
            levelEntries = new List<LevelEntry>();

        // Each mod directory goes to UserContentData.AddModIoMeta before ListAdventures reads
        // UserContentData.modsIoMeta.
        mods = ModIOUnity.GetInstalledModsForUser(out Result result, false);

        if (mods != null)
            foreach (var mod in mods)
                UserContentData.AddModIoMeta(mod.directory);

        // mod.io adventures are added first, so they sit above local ones. Path duplicates are
        // skipped, so a repeated refresh adds no new rows for adventures already listed.
        ListAdventures(GamePaths.PathUserContent, CustomLevelType.modIo);
        ListAdventures(GamePaths.PathUserContent, CustomLevelType.local);

        itemHeight = prefabLevelEntry.GetComponent<RectTransform>().sizeDelta.y;

        // Fewer rows than a page need no scrolling. For example, 8 entries give 8 - 11 = -3, and
        // the scroller is hidden.
        if (levelEntries.Count - itemsPerPage < 0)
            scroller.gameObject.SetActive(false);

        scroller.Setup(levelEntries.Count - itemsPerPage, OnValueChanged);
    }

    void ListAdventures(string path, CustomLevelType customLevelType)
    {
        // modio
        foreach (var meta in customLevelType == CustomLevelType.modIo ? UserContentData.modsIoMeta : UserContentData.adventuresMeta)
        {
            // An adventure without map files gets no row. A listed row points at the adventure's
            // first map file.
            if (meta.mapsFiles.Count == 0) continue;
            if (levelEntries.Exists(x => x.meta.path == meta.path)) continue;

            var entry = Instantiate(prefabLevelEntry, levelsContainer).GetComponent<LevelEntry>();
            entry.Setup(meta.name, meta.path + "/" + meta.mapsFiles[0]);
            entry.SetCustomLevelType(customLevelType);
            entry.meta = meta;
            levelEntries.Add(entry);
        }

        // The whole chain is relinked after every call. Each row's down goes to the next row, and
        // the last row links down to the back button and back up again.
        for (int i = 0; i < levelEntries.Count; i++)
        {
            if (i == levelEntries.Count - 1)
            {
                levelEntries[i].down = buttonBack;
                buttonBack.up = levelEntries[i];
            }
            else
            {
                levelEntries[i].down = levelEntries[i + 1];
                levelEntries[i + 1].up = levelEntries[i];
            }
        }
    }

    void ListLevels(string path, CustomLevelType customLevelType)
    {
        // Adds one row per *.map file directly in path. The label is the file name without its
        // four-character ".map" extension.
        DirectoryInfo levelDirectoryInfo = new DirectoryInfo(path);
        FileInfo[] fileInfos = levelDirectoryInfo.GetFiles("*.map");
        foreach (FileInfo info in fileInfos)
        {
            string fileName = info.Name.Substring(0, info.Name.Length - 4);  // remove extension

            var entry = Instantiate(prefabLevelEntry, levelsContainer).GetComponent<LevelEntry>();
            entry.Setup(fileName, info.FullName);
            entry.SetCustomLevelType(customLevelType);
            levelEntries.Add(entry);
        }
    }

    void Start()
    {
        Initialize();
    }

    void Update() { }

    void OnValueChanged()
    {
        pageOffset = scroller.Value;
        // For example, a scroller value of 3 with a row height of 34 raises the container 102
        // units, so the fourth row is at the top.
        levelsContainer.anchoredPosition = Vector2.up * pageOffset * itemHeight;
    }

    /// <summary>
    /// LevelEntry.Select(true) calls this before marking itself selected. Deselecting the previous
    /// row first keeps only one row selected.
    /// </summary>
    public static void OnLevelSelected(LevelEntry entry)
    {
        if (instance.selectedLevel)
        {
            instance.selectedLevel.Select(false, true);
        }
        instance.selectedLevel = entry;

        instance.labelTitle.text = entry.meta.name;
        instance.labelAuthor.text = entry.meta.author;
        instance.labelDescription.text = entry.meta.description;

        // FileName holds the adventure name that ListAdventures passed to Setup. With no stored
        // data, both labels show "-".
        var data = ProfileManager.GetCustomLevelData(entry.FileName);

        instance.labelScore.text = (data != null) ? data.bestScore.ToString() : "-";
        instance.labelTime.text = (data != null) ? GameUtil.FormatTime(data.bestTime) : "-";
    }

    public void PlayLevel()
    {
        Confirm();
    }

    internal void Show(bool refreshEntries = true)
    {
        // Clears the flag left by Confirm, so a later OnBack restores the default look again.
        goingToDifficulty = false;
        window.Show();
        if (refreshEntries)
            RefreshEntries();
    }

    bool goingToDifficulty;

    void Confirm()
    {
        // A level must be selected. The flag is set before Hide so OnBack skips
        // ChangeLookToDefault while moving on to the next screen.
        goingToDifficulty = true;
        LiveData.SelectAdventure(selectedLevel.meta);
        mainMenu.OnCustomLevel();
        window.IgnoreNextHideEvent();
        window.Hide();
    }

    public void OnBack()
    {
        if (!goingToDifficulty)
        {
            mainMenu.ChangeLookToDefault();
        }
    }
    /// <summary>
    /// Returns to the menu section and then reopens the user content section.
    /// </summary>
    public override void OnBackButton()
    {
        mainMenu.ShowSection_Menu();
        mainMenu.ShowSection_UserContent();
    }
}
