/*
 * Holds the player's options in static fields and stores them in Unity PlayerPrefs. Each Set
 * method updates its field and writes its own key, and SaveSettings flushes PlayerPrefs to disk.
 * LoadSettings reads every key back with fallback defaults, several of which differ from the field
 * initializers, so some values read before the first load differ from those after it. Getters
 * expose the raw values, and a few derived properties turn them into usable numbers.
 * _SetResolutionWindow applies a resolution index and window mode to the screen.
 */
using System;
using UnityEngine;

public static class GameSettings
{
    /// <summary>
    /// Every private field below has a setter with its own PlayerPrefs key and is read back by
    /// LoadSettings.
    /// </summary>
    private static bool showTime = false;
    private static bool showScore = false;

    private static float volumeSound = 1; // global volume for sound
    private static float volumeMusic = 0.6f; // global volume for music
    private static float volumeMaster = 1; // master volume
    private static float volumeAmbient = 1; // master ambient volume

    /// <summary>
    /// Before LoadSettings runs, sensitivity reads 0.1; after a load with no stored key it reads
    /// 0.35.
    /// </summary>
    private static float mouseSensitivity = 0.1f;
    private static float gamepadSensitivity = 0.1f;
    private static float lookSpeed = 1;
    private static float lookSmoothing = 40;
    private static bool autorun = true;
    /// <summary>
    /// fov is stored as a fraction across FovValues; FovReal converts it.
    /// </summary>
    private static float fov = 0;
    private static bool invertMouseY;

    // video settings
    private static float screenFlashFactor = 0.8f; // screenFlashFactor
    private static bool screenFlashColors = true; // screenFlashColors
    private static int crosshair = 1;
    private static int resolution = 2;
    private static int windowMode = 1;
    private static int goreAmount = 3;
    private static bool lighting = true;
    private static bool autoSwitchToNewWeapon = true;
    private static bool autoSwitchToNextWeaponWhenEmpty = false;

    private static float weaponBobbingFactor = 1f;
    private static float cameraBobbingFactor = 1f;

    public static RangeFloat FovValues = new RangeFloat(60, 100);


    // user settings
    public static float MouseSensitivity
    {
        get { return mouseSensitivity;}

        private set { }
    }

    public static float GamepadSensitivity
    {
        get { return gamepadSensitivity;}

        private set { }
    }

    public static float LookSpeed
    {
        get { return lookSpeed; }

        private set { }
    }

    public static float LookSmoothing
    {
        get {return lookSmoothing; }

        private set { }
    }

    public static bool Autorun
    {
        get { return autorun; }

        private set { }
    }

    public static bool ShowTime
    {
        get { return showTime; }

        private set { }
    }

    public static bool ShowScore
    {
        get { return showScore; }

        private set { }
    }

    public static float VolumeSound
    {
        get { return volumeSound; }

        private set { }
    }

    public static float VolumeMusic
    {
        get { return volumeMusic; }

        private set { }
    }

    public static float VolumeMaster
    {
        get { return volumeMaster; }

        private set { }
    }

    public static float VolumeAmbient
    {
        get { return volumeAmbient; }

        private set { }
    }

    public static float Fov
    {
        get { return fov; }

        private set { }
    }

    /// <summary>
    /// Derived only, with no setter; FOV changes go through SetFOV.
    /// </summary>
    public static float FovReal
    {
        // If Range is max minus min, the default stored fov of 0.375 gives 60 + 40 × 0.375 = 75.
        get { return FovValues.min + FovValues.Range * fov; }
    }

    public static bool InvertMouseY
    {
        get { return invertMouseY; }
    }


    public static float MouseSensitivityValue
    {
        // A log curve flattens high settings: 0 gives log10(1.1) ≈ 0.04, the loaded default 0.35
        // gives log10(3.55) ≈ 0.55, and 1 gives log10(8.1) ≈ 0.91.
        get { return Mathf.Log10(1.1f + MouseSensitivity * 7.0f); }
    }

    public static float GamepadSensitivityValue
    {
        // Same curve with a higher base: the default 0.35 gives log10(3.95) ≈ 0.60, and 0 gives
        // log10(1.5) ≈ 0.18.
        get { return Mathf.Log10(1.5f + GamepadSensitivity * 7.0f); }
    }

    // video settings
    public static float ScreenFlashFactor
    {
        get { return screenFlashFactor; }
    }

    public static bool ScreenFlashColors
    {
        get { return screenFlashColors; }
    }

    public static int Crosshair
    {
        get { return crosshair; }
    }

    public static int GoreAmount
    {
        get { return goreAmount; }
    }

    public static int Resolution
    {
        get { return resolution; }
    }

    public static int WindowMode
    {
        get { return windowMode; }
    }

    public static bool Lighting
    {
        get { return lighting; }
    }

