/*
 * Static hub that runs one-time startup and owns global game state: the pause flag, the loaded
 * defines, the sound and achievement banks, cursor visibility and the active input type. Every
 * GameState.Awake calls Initialize, but it only does its work once. Defines, Sounds and
 * AchievementsBank return null until it has run.
 */
using UnityEngine;
using System;
using ZENVOTRO;

public static class Game
{
    public static bool Paused
    {
        get { return paused; }
        private set {}
    }

    public static SoundBank Sounds
    {
        get { return soundBank; }
        private set {}
    }

    public static GameDefines Defines
    {
        get { return defines; }
        private set {}
    }

    public static AchievementsBank AchievementsBank
    {
        get { return achievementsBank; }
        private set {}
    }

    static bool             paused          = false;

    static bool             initialized     = false;

    static SoundBank        soundBank       = null;

    static GameDefines      defines         = null;

    static AchievementsBank achievementsBank = null;

    static bool             cursorVisible   = true;

    public static void Initialize()
    {
        // Static state lives for the whole application, so scenes loaded later skip the setup.
        if(initialized)
            return;

        GamePaths.ValidateDirectories();

        // Load settings
        GameSettings.LoadSettings();

        // Defines
        defines = Resources.Load<GameDefines>("Game Defines");

        // Init profiles, depending on the defines content
        ProfileManager.Initialize();

        // Banks
        soundBank = Resources.Load<SoundBank>("Sound Bank");
        achievementsBank = Resources.Load<AchievementsBank>("Achievements Bank");

        ClearGameplayShaders();

        // General
        SaveGame.RefreshMetaData();
        UserContentData.RefreshMetaData();

        // RETRO_LIGHT is only switched on here when the setting allows it, while TORCH_LIGHT is
        // always turned off at startup.
        if (GameSettings.Lighting)
            Shader.EnableKeyword("RETRO_LIGHT");
        Shader.DisableKeyword("TORCH_LIGHT");

        GameSettings.SetResolutionWindow();

        GameService.Launch();

        GameObject.Instantiate(Resources.Load("Loading Manager") as GameObject);

        // Set last, so an exception earlier in setup leaves the guard open for the next call.
        initialized = true;
    }

    public static void ClearGameplayShaders()
    {
        Shader.SetGlobalInt("_GhostEnabled",    0);
    }

    static void _ShowCursor(bool show)
    {
        // A cursor hidden through ShowCursor(false) stays hidden when SetInputType asks to show
        // it. Requests to hide always take effect.
        if(!cursorVisible && show)
            return;

        if (!show)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            return;
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public static void ShowCursor(bool show)
    {
        cursorVisible = show;

        _ShowCursor(cursorVisible);
    }

    public static void TakeScreenshot()
    {
        string fileName = GamePaths.screenshotName + "-" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png";

        ScreenCapture.CaptureScreenshot(GamePaths.PathScreenshots + fileName);
    }

    public static void Pause(bool pause)
    {
        paused = pause;
        // Time scale 0 freezes scaled time. SpriteAnimation and SpriteAnimationPlayer also check
        // Paused unless they are set to ignore it.
        Time.timeScale = pause ? 0f : 1f;
    }

    public static void Quit()
    {
        Application.Quit();
    }

    public static bool IsHoliday(Holiday type)
    {
        var date = DateTime.Now;

        // Only christmas is handled: it is true for all of December on the local clock, and every
        // other type is false.
        if(type == Holiday.christmas)
        {
            if(date.Month == 12)
                return true;
        }

        return false;
    }

    #region Input type

    public static InputType ActiveInputType { get; private set; }

    public static void SetInputType(InputType type)
    {
        ActiveInputType = type;

        _ShowCursor(ActiveInputType == InputType.DEFAULT);
    }

    #endregion
}
