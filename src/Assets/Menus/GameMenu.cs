/*
 * Runs the in-game pause and death menu as a single static instance. Show switches the root panel,
 * cursor, music, sound and game pause together, then CheckInput hands input to the menu or back to
 * the player or vehicle. ToggleShow backs out of the save, load or settings sections before it
 * closes the menu. Quit, restart and main-menu actions ask for confirmation, and studio levels
 * commit achievements first. Input callbacks forward to NavigationGroup, except while the console
 * is open or the action is not in its performed phase.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using ZENVOTRO;

public class GameMenu : MenuSection
{
    /// <summary>
    /// Set in Awake; the static methods here all go through it, so they need Awake to have run.
    /// </summary>
    public static GameMenu instance;

    public RectTransform root;
    public Texture2D cursorTexture;
    public MainMenuButton btnLevelEditor;
    public MainMenuButton btnResume;
    public MainMenuButton btnSaveGame;
    public MainMenuButton btnLoadGame;
    public MainMenuButton btnContinueFromLastSaveGame;
    public MainMenuButton btnSettings;
    public MainMenuButton btnQuit;
    public Transform sectionMain;
    public Transform keys;
    public MenuSettings sectionSettings;
    public SaveGameBrowser saveGameBrowser;
    public SaveGameBrowser loadGameBrowser;

    public MessageBox messageBox;

    [SerializeField] private PlayerInput menuInput;
    [SerializeField] private bool showKeys = false;

    private bool shown;
    /// <summary>
    /// Set by ShowDeathMenu; the continue button is shown only when it is non-null, and
    /// OnContinueFromLastSave loads its fileName.
    /// </summary>
    private SaveGame.SaveMeta lastSaveMeta;

    void Awake()
    {
        instance = this;

        messageBox.Initialize();
        sectionSettings.keyBindings.CheckKeys();
    }

    void Start()
    {
        // The level editor button exists only in editor levels; save and load availability is
        // refreshed again each time the menu opens.
        btnLevelEditor.gameObject.SetActive(LiveData.CurrentGameType == GameType.editorLevel);
        btnSaveGame.SetInteractible(Level.CanSaveGame);
        btnLoadGame.SetInteractible(!LiveData.TimeRunMode);
    }

    public override void OnBackButton()
    {
        Show(false);
    }

    public void OnContinueFromLastSave()
    {
        SaveGame.Load(lastSaveMeta.fileName);
    }

    public static void ShowDeathMenu(SaveGame.SaveMeta saveMeta = null)
    {
        // The death menu hides resume, save and settings, leaving load, quit and, when a save
        // exists, continue.
        instance.btnResume.gameObject.SetActive(false);
        instance.lastSaveMeta = saveMeta;
        instance.btnSaveGame.gameObject.SetActive(false);
        instance.btnSettings.gameObject.SetActive(false);
        instance.btnContinueFromLastSaveGame.gameObject.SetActive(instance.lastSaveMeta != null);

        instance.Show(true);
    }

    public void Show(bool show)
    {
        // While the player is dead a hide request is ignored, which keeps the death menu open and
        // unclosable.
        if(!show && !Level.Player1.Alive)
        {
            //Do not play the closing menu sound when player is dead.
            return;
        }

        if(show)
        {
            btnLoadGame.SetInteractible(!LiveData.TimeRunMode);
            btnSaveGame.SetInteractible(Level.CanSaveGame);
        }

        ShowSection_Main();
        Game.ShowCursor(show);

        // The cursor is free while the menu is up and locked to the game view when it closes.
        shown = show;
        Cursor.visible = show;
        root.gameObject.SetActive(shown);
        Cursor.lockState = show ? CursorLockMode.None : CursorLockMode.Locked;

        if(show)
        {
            SoundPlayer.PlaySound(Game.Sounds.menuOpen, SoundPlayer.SoundChannelType.general, 0.85f);
        }
        else
        {
            SoundPlayer.PlaySound(Game.Sounds.menuBack, SoundPlayer.SoundChannelType.general, 0.85f);
        }

        // Must follow the assignment of shown, because CheckInput reads instance.shown to pick
        // where input goes.
        CheckInput();

        if(shown)
            MusicPlayer.Pause();
        else
            MusicPlayer.Resume();

        Game.Pause(show);
    }

    public void CheckInput()
    {
        // Gameplay input is locked while shown, and the menu's PlayerInput is enabled only then.
        Level.LockAllGameplayInput(!instance.shown);
        instance.menuInput.enabled = instance.shown;

        if(instance.shown)
        {
            // The menu input object is cycled off and on, the same way the player and vehicle
            // objects are below.
            instance.menuInput.ActivateInput();
            instance.menuInput.gameObject.SetActive(false);
            instance.menuInput.gameObject.SetActive(true);
        }
        else
        {
            // Control returns to the vehicle if one is active, otherwise to Player1.
            if (Level.instance.vehicleController.Active)
            {
                Level.instance.vehicleController.playerInput.ActivateInput();

                //to reset the input actions cache in vehicle controller.
                Level.instance.vehicleController.gameObject.SetActive(false);
                Level.instance.vehicleController.gameObject.SetActive(true);
            }
            else
            {
                Level.Player1.GetComponent<PlayerInput>().ActivateInput();

                //to reset the input actions cache in player controller.
                Level.Player1.gameObject.SetActive(false);
                Level.Player1.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Ignored while the demo end screen is up; an open save or load browser or settings section
    /// returns to the main section without closing the menu.
    /// </summary>
    public static void ToggleShow()
    {
        if (DemoEndScreen.Shown)
            return;

        if (instance.saveGameBrowser.gameObject.activeSelf)
        {
            instance.ShowSection_Main();
        }
        else if (instance.loadGameBrowser.gameObject.activeSelf)
        {
            instance.ShowSection_Main();
        }
        else if (instance.sectionSettings.gameObject.activeSelf && instance.shown)
        {
            SoundPlayer.PlaySound(Game.Sounds.menuBack, SoundPlayer.SoundChannelType.general, 0.4f);
            instance.ShowSection_Main();
        }
        else
        {
            if(instance.shown)
                SoundPlayer.PlaySound(Game.Sounds.menuBack, SoundPlayer.SoundChannelType.general, 0.4f);

            instance.Show(!instance.shown);
            instance.CheckInput();
        }
    }

    public void OnQuitGame()
    {
        MessageBox.ShowConfirmation("Quit?", "Are you sure you want to Quit the game? All the unsaved progress will be lost.", OnConfirmQuit);
    }

    /// <summary>
    /// Studio levels commit achievement changes before leaving; the restart and main menu
    /// confirmations do the same.
    /// </summary>
    private void OnConfirmQuit()
    {
        if (LiveData.CurrentGameType == GameType.studioLevel)
            Achievements.CommitChanges();

        Application.Quit();
    }

    public void OnRestartLevel()
    {
        MessageBox.ShowConfirmation("Restart?", "Are you sure you want to restart the map? All the unsaved progress will be lost.", OnConfirmRestart);
    }

    private void OnConfirmRestart()
    {
        if (LiveData.CurrentGameType == GameType.studioLevel)
            Achievements.CommitChanges();

        GameStateManager.RestartState();
    }

    public void OnMainMenu()
    {
        MessageBox.ShowConfirmation("Quit to Main Menu?", "Are you sure you want to quit to the Main Menu? All the unsaved progress will be lost.", OnConfirmMainMenu);
    }

    private void OnConfirmMainMenu()
    {
        if (LiveData.CurrentGameType == GameType.studioLevel)
            Achievements.CommitChanges();

        GameStateManager.LoadGameState(GameState.Type.mainMenu);
    }

    public void OnBackToLevelEditor()
    {
        GameStateManager.LoadGameState(GameState.Type.levelEditor);
    }

    public void ShowSection_SaveGame()
    {
        sectionMain.gameObject.SetActive(false);
        saveGameBrowser.Show();

        if(showKeys)
            keys.gameObject.SetActive(false);
    }

    public void ShowSection_LoadGame()
    {
        sectionMain.gameObject.SetActive(false);
        loadGameBrowser.Show();

        if (showKeys)
            keys.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hiding settings through MenuSettings.Show(false) also saves them when that section was open.
    /// </summary>
    public void ShowSection_Main()
    {
        sectionSettings.Show(false);
        sectionMain.gameObject.SetActive(true);
        saveGameBrowser.gameObject.SetActive(false);
        loadGameBrowser.gameObject.SetActive(false);

        if (showKeys)
            keys.gameObject.SetActive(true);
    }

    public void ShowSection_Settings()
    {
        sectionSettings.Show(true);
        sectionMain.gameObject.SetActive(false);
    }

    /// <summary>
    /// Bound to the menu action but does nothing; opening and closing go through ToggleShow.
    /// </summary>
    public void Input_OnMenu(InputAction.CallbackContext context) { }
    #region Input system callback methods

    /// <summary>
    /// Each navigation callback does nothing while the console is open and acts only on the
    /// performed phase.
    /// </summary>
    public void Input_OnConfirm(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (!context.performed)
            return;

        NavigationGroup.Input_OnConfirm();
    }

    public void Input_OnCancel(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (!context.performed)
            return;

        //this is a hack to get the KeyBindings.instance.OnCancel thing to trigger
        //without having to have an Input.InputAction.CallbackContext instance
        if(KeyBindings.InstanceShown)
        {
            KeyBindings.TryToHideOnBack();
            return;
        }

        NavigationGroup.Input_OnOnCancel();
    }

    public void Input_OnUp(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (!context.performed)
            return;

        NavigationGroup.Input_OnUp();
    }

    public void Input_OnDown(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (!context.performed)
            return;

        NavigationGroup.Input_OnDown();
    }

    public void Input_OnLeft(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        // Left and right also forward the canceled phase, so NavigationGroup learns when the
        // direction is released.
        if (!context.performed)
        {
            if(context.canceled)
                NavigationGroup.Input_OnLeftCancel();

            return;
        }

        NavigationGroup.Input_OnLeft();
    }

    public void Input_OnRight(InputAction.CallbackContext context)
    {
        if (GameUtil.ConsoleOpened())
            return;

        if (!context.performed)
        {
            if (context.canceled)
                NavigationGroup.Input_OnRightCancel();

            return;
        }

        NavigationGroup.Input_OnRight();
    }

    #endregion
}