    public static bool AutoSwitchToNewWeapon
    {
        get { return autoSwitchToNewWeapon; }

        private set {}
    }

    public static bool AutoSwitchToNextWeaponWhenEmpty
    {
        get { return autoSwitchToNextWeaponWhenEmpty; }

        private set {}
    }

    public static float WeaponBobbingFactor
    {
        get { return weaponBobbingFactor; }

        private set {}
    }

    public static float CameraBobbingFactor
    {
        get { return cameraBobbingFactor; }

        private set {}
    }


    // made for ease to call from prefs' menu
    public static void SetMouseSensitivity(float value)
    {
        // Like the other setters, this changes the field and the PlayerPrefs entry; SaveSettings
        // flushes the entries with PlayerPrefs.Save.
        mouseSensitivity = value;
        PlayerPrefs.SetFloat("mouseSensitivity", value);
    }
    public static void SetGamepadSensitivity(float value)
    {
        gamepadSensitivity = value;
        PlayerPrefs.SetFloat("gamepadSensitivity", value);
    }

    public static void SetLookSpeed(float value)
    {
        lookSpeed = value;
        PlayerPrefs.SetFloat("lookSpeed", value);
    }
    public static void SetLookSmoothing(float value)
    {
        lookSmoothing = value;
        PlayerPrefs.SetFloat("lookSmoothing", value);
    }

    public static void SetFOV(float value)
    {
        fov = value;
        PlayerPrefs.SetFloat("fov", value);
    }
    public static void SetAutorun(bool set)
    {
        autorun = set;
        PlayerPrefs.SetInt("autorun", set ? 1 : 0);
    }

    public static void SetShowTime(bool set)
    {
        // The stored key is lowercase showtime, unlike the camelCase keys elsewhere; LoadSettings
        // reads the same spelling.
        showTime = set;
        PlayerPrefs.SetInt("showtime", set ? 1 : 0);
    }

    public static void SetShowScore(bool set)
    {
        showScore = set;
        PlayerPrefs.SetInt("showscore", set ? 1 : 0);
    }

    public static void SetInvertMouseY(bool set)
    {
        invertMouseY = set;
        PlayerPrefs.SetInt("invertMouseY", invertMouseY ? 1 : 0);
    }

    public static void SetVolumeSound(float value)
    {
        volumeSound = value;
        PlayerPrefs.SetFloat("volumeSound", value);
    }

    public static void SetVolumeMusic(float value)
    {
        volumeMusic = value;
        PlayerPrefs.SetFloat("volumeMusic", value);
    }

    public static void SetVolumeMaster(float value)
    {
        volumeMaster = value;
        PlayerPrefs.SetFloat("volumeMaster", value);
    }

    public static void SetVolumeAmbient(float value)
    {
        volumeAmbient = value;
        PlayerPrefs.SetFloat("volumeAmbient", value);
    }

    public static void SetAutoSwitchToNewWeapon(bool set)
    {
        autoSwitchToNewWeapon = set;
        PlayerPrefs.SetInt("autoSwitchToNewWeapon", set ? 1 : 0);
    }

    public static void SetAutoSwitchToNextWeaponWhenEmpty(bool set)
    {
        autoSwitchToNextWeaponWhenEmpty = set;
        PlayerPrefs.SetInt("autoSwitchToNextWeaponWhenEmpty", set ? 1 : 0);
    }

    public static void SetWeaponBobbingFactor(float value)
    {
        weaponBobbingFactor = value;
        PlayerPrefs.SetFloat("weaponBobbingFactor", value);
    }
    public static void SetCameraBobbingFactor(float value)
    {
        cameraBobbingFactor = value;
        PlayerPrefs.SetFloat("cameraBobbingFactor", value);
    }


    public static void SetScreenFlashFactor(float value)
    {
        screenFlashFactor = value;
        PlayerPrefs.SetFloat("screenFlashFactor", value);
    }

    public static void SetScreenFlashColors(bool set)
    {
        screenFlashColors = set;
        PlayerPrefs.SetInt("screenFlashColors", set ? 1 : 0);
    }
    public static void SetCrosshair(int value)
    {
        crosshair = value;
        PlayerPrefs.SetInt("crosshair", value);
    }

    public static void SetGoreAmount(int value)
    {
        goreAmount = value;
        PlayerPrefs.SetInt("goreAmount", value);
    }

    public static void SetLighting(bool set)
    {
        lighting = set;
        PlayerPrefs.SetInt("lighting", set ? 1 : 0);
    }

    public static void SetResolution(int value)
    {
        resolution = value;
        PlayerPrefs.SetInt("resolution", value);
    }

    public static void SetWindowMode(int value)
    {
        windowMode = value;
        PlayerPrefs.SetInt("windowMode", value);
    }

    public static void SaveSettings()
    {
        PlayerPrefs.Save();
    }

