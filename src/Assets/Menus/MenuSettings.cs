/*
 * Drives the settings panel. Start copies GameSettings into the controls and fills the resolution
 * and crosshair lists. Update pushes input and field-of-view values every frame, and volume
 * changes apply through OnVolumeSliderChanged. Everything else is written by Save, which runs when
 * the panel is hidden through Show(false). Resolution and window mode change only through OnApply,
 * whose button appears while either selection differs from the value recorded when the panel was
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class MenuSettings : MenuSection
{
    /// <summary>
    /// The order matches the int passed to ShowGroup and the indexes of buttonsCommands.
    /// </summary>
    public enum GroupType { game, video, audio, input }

    [SerializeField] private Transform groupGameplay;
    [SerializeField] private Transform groupVideo;
    [SerializeField] private Transform groupAudio;
    [SerializeField] private Transform groupInput;
    [SerializeField] private GameMenu gameMenu;
    [SerializeField] private MainMenu mainMenu;

    [SerializeField] private Transform[] buttonsCommands;
    public KeyBindings keyBindings;
    public AudioMixer audioMixer;

    [Header("Audio")]
    public SettingsSlider sliderVolumeMaster;
    public SettingsSlider sliderVolumeMusic;
    public SettingsSlider sliderVolumeSound;
    public SettingsSlider sliderVolumeAmbient;

    [Header("Input")]
    public Toggle toggleInvertMouseY;
    public SettingsSlider sliderMouseSensitivity;
    public Toggle toggleAutorun;
    public SettingsSlider sliderGamepadSensitivity;

    [Header("Video")]
    public SettingsSlider sliderFOV;
    public SelectorBar selectorResolution;
    public SelectorBar selectorWindowMode;
    public Toggle toggleLighting;
    public SelectorBar selectorCrosshair;

    [Header("Gameplay")]
    public SettingsSlider sliderWeaponBobbing;
    public SettingsSlider sliderCameraBobbing;
    public SettingsSlider sliderScreenFlashFactor;
    public Toggle toggleScreenFlashColors;
    public SettingsSlider sliderGoreAmount;
    public Toggle toggleAutoswitchWeapons;
    public Toggle toggleTime;
    public Toggle toggleScore;


    public Transform buttonApply;

    private Transform currentGroup;
    private int startResolution;
    private int startWindowMode;

    /// <summary>
    /// For example, groupIndex 2 casts to audio: the previous group is hidden, only
    /// buttonsCommands[2] stays active, and groupAudio is shown.
    /// </summary>
    public void ShowGroup(int groupIndex)
    {
        GroupType type = (GroupType)groupIndex;

        if(currentGroup)
            currentGroup.gameObject.SetActive(false);

        for (int i = 0; i < buttonsCommands.Length; i++)
            buttonsCommands[i].gameObject.SetActive(i == groupIndex);

        switch(type)
        {
            case GroupType.game:
                currentGroup = groupGameplay;
                break;

            case GroupType.video:
                currentGroup = groupVideo;
                break;

            case GroupType.audio:
                currentGroup = groupAudio;
                break;

            case GroupType.input:
                currentGroup = groupInput;
                break;
        }

        if(currentGroup)
            currentGroup.gameObject.SetActive(true);
    }

    /// <summary>
    /// Closes the key bindings first if open; otherwise returns to the main menu in the main menu
    /// state, or to the game menu's main section in game.
    /// </summary>
    public override void OnBackButton()
    {
        if(keyBindings.gameObject.activeSelf)
        {
            ShowKeybindings(false);
            return;
        }

        if (GameStateManager.CurrentGameState == GameState.Type.mainMenu)
        {
            mainMenu.ShowSection_Menu();
            mainMenu.ShowMenu();
        }
        else
            gameMenu.ShowSection_Main();
    }

    void Start()
    {
        sliderVolumeSound.SetValue(GameSettings.VolumeSound);
        sliderVolumeMusic.SetValue(GameSettings.VolumeMusic);
        sliderVolumeAmbient.SetValue(GameSettings.VolumeAmbient);
        sliderVolumeMaster.SetValue(GameSettings.VolumeMaster);
        sliderMouseSensitivity.SetValue(GameSettings.MouseSensitivity);
        sliderFOV.SetValue(GameSettings.Fov);
        toggleInvertMouseY.isOn = GameSettings.InvertMouseY;
        sliderFOV.SetRange(GameSettings.FovValues.min, GameSettings.FovValues.max);

        toggleAutorun.isOn = GameSettings.Autorun;

        sliderGamepadSensitivity.SetValue(GameSettings.GamepadSensitivity);
        sliderCameraBobbing.SetFromRealValue(GameSettings.CameraBobbingFactor);
        sliderWeaponBobbing.SetFromRealValue(GameSettings.WeaponBobbingFactor);
        sliderScreenFlashFactor.SetFromRealValue(GameSettings.ScreenFlashFactor);
        toggleScreenFlashColors.isOn = GameSettings.ScreenFlashColors; 
        sliderGoreAmount.SetFromRealValue(GameSettings.GoreAmount);
        toggleAutoswitchWeapons.isOn = GameSettings.AutoSwitchToNewWeapon;
        toggleTime.isOn = GameSettings.ShowTime;
        toggleScore.isOn = GameSettings.ShowScore;

        selectorWindowMode.SelectItem(GameSettings.WindowMode);
        selectorResolution.SelectItem(GameSettings.Resolution);

        // Baseline that CheckForChanges compares against to decide whether Apply is shown.
        startResolution = GameSettings.Resolution;
        startWindowMode = GameSettings.WindowMode;

        toggleLighting.isOn = GameSettings.Lighting;

        for (int i = 0; i < Game.Defines.resolutions.Count; i++)
        {
            Vector2Int res = Game.Defines.resolutions[i].resolution;
            // A resolution of 1280 by 720 becomes "1280x720" followed by its ratio text in a
            // tinted colour, with the list index as its value.
            selectorResolution.AddValue(res.x + "x" + res.y + " <color=#95795e>(" + Game.Defines.resolutions[i].ratio + ")</color>", i);
        }

        for(int i = 0; i < Game.Defines.crosshairs.Count; i++)
            selectorCrosshair.AddSpriteValue(Game.Defines.crosshairs[i].sprite, i == 0 ? "None" : "");

        GameState.UpdateGameSettings();
        ShowGroup(0);
        // Selected only after the crosshair entries exist, then the resolution selector is checked
        // against the window mode and Apply starts hidden.
        selectorCrosshair.SelectItem(GameSettings.Crosshair);
        ValidateResolutionAndWindowSettings();
        ShowApplyButton(false);
    }

    public void OnVolumeSliderChanged()
    {
        GameSettings.SetVolumeMusic(sliderVolumeMusic.Value);
        GameSettings.SetVolumeSound(sliderVolumeSound.Value);
        GameSettings.SetVolumeAmbient(sliderVolumeAmbient.Value);
        GameSettings.SetVolumeMaster(sliderVolumeMaster.Value);
    }

    void Update()
    {
        // Runs every frame, so sensitivity, FOV, invert and autorun take effect while the slider
        // moves; the camera FOV is set only in the game state.
        GameSettings.SetMouseSensitivity(sliderMouseSensitivity.Value);
        GameSettings.SetGamepadSensitivity(sliderGamepadSensitivity.Value);
        GameSettings.SetFOV(sliderFOV.Value);
        GameSettings.SetInvertMouseY(toggleInvertMouseY.isOn);
        GameSettings.SetAutorun(toggleAutorun.isOn);

        if(GameState.currentState.type == GameState.Type.game)
            Camera.main.fieldOfView = GameSettings.FovReal;

        GameState.UpdateGameSettings();
    }

    public void OnToggleGameplayTimer()
    {
        Hud.ShowGameplayTimer(toggleTime.isOn);
    }

    public void OnToggleScore()
    {
        Hud.ShowScore(toggleScore.isOn);
    }

    public void OnToggleLightingChanged()
    {
        if (toggleLighting.isOn)
            Shader.EnableKeyword("RETRO_LIGHT");
        else
            Shader.DisableKeyword("RETRO_LIGHT");
    }

    public void Show(bool show)
    {
        // Does nothing if already in the requested state, so hiding a hidden panel does not save
        // again.
        if (show == gameObject.activeSelf)
            return;

        if(!show)
            Save();

        gameObject.SetActive(show);

        if(show)
        {
            // Re-recorded each time the panel opens so Apply tracks changes made since then.
            startResolution = GameSettings.Resolution;
            startWindowMode = GameSettings.WindowMode;
        }

        ValidateResolutionAndWindowSettings();
    }

    public void Save()
    {
        GameSettings.SetVolumeMaster(sliderVolumeMaster.Value);
        GameSettings.SetVolumeMusic(sliderVolumeMusic.Value);
        GameSettings.SetVolumeSound(sliderVolumeSound.Value);
        GameSettings.SetVolumeAmbient(sliderVolumeAmbient.Value);
        GameSettings.SetMouseSensitivity(sliderMouseSensitivity.Value);
        GameSettings.SetGamepadSensitivity(sliderGamepadSensitivity.Value);
        GameSettings.SetFOV(sliderFOV.Value);
        GameSettings.SetInvertMouseY(toggleInvertMouseY.isOn);
        GameSettings.SetAutorun(toggleAutorun.isOn);
        GameSettings.SetWeaponBobbingFactor(sliderWeaponBobbing.RealValue);
        GameSettings.SetCameraBobbingFactor(sliderCameraBobbing.RealValue);
        GameSettings.SetScreenFlashFactor(sliderScreenFlashFactor.RealValue);
        GameSettings.SetScreenFlashColors(toggleScreenFlashColors.isOn);
        GameSettings.SetGoreAmount(sliderGoreAmount.IntergralRealValue);
        GameSettings.SetAutoSwitchToNewWeapon(toggleAutoswitchWeapons.isOn);
        // The single autoswitch toggle sets both weapon-switch settings.
        GameSettings.SetAutoSwitchToNextWeaponWhenEmpty(toggleAutoswitchWeapons.isOn);
        GameSettings.SetCrosshair(selectorCrosshair.Selection);
        GameSettings.SetLighting(toggleLighting.isOn);

        GameSettings.SetShowTime(toggleTime.isOn);
        GameSettings.SetShowScore(toggleScore.isOn);

        GameSettings.SaveSettings();

        Hud.RefreshCrosshair();
    }

    private void CheckForChanges()
    {
        // Apply is shown if either the resolution or the window mode selection differs from its
        // baseline.
        bool show = selectorResolution.Selection != startResolution || selectorWindowMode.Selection != startWindowMode;
        ShowApplyButton(show);
    }

    public void OnResolutionChanged()
    {
        CheckForChanges();
    }

    public void OnWindowModeChanged()
    {
        CheckForChanges();
        ValidateResolutionAndWindowSettings();
    }

    private void ValidateResolutionAndWindowSettings()
    {
        // A window mode above 0 disables the resolution selector and shows the current display's
        // size; mode 0 re-enables it and restores its own text.
        if (selectorWindowMode.Selection > 0)
        {
            selectorResolution.SetEnabled(false);
            DisplayInfo di = Screen.mainWindowDisplayInfo;
            selectorResolution.SetText(di.width + "x" + di.height);
        }
        else
        {
            selectorResolution.SetEnabled(true);
            selectorResolution.Refresh();
        }
    }

    private void ShowApplyButton(bool show)
    {
        buttonApply.gameObject.SetActive(show);
    }

    public void OnApply()
    {
        int res = selectorResolution.Selection;
        int mode = selectorWindowMode.Selection;

        // Both values go to SetResolutionWindow and are then stored separately.
        GameSettings.SetResolutionWindow(res, mode);
        GameSettings.SetResolution(res);
        GameSettings.SetWindowMode(selectorWindowMode.Selection);
    }

    public void ShowKeybindings(bool show)
    {
        // The settings panel and the key bindings take turns being visible; this path toggles the
        // object directly instead of through Show.
        gameObject.SetActive(!show);
        keyBindings.Show(show);
    }
}
