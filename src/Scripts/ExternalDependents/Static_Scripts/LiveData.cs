/*
 * Static store of what the next session should load and how: difficulty, game type, level file,
 * asset and path, selected adventure, ids, save file and values carried between levels. Menus
 * write it through the Set methods before loading a scene. The private setters are empty, so their
 * fields change only through those methods. SetOfficialLevel turns an encoded level id into an
 * episode asset and a short file name. Clear resets the level selection but leaves several fields,
 * such as difficulty, time-run mode and carried player values.
 */
using UnityEngine;

public static class LiveData
{
    static Difficulty currentDifficulty = Difficulty.Medium;
    public static Vector3 editorTestPosition;
    static GameType currentGameType = GameType.undefined;
    public static Difficulty CurrentDifficulty
    {
        get => currentDifficulty;
        // Assignments through these properties are discarded. Only the backing fields hold values.
        private set { }
    }

    public static GameType CurrentGameType
    {
        get => currentGameType;
        private set { }
    }

    static string levelFileNameToLoad = "";
    public static string LevelFileNameToLoad
    {
        get => levelFileNameToLoad;
        private set { }
    }

    static TextAsset levelAssetToLoad = null;
    public static TextAsset LevelAssetToLoad
    {
        get => levelAssetToLoad;
        private set { }
    }
    static string levelPathToLoad = "";
    public static string LevelPathToLoad
    {
        get => levelPathToLoad;
        private set { }
    }

    public static bool useEditorTestPosition = false;

    public static CharacterType CurrentCharacterType = CharacterType.Cleric;
    static string saveGameFile = "";
    public static string SaveGameFile { get => saveGameFile; }
    /// <summary>
    /// Starts as local, but Clear sets it to none.
    /// </summary>
    static CustomLevelType customLevelType = CustomLevelType.local;
    public static CustomLevelType CustomLevelType { get => customLevelType; }

    public static bool IsStudioLevel { get => currentGameType == GameType.studioLevel; }

    static bool timeRunMode = false;
    public static MapEditor.AdventureMeta AdventureSelected { get => adventureSelected; }
    static MapEditor.AdventureMeta adventureSelected = null;

    static int activeEpisodeId = 0;
    static int activeLevelId = 0;
    public static int ActiveEpisodeId { get => activeEpisodeId; }
    static int previousLevelId = 0;
    public static int PreviousLevelId { get => previousLevelId; }
    public static int ActiveLevelId { get => activeLevelId; }

    public static int CustomAdventureLevelIdx = 0;

    public static bool demoFinished = false;

    public static void Clear()
    {
        activeEpisodeId = 0;
        activeLevelId = 0;
        currentGameType = GameType.undefined;
        levelFileNameToLoad = "";
        adventureSelected = null;
        customLevelType = CustomLevelType.none;
    }

    public static void SetDifficulty(Difficulty difficulty)
    {
        // Time run is stored as a flag plus Medium difficulty. SetDifficulty(TimeRun) leaves
        // TimeRunMode true and CurrentDifficulty Medium, and any other difficulty clears the flag.
        SetTimeRunMode(difficulty == Difficulty.TimeRun);

        if (difficulty == Difficulty.TimeRun)
            difficulty = Difficulty.Medium;
        currentDifficulty = difficulty;
    }
    public static void SetGameType(GameType gameType, string fileName = "")
    {
        currentGameType = gameType;
        // Every call resets the custom level type to local, including official levels set through
        // SetOfficialLevel.
        customLevelType = CustomLevelType.local;
        levelFileNameToLoad = fileName;
    }

    public static void SetCustomLevel(string fileName, string path, CustomLevelType levelType)
    {
        customLevelType = levelType;

        currentGameType = GameType.customLevel;
        levelPathToLoad = path;
        levelFileNameToLoad = fileName;
    }

    public static void SetOfficialLevel(int episodeId, int levelId)
    {
        // Keeps the previous activeLevelId before it is overwritten.
        previousLevelId = activeLevelId;
        activeEpisodeId = episodeId;
        activeLevelId = levelId;

        // Ids of 200 and above are bonus levels, 100 to 199 secret levels, and lower ids regular
        // levels. For episode 0: id 203 gives bonusLevels[3] and "e1b4", 104 gives secretLevels[4]
        // and "e1s5", and 4 gives levels[4] and "e1l05".
        if (levelId >= 200)
        {
            // bonus levels
            levelAssetToLoad = Game.Defines.episodes[episodeId].bonusLevels[levelId - 200].level;
            SetGameType(GameType.studioLevel, $"e{episodeId + 1}b{(levelId - 200) + 1}");
        }
        else if (levelId >= 100)
        {
            // secret levels
            levelAssetToLoad = Game.Defines.episodes[episodeId].secretLevels[levelId - 100].level;
            SetGameType(GameType.studioLevel, $"e{episodeId + 1}s{(levelId - 100) + 1}");
        }
        else
        {
            levelAssetToLoad = Game.Defines.episodes[episodeId].levels[levelId].level;
            SetGameType(GameType.studioLevel, $"e{episodeId + 1}l{(levelId + 1).ToString("00")}");
        }
    }

    public static bool TimeRunMode => timeRunMode;

    public static void SetTimeRunMode(bool set) {
        timeRunMode = set;
    }

    /// <summary>
    /// These values carry player state from one level into the next.
    /// </summary>
    public static bool travelingFromPreviousLevel = false;
    public static WeaponType selectedWeaponOnPreviousLevel = WeaponType.mace;
    public static int previousPlayerHealth = 100;
    public static int previousPlayerArmor = 0;

    public static string saveGameLevelName = "";

    public static void PrepareLoadGame(string saveFileName)
    {
        saveGameFile = saveFileName;
    }

    public static void SetActiveLevelId(int id)
    {
        activeLevelId = id;
    }

    public static void SelectAdventure(MapEditor.AdventureMeta adventure)
    {
        adventureSelected = adventure;
        // Selecting an adventure also runs GameUtil.CheckForUserTileset.
        GameUtil.CheckForUserTileset(false, false);
    }
}