    public static void LoadSettings()
    {
        // Each read falls back to the given default when the key is missing, so a fresh install
        // gets these values rather than the field initializers, for example volumeMusic 0.9
        // instead of 0.6.
        mouseSensitivity = PlayerPrefs.GetFloat("mouseSensitivity", 0.35f);
        gamepadSensitivity = PlayerPrefs.GetFloat("gamepadSensitivity", 0.35f);

        lookSpeed = PlayerPrefs.GetFloat("lookSpeed", 1);
        lookSmoothing = PlayerPrefs.GetFloat("lookSmoothing", 40);
        // Booleans are stored as ints; any positive value reads as true.
        autorun = PlayerPrefs.GetInt("autorun", 1) > 0;
        showTime = PlayerPrefs.GetInt("showtime", 0) > 0;
        showScore = PlayerPrefs.GetInt("showscore", 0) > 0;

        
        
        invertMouseY = PlayerPrefs.GetInt("invertMouseY", 0) > 0;

        volumeSound = PlayerPrefs.GetFloat("volumeSound", 1);
        volumeMusic = PlayerPrefs.GetFloat("volumeMusic", 0.9f);
        volumeMaster = PlayerPrefs.GetFloat("volumeMaster", 1);
        volumeAmbient = PlayerPrefs.GetFloat("volumeAmbient", 0.9f);

        fov = PlayerPrefs.GetFloat("fov", 0.375f);

        // autoSwitchToNextWeaponWhenEmpty defaults to on here, although its field starts off.
        autoSwitchToNewWeapon = PlayerPrefs.GetInt("autoSwitchToNewWeapon", 1) >= 1;
        autoSwitchToNextWeaponWhenEmpty = PlayerPrefs.GetInt("autoSwitchToNextWeaponWhenEmpty", 1) >= 1;

        weaponBobbingFactor = PlayerPrefs.GetFloat("weaponBobbingFactor", 1f);
        cameraBobbingFactor = PlayerPrefs.GetFloat("cameraBobbingFactor", 1f);

        screenFlashColors = PlayerPrefs.GetInt("screenFlashColors", 1) >= 1 ? true : false;
        crosshair = PlayerPrefs.GetInt("crosshair", 1);
        // goreAmount, crosshair and windowMode fall back to the same values as their fields;
        // resolution falls back to 3 against 2 in its field.
        goreAmount = PlayerPrefs.GetInt("goreAmount", 3);
        resolution = PlayerPrefs.GetInt("resolution", 3);
        windowMode = PlayerPrefs.GetInt("windowMode", 1);
        lighting = PlayerPrefs.GetInt("lighting", 1) >= 1;

        // screenFlashFactor defaults to 1 here, against 0.8 in its field.
        screenFlashFactor = PlayerPrefs.GetFloat("screenFlashFactor", 1);
    }

    public static void ResetAll()
    {
        // Clears every key and flushes, but the static fields keep their current values until
        // LoadSettings runs again.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    public static void SetResolutionWindow(int setRes, int setMode)
    {
        _SetResolutionWindow(setRes, setMode);
    }

    /// <summary>
    /// Reapplies the stored resolution and window mode.
    /// </summary>
    public static void SetResolutionWindow()
    {
        _SetResolutionWindow(Resolution, WindowMode);
    }

    private static void _SetResolutionWindow(int setRes, int setMode)
    {
        int res = setRes;
        int mode = setMode;
        // The resolution index is looked up before the mode is checked, so it must be valid for
        // Game.Defines.resolutions even when a fullscreen mode ignores it.
        Vector2Int arrayRes = Game.Defines.resolutions[res].resolution;

        FullScreenMode screenMode = FullScreenMode.Windowed;
        // Mode 0 is windowed, 1 a borderless fullscreen window and 2 exclusive fullscreen; any
        // other value stays windowed.
        switch (mode)
        {
            case 0:
                screenMode = FullScreenMode.Windowed;
                break;
            case 1:
                screenMode = FullScreenMode.FullScreenWindow;
                break;
            case 2:
                screenMode = FullScreenMode.ExclusiveFullScreen;
                break;
        }
        // Fullscreen modes use the display's own width and height, and only windowed mode uses the
        // chosen resolution entry; for example, mode 1 with any index on a 2560×1440 display sets
        // 2560×1440.
        if (screenMode != FullScreenMode.Windowed)
        {
            // mainWindowDisplayInfo describes the display holding the main window, so on several
            // monitors fullscreen takes that monitor's size.
            DisplayInfo display = Screen.mainWindowDisplayInfo;
            Screen.SetResolution(display.width, display.height, screenMode);
        }
        else
        {
            Screen.SetResolution(arrayRes.x, arrayRes.y, FullScreenMode.Windowed);
        }
    }
}
