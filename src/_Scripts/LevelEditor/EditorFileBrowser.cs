/*
 * Window that lists map files from the active adventure's folder and loads or saves the one named
 * in its input field, depending on the serialized type. OnStart pre-creates a pool of entries and
 * wires the action button. Each OnShow rescans the folder into reused entries and reselects the
 * last index. Clicking an entry copies its name into the input field, which SelectedFileName
 * reads, so a typed name works as well. The scroll position is remembered across hides and
 * restored while showing.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class EditorFileBrowser : Window
{
    public enum Type
    {
        open,
        save
    }

    [SerializeField] Type type;
    [SerializeField] TextMeshProUGUI labelTitle;
    [SerializeField] TMP_InputField inputFileName;

    /// <summary>
    /// A comma-separated list without dots, split once in Awake. ValidExtension compares it against
    /// each file's extension after the leading dot is stripped.
    /// </summary>
    [SerializeField] string fileExtensions = "map";
    [SerializeField] GameObject fileEntryPrefab;
    [SerializeField] int itemBuffer = 32;
    [SerializeField] Transform content;
    [SerializeField] Image icon;
    [SerializeField] Button button;
    [SerializeField] Sprite spriteIconSave;
    [SerializeField] Sprite spriteIconLoad;
    [SerializeField] ScrollRect scrollRect;

    List<EditorFileBrowserEntry> entries = new List<EditorFileBrowserEntry>();
    EditorFileBrowserEntry selectedEntry;
    /// <summary>
    /// Kept across shows so that reopening the window reselects the same row. SelectEntry clamps -1
    /// to 0.
    /// </summary>
    int selectionIndex = -1;
    string[] extensions;
    float lastScrollPosition = 1f;

    bool firstTimeShown = false;
    bool entryFix = false;

    public string SelectedFileName
    {
        get { return inputFileName.text; }
        private set { }
    }
    
    void Awake()
    {
        extensions = fileExtensions.Split(','); 
    }

    protected override void OnShown()
    {
        firstTimeShown = true;
    }

    protected override void OnShow()
    {
        RefreshFileList();

        SelectEntry(selectionIndex);
    }

    protected override void OnUpdate()
    {
        // Pins the scroll view to the position saved in OnHide for as long as Showing holds.
        if(Showing)
            scrollRect.verticalNormalizedPosition = lastScrollPosition;
    }

    //This is a fix because setting vert. normalized position just after opening doesnt work right
    //For some reason i have to call this in late update several frames in a row
    void LateUpdate()
    {
        // Runs once in the window's lifetime. After the first show finishes and the window is
        // visible, it jumps the list to the top, and entryFix blocks any repeat.
        if (!entryFix && firstTimeShown && !Showing && Visible)
        {
            scrollRect.verticalNormalizedPosition = 1f;
            firstTimeShown = false;
            entryFix = true;
        }
    }

    protected override void OnHide()
    {
        lastScrollPosition = scrollRect.verticalNormalizedPosition;
    }

    protected override void OnStart()
    {
        for (int i = 0; i < itemBuffer; ++i)
            CreateNewEntry();

        labelTitle.text = type == Type.open ? "Load Map" : "Save Map";

        if (type == Type.open)
        {
            button.onClick.AddListener(LoadMap);
        }
        else
        {
            button.onClick.AddListener(SaveMap);
        }
    }

    void OnEntrySelected(EditorFileBrowserEntry entry, int index)
    {
        if (selectedEntry)
            selectedEntry.Select(false);

        selectedEntry = entry;
        selectionIndex = index;
        inputFileName.SetTextWithoutNotify(entry.FileName);
    }

    EditorFileBrowserEntry CreateNewEntry()
    {
        GameObject entryObject = Instantiate(fileEntryPrefab, content);
        EditorFileBrowserEntry fileEntry = entryObject.GetComponent<EditorFileBrowserEntry>();
        // itemIndex is a new local on each call, so each entry's callback reports its own position
        // in entries. An object without the component is not added, and null is returned.
        int itemIndex;

        if (fileEntry != null)
        {
            entries.Add(fileEntry);
            itemIndex = entries.Count - 1;
            fileEntry.SetOnClickCallback(() => { OnEntrySelected(fileEntry, itemIndex); });
        }

        entryObject.gameObject.SetActive(false);
        return fileEntry;
    }

    EditorFileBrowserEntry GetEntry(int index, bool createIfDoesntExist = false)
    {
        if (index >= entries.Count)
        {
            // An index past the pool either grows it by one entry or returns null.
            if (createIfDoesntExist) return CreateNewEntry();
            return null;
        }

        return entries[index];
    }

    bool ValidExtension(string extension)
    {
        // A null or empty list accepts every extension.
        if (extensions == null || extensions.Length == 0) return true;

        foreach(string ext in extensions)
        {
            if (ext == extension)
                return true;
        }
        return false;
    }

    public void RefreshFileList()
    {
        selectedEntry = null;

        //Hide all entries
        foreach (Transform entry in content)
            entry.gameObject.SetActive(false);

        DirectoryInfo d = new DirectoryInfo(LevelEditor.ActiveAdventure.path);
        FileInfo[] files = d.GetFiles();

        int entryIndex = 0;


        foreach (var file in files)
        {
            // Files with no extension are skipped. Substring(1) drops the dot, so "level.map" is
            // checked as "map" and listed as "level".
            if (file.Extension.Length > 0 && ValidExtension(file.Extension.Substring(1)))
            {
                string fileName = Path.GetFileNameWithoutExtension(file.FullName);


                EditorFileBrowserEntry entry = GetEntry(entryIndex, true);
                System.DateTime dateTime = file.LastWriteTime;
                // Formats the timestamp as DD-MM-YYYY HH:MM inside a monospaced span.
                string dateTimeText = $"<mspace=14>" +
                                    $"{dateTime.Day.ToString("00")}-" +
                                    $"{dateTime.Month.ToString("00")}-" +
                                    $"{dateTime.Year.ToString()} " +
                                    $"{dateTime.Hour.ToString("00")}:" +
                                    $"{dateTime.Minute.ToString("00")}</mspace>";

                entry.Setup(fileName, file.Extension.Substring(1, file.Extension.Length - 1), dateTimeText);
                entry.gameObject.SetActive(true);
                ++entryIndex;
            }
        }
    }

    void SaveMap()
    {
        // The window closes only when LevelEditor reports success; otherwise it stays open with
        // the name intact.
        if (LevelEditor.SaveMap(SelectedFileName, false))
        {
            Hide();
        }
    }

    void LoadMap()
    {
        if (LevelEditor.LoadMap(SelectedFileName, false))
        {
            Hide();
        }
    }

    void SelectEntry(int index)
    {
        if (entries.Count == 0) return;

        // Clamps into the entry pool, so the initial -1 selects row 0 on the first show.
        selectionIndex = Mathf.Clamp(index, 0, entries.Count - 1);
        entries[selectionIndex].Select(true);
        selectedEntry = entries[selectionIndex];
    }
}
