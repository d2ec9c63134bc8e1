/*
 * Lists save files from the saves folder in the fixed set of slot entries found under
 * savesContainer, then loads or writes a save depending on the inspector's type. Initialize runs
 * from Start or the first Show, collects the entries and sizes meta to match; ListLevels resets
 * every entry to empty and fills meta and entries from the files. Entries call back into
 * OnSaveGameSelected when selected and ConfirmSaveSlot when clicked. Confirming goes to PlayLevel
 * for loading, or to SaveGame_Selection and then OnSaveGame for saving. meta and saveGameEntries
 * share indices, so one slot number picks both a record and its UI entry.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.UIElements;

public class SaveGameBrowser : MenuSection
{
    /// <summary>
    /// Decides whether empty slots stay selectable, and whether auto and quick saves take the first
    /// slots.
    /// </summary>
    public enum Type
    {
        save,
        load,
    }

    [SerializeField] private GameObject prefabSaveGameEntry = null;
    [SerializeField] private RectTransform savesContainer = null;
    [SerializeField] private Window window = null;
    [SerializeField] private MainMenu mainMenu=null;
    [SerializeField] private GameMenu gameMenu = null;
    [SerializeField] private SaveGameEntry newSaveEntry=null;
    [SerializeField] private Type type = Type.load;

    [Header("About Field")]
    [SerializeField] private Transform saveDetails;
    [SerializeField] private TextMeshProUGUI labelDifficulty;
    [SerializeField] private TextMeshProUGUI labelTime;
    [SerializeField] private TextMeshProUGUI labelScore;
    [SerializeField] private RawImage thumbnail;
    [SerializeField] private Texture2D thumnbailPlaceholder;
    [SerializeField] private Material matPlaceholder;

    private SaveGameEntry [] saveGameEntries=null;
    /// <summary>
    /// Parallel to saveGameEntries: meta[i] is the record shown by entry i. It stays null for a
    /// slot that has had no file, and the selection and overwrite checks use that null to spot an
    /// empty slot.
    /// </summary>
    private SaveGame.SaveMeta[] meta = null;
    private SaveGameEntry selectedSave;
    public SaveGameEntry SelectedSave { get => selectedSave; }
    
    bool Initialized { get => saveGameEntries != null; }

    void Initialize()
    {
        // meta doubles as the already-initialized flag; Show checks it as well, to choose between
        // Initialize and a plain rescan.
        if (meta != null)
            return;

        // Passing true includes inactive entries, so hidden slots still get a place in the slot
        // array.
        saveGameEntries = savesContainer.GetComponentsInChildren<SaveGameEntry>(true);
        meta = new SaveGame.SaveMeta[saveGameEntries.Length];

        ListLevels(GamePaths.PathSaves);
        // -- if is in loading mode
        if (type == Type.load)
        {
            // Select ignores an entry that is still empty in load mode, so this only highlights
            // slot 0 when a file filled it.
            saveGameEntries[0].Select(true);
            return;
        }
        
        // In save mode the details panel starts hidden and the preview shows the placeholder
        // texture and animated material until a slot is picked.
        thumbnail.texture = thumnbailPlaceholder;
        thumbnail.material = matPlaceholder;
        saveDetails.gameObject.SetActive(false);

    }

    public override void OnBackButton()
    {
        // From the main menu this returns to the main menu section; in game it shows the game
        // menu's main section and deactivates this object. In both cases the window is then hidden
        // through HideInstantly.
        if (GameStateManager.CurrentGameState == GameState.Type.mainMenu)
        {
            mainMenu.ShowSection_Menu();
            mainMenu.ShowMenu();
        }
        else
        {
            gameMenu.ShowSection_Main();
            gameObject.SetActive(false);
        }

        window.HideInstantly();
    }

    private void Update()
    {
        // Feeds unscaled real time into the placeholder material's _FxTime each frame, so its
        // effect keeps moving even when the game's time scale is zero.
        matPlaceholder.SetFloat("_FxTime", Time.realtimeSinceStartup);
    }
    
    private void RefreshSlot(string path, int slot)
    {
        // The name is built as game<slot>.sav, so slot 2 reads "game2.sav". path is joined by
        // plain concatenation and must already end in a separator.
        FileInfo file = new FileInfo(path+"game" + slot + ".sav");
        UpdateSlot(file, slot);
    }

    private void UpdateSlot(FileInfo fileInfo, int slot)
    {
        if (meta[slot] == null)
        {
            meta[slot] = new SaveGame.SaveMeta();
        }

        // GetMeta gets the name without its extension ("game2" for "game2.sav") and the existing
        // record, and its return replaces meta[slot].
        meta[slot] = SaveGame.GetMeta(fileInfo.Name.Split('.')[0], meta[slot]);
        // The file's last write time, stored as a DateTime binary value, is what the entry shows
        // as the save date.
        meta[slot].saveDate = fileInfo.LastWriteTime.ToBinary();
        saveGameEntries[slot].Setup(meta[slot]);
    }
    
    void ListLevels(string path)
    {
        DirectoryInfo dir = new DirectoryInfo(path);
        FileInfo[] info = dir.GetFiles("*.sav");

        // Every entry is reset to empty before the files are read, so an entry whose file has gone
        // shows as empty; in save mode the flag keeps empty entries selectable.
        for (int i = 0; i < saveGameEntries.Length; i++)
        {
            saveGameEntries[i].SetEmpty(type==Type.save);
            saveGameEntries[i].SetBrowser(this);
        }

        FileInfo fileAuto = null;
        FileInfo fileQuick = null;
        int slost_Offset = 0;
        // In load mode the autosave takes slot 0 and the quick save takes the next free slot, and
        // numbered saves move down past both.
        if (type == Type.load)
        {
            for (int i = 0; i < info.Length; i++)
            {
                string autoQuick = info[i].Name.Split('.')[0];
                if (autoQuick == "quick")
                    fileQuick = info[i];
                else if (autoQuick == "auto")
                    fileAuto = info[i];
            }

            // For example, with both auto.sav and quick.sav present the offset is 2, so game0.sav
            // lands in slot 2.
            slost_Offset = fileQuick == null ? 0 : 1;  // used to add more safe spots on the meta array for the auto saves quick saves
            if (fileAuto != null)
                slost_Offset += 1;
            
            if (fileAuto != null)
            {
                if (meta[0] == null)
                {
                    meta[0] = new SaveGame.SaveMeta();
                }

                meta[0] = SaveGame.GetMeta(fileAuto.Name.Split('.')[0], meta[0]);
                if (meta[0] != null)
                {
                    meta[0].saveName = "Autosave";
                    meta[0].saveDate = fileAuto.LastWriteTime.ToBinary();
                    saveGameEntries[0].Setup(meta[0]);
                }
            }

            if (fileQuick != null)
            {
                // The quick save follows the autosave: index 1 when auto.sav exists, otherwise 0.
                int sloqQick_Offset = fileAuto == null ? 0 : 1;
                if (meta[sloqQick_Offset] == null)
                {
                    meta[sloqQick_Offset] = new SaveGame.SaveMeta();
                }
                if (meta[sloqQick_Offset] != null)
                {
                    meta[sloqQick_Offset] = SaveGame.GetMeta(fileQuick.Name.Split('.')[0], meta[sloqQick_Offset]);
                    if (meta[sloqQick_Offset] != null)
                    {
                        meta[sloqQick_Offset].saveName = "Quick Save";
                        meta[sloqQick_Offset].saveDate = fileQuick.LastWriteTime.ToBinary();
                        saveGameEntries[sloqQick_Offset].Setup(meta[sloqQick_Offset]);
                    }
                }
            }
        }

        for (int i = 0; i < info.Length; i++)
        {
           
            string autoQuick = info[i].Name.Split('.')[0];
            if (autoQuick == "quick" || autoQuick == "auto")
                continue;
            
            // ---- Normal saves
            int slot = Int32.Parse(autoQuick.Substring(4, 1)) + slost_Offset;
                
            if (meta[slot] == null)
            {
                meta[slot] = new SaveGame.SaveMeta();
            }

            if (meta[slot] != null)
            {
                meta[slot] = SaveGame.GetMeta(info[i].Name.Split('.')[0], meta[slot]);
                if (meta[slot] != null)
                {
                    meta[slot].saveDate = info[i].LastWriteTime.ToBinary();
                    saveGameEntries[slot].Setup(meta[slot]);
                }
            }
        }
    }

    private void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Linear search by reference; an entry not in the list falls back to index 0.
    /// </summary>
    int GetIndex(SaveGameEntry entry)
    {
        for (int i = 0; i < saveGameEntries.Length; i++)
        {
            if (saveGameEntries[i] == entry)
                return i;
        }

        return 0;
    }

    /// <summary>
    /// In load mode this asks before PlayLevel, warning about lost progress when not in the main
    /// menu. In save mode it goes straight to SaveGame_Selection, which only asks when a slot would
    /// be overwritten.
    /// </summary>
    public void ConfirmSaveSlot(SaveGameEntry entry)
    {
        selectedSave = entry;
        
        if (type == Type.load)
        {
            if (GameStateManager.CurrentGameState == GameState.Type.mainMenu)
                MessageBox.ShowConfirmation(selectedSave.FileName, "Are you sure you want to load this game?", () => { PlayLevel(); }, null);
            else
                MessageBox.ShowConfirmation(selectedSave.FileName,
                    "Are you sure you want to load this game? All the current progress will be lost.",
                    () => { PlayLevel(); }, null);
        }
        else
        {
            SaveGame_Selection();
        }
    }

    /// <summary>
    /// Called from SaveGameEntry.Select. A slot with a record fills the details panel and becomes
    /// selectedSave, and the previous selection is deselected. An empty slot hides the panel; in
    /// save mode it still becomes the selection and shows the placeholder preview, and in load mode
    /// nothing else changes.
    /// </summary>
    public void OnSaveGameSelected(SaveGameEntry entry)
    {
        int index = GetIndex(entry);
        saveDetails.gameObject.SetActive(meta[index]!=null);
        
        if (meta[index] != null)
        {
            if (selectedSave)
                selectedSave.Select(false);
            
            selectedSave = entry;
            
            SaveGame.SaveMeta m = meta[index];
            thumbnail.texture = m.thumbnail;
            thumbnail.material = null;
            labelDifficulty.text = m.difficulty.ToString();
            labelScore.text = m.score.ToString();
            labelTime.text = GameUtil.FormatTimeDetailed((uint)m.gameplayTime);
        }
        else if (type == Type.save )
        {
            if (selectedSave)
                selectedSave.Select(false);
            
            selectedSave = entry;
            thumbnail.texture = thumnbailPlaceholder;
            thumbnail.material = matPlaceholder;
        }
    }
    
    /// <summary>
    /// Writes the slot, rescans just that slot's file so its entry shows the new data, then closes
    /// the browser and hides the game menu.
    /// </summary>
    public void OnSaveGame(int slot)
    {
        SaveGame.SaveNewGame(slot);
        
        RefreshSlot(GamePaths.PathSaves, slot);

        gameObject.SetActive(false);
        gameMenu.Show(false); // hide the menu
    }

    public void SaveGame_Selection()
    {
        // The index is taken once here and captured by the lambda, so the confirmed overwrite
        // writes the slot that was chosen when the dialog opened.
        int index = GetIndex(selectedSave);

        if (meta[index] != null)
        {
            MessageBox.ShowConfirmation("Overwrite?", "Are you sure you want to override an existing save? All the previous progress will be lost.", () =>
            {
                OnSaveGame(index);
            }, null);
        }
        else
            OnSaveGame(index);
    }
    
    public void PlayLevel()
    {
        // From the main menu, the file is queued through LiveData and mainMenu.OnLoadGame takes
        // over, with IgnoreNextHideEvent called before Hide. In game, studio-level achievements
        // are committed first, then the save is loaded directly.
        int index = GetIndex(selectedSave);

        if (GameState.currentState.type == GameState.Type.mainMenu)
        {
            LiveData.PrepareLoadGame(meta[index].fileName);
            mainMenu.OnLoadGame();
            window.IgnoreNextHideEvent();
            window.Hide();
        }
        else
        {
            // --- is on the game menu
            if (LiveData.CurrentGameType == GameType.studioLevel)
            {
                // commit changes for the achievement 'ShortCircus', this call is a waste of resources if player is not playing the studio level, but is nessesary for safety
                ZENVOTRO.Achievements.CommitChanges();
            }
            
            LiveData.PrepareLoadGame(meta[index].fileName);
            SaveGame.Load(LiveData.SaveGameFile);
        }
    }

    internal void Show()
    {
        // The first call initializes; later calls rescan the folder, so new or rewritten saves
        // appear each time the browser opens.
        if (meta == null)
            Initialize();
        else
        {
            ListLevels(GamePaths.PathSaves);
        }
        
        window.Show();

        if (type == Type.load)
        {
            int i = 0;
            foreach (SaveGame.SaveMeta entry in meta)
            {
                if (entry != null)
                {
                    saveGameEntries[i].Select(true);
                    break;
                }

                i++;
            }

            // i only reaches meta.Length when the loop ran to the end without finding any record,
            // which means there is nothing to preview.
            if (i == meta.Length)
            {
                thumbnail.texture = thumnbailPlaceholder;
                thumbnail.material = matPlaceholder;
                saveDetails.gameObject.SetActive(false);
            }
        }
        else
        {

            // In save mode any earlier selection is cleared, so no slot starts highlighted.
            if (SelectedSave)
            {
                SelectedSave.Select(false);
                selectedSave = null;
            }

            return;
        }
    }

    /// <summary>
    /// Acts only while the window is shown, and repeats ConfirmSaveSlot's branches for the current
    /// selectedSave instead of a newly clicked entry.
    /// </summary>
    public override void OnConfirm()
    {
        if (window.Shown )
        {
            if (type == Type.load)
            {
                if (GameStateManager.CurrentGameState == GameState.Type.mainMenu)
                    MessageBox.ShowConfirmation(selectedSave.FileName, "Are you sure you want to load this game?",
                        () => { PlayLevel(); }, null);
                else
                    MessageBox.ShowConfirmation(selectedSave.FileName,
                        "Are you sure you want to load this game? All the current progress will be lost.",
                        () => { PlayLevel(); }, null);
            }
            else if(type==Type.save)
            {
                SaveGame_Selection();
            }
        }
    }
}
