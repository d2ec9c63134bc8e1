/*
 * Keeps the player's profile in static fields: game progress, achievements, statistics and best
 * results for custom levels. Initialize must run first, because it builds the custom-level list
 * that the lookups and saves walk, and then reads both files. SaveProgress writes the version
 * number, progress and achievements to one file with BinaryFormatter, and LoadProgress reads them
 * back in that same order, upgrading profiles older than version 1. The statistic methods pass
 * through a game-type gate, store values in Statistics and notify achievements. Temporary
 * statistics build up separately until ApplyTemporaryStats folds them in or ClearTemporaryStats
 * drops them.
 */
using ZENVOTRO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public static class ProfileManager
{
    /// <summary>
    /// Stays null until Initialize or LoadCustomLevelData assigns it, so custom-level lookups and
    /// saves need Initialize first.
    /// </summary>
    private static List<CustomLevelData> customLevelData = null;
    private static GameProgress gameProgress = new GameProgress();
    private static AchievementsProfile achievementsProfile = new AchievementsProfile();
    private static Statistics stats = new Statistics();

    /// <summary>
    /// Version read from the profile file; -1 until a file is loaded.
    /// </summary>
    private static int profileVersion = -1;
    /// <summary>
    /// Version written by SaveProgress; a loaded profile below it is upgraded in LoadProgress.
    /// </summary>
    private static int ProfileVersion { get { return 1; } }

    public static AchievementsProfile Achievements { get { return achievementsProfile; } }
    public static Statistics Stats { get { return stats; } }
    public static GameProgress GameProgress { get { return gameProgress; } }

    /// <summary>
    /// Takes 1-based episode and level numbers and shifts them to 0-based, so episode 1 level 3
    /// becomes episode profile 0, level index 2. The level is recorded with random time, ratio,
    /// score and difficulty values, then the profile is saved.
    /// </summary>
    internal static void UnlockLevel(int episode, int level)
    {
        gameProgress.GetEpisodeProfile(episode - 1).SaveProgress(level - 1,
                        UnityEngine.Random.Range(300f, 600f),
                        UnityEngine.Random.Range(0.2f, 1f),
                        (uint)UnityEngine.Random.Range(0, 500000),
                        (Difficulty)UnityEngine.Random.Range(0, 4),
                        UnityEngine.Random.value > 0.5f,
                        UnityEngine.Random.value > 0.5f,
                        UnityEngine.Random.value > 0.5f,
                        false,
                        0);
        SaveProgress();
    }

    /// <summary>
    /// Fills episode 0 with random-valued results for every regular and secret level after clearing
    /// treasure, then teaches spells 0 to 3 and buys every profile-upgrade item at its price before
    /// saving.
    /// </summary>
    internal static void UnlockAll()
    {
        GameProgress.ClearTreasure();
        var profile = gameProgress.GetEpisodeProfile(0);
        for(int i = 0; i < Game.Defines.episodes[0].levels.Length; i++)
        {
            var data = Game.Defines.episodes[0].levels[i];
            profile.SaveProgress(i,
                                 UnityEngine.Random.Range(300f, 600f),
                                 UnityEngine.Random.Range(0.2f, 1f),
                                 0,
                                 (Difficulty)UnityEngine.Random.Range(0, 4),
                                 UnityEngine.Random.value > 0.5f,
                                 UnityEngine.Random.value > 0.5f,
                                 UnityEngine.Random.value > 0.5f,
                                 true,
                                 data.profileUpdateTreasure);
        }

        //Secrets
        for (int i = 0; i < Game.Defines.episodes[0].secretLevels.Length; i++)
        {
            var data = Game.Defines.episodes[0].secretLevels[i];
            // Secret levels share the episode profile with regular levels, offset by 100, so
            // secret index 2 is stored as level 102; UpdateProfile reads them with the same
            // offset.
            profile.SaveProgress(i + 100,
                                 UnityEngine.Random.Range(300f, 600f),
                                 UnityEngine.Random.Range(0.2f, 1f),
                                 0,
                                 (Difficulty)UnityEngine.Random.Range(0, 4),
                                 UnityEngine.Random.value > 0.5f,
                                 UnityEngine.Random.value > 0.5f,
                                 UnityEngine.Random.value > 0.5f,
                                 false,
                                 data.profileUpdateTreasure);
        }

        GameProgress.LearnSpell(0);
        GameProgress.LearnSpell(1);
        GameProgress.LearnSpell(2);
        GameProgress.LearnSpell(3);

        foreach (var item in Game.Defines.unlockOnProfileUpgrade)
        {
            GameProgress.AddUpgrade(item);
            GameProgress.TryToTakeTreasure(item.price);
        }

        SaveProgress();
    }

    internal static void ClearPlayerProfile()
    {
        gameProgress.Clear();
        SaveProgress();
    }

    public static GameProgress.LevelProfile GetLevelProgress(int episodeId, int levelId)
    {
        return gameProgress.GetLevelProfile(episodeId, levelId);
    }

    public static GameProgress.EpisodeProfile GetEpisodeProgress(int episodeId)
    {
        return gameProgress.GetEpisodeProfile(episodeId);
    }

    /// <summary>
    /// Resets the custom-level list and achievements before loading, so values from an earlier
    /// session don't survive a missing or unreadable file.
    /// </summary>
    public static void Initialize()
    {
        customLevelData = new List<CustomLevelData>();
        achievementsProfile.Clear();

        LoadCustomLevelData();
        LoadProgress();
    }

    /// <summary>
    /// Writes the version first, then progress, then achievements; LoadProgress depends on exactly
    /// this order.
    /// </summary>
    public static void SaveProgress()
    {
        FileStream data = File.Create(GamePaths.PathUserData + GamePaths.profileFileName);
        if (data == null)
            return;

        BinaryFormatter binaryFormatter = new BinaryFormatter();
        binaryFormatter.Serialize(data, ProfileVersion);
        binaryFormatter.Serialize(data, gameProgress);
        binaryFormatter.Serialize(data, achievementsProfile);
        data.Close();
    }

    /// <summary>
    /// A new entry takes the run's score and time unconditionally. An existing entry keeps the
    /// higher score and the lower time: with a best of 500 points in 30 s, a run of 700 points in
    /// 35 s leaves 700 and 30. The whole list is then rewritten to its file.
    /// </summary>
    public static void SaveCustomLevelData(string levelFileName, LevelEndData data)
    {
        // This local shadows the static list, which is why the write below names
        // ProfileManager.customLevelData explicitly.
        var customLevelData = GetCustomLevelData(levelFileName);
        bool create = false;
        if (customLevelData == null)
        {
            customLevelData = CreateCustomLevelData(levelFileName);
            create = true;
        }

        if (create || data.scoreCurrent > customLevelData.bestScore)
        {
            customLevelData.bestScore = data.scoreCurrent;
        }

        if (create || data.timeNow < customLevelData.bestTime)
        {
            customLevelData.bestTime = data.timeNow;
        }

        FileStream wfs = File.Create(GamePaths.PathUserData + GamePaths.customLevelDataFileName);
        if (wfs == null)
            return;
        new BinaryFormatter().Serialize(wfs, ProfileManager.customLevelData);
        wfs.Close();
    }

    /// <summary>
    /// Returns quietly when the file doesn't exist, leaving the defaults from the field
    /// initializers or earlier state.
    /// </summary>
    public static void LoadProgress()
    {
        string path = GamePaths.PathUserData + GamePaths.profileFileName;
        if (!File.Exists(path))
            return;

        FileStream data = File.Open(path, FileMode.Open);
        if (data == null)
            return;

        BinaryFormatter binaryFormatter = new BinaryFormatter();

        try
        {
            profileVersion = (int)binaryFormatter.Deserialize(data);
            // If the cast gives null, Validate throws, and the catch below replaces the null
            // progress with a fresh one.
            gameProgress = binaryFormatter.Deserialize(data) as GameProgress;
            gameProgress.Validate();

            achievementsProfile = binaryFormatter.Deserialize(data) as AchievementsProfile;
            // Missing or mismatched achievement data falls back to a cleared profile instead of
            // failing the load.
            if (achievementsProfile == null)
            {
                achievementsProfile = new AchievementsProfile();
                achievementsProfile.Clear();
            }

            // Check if the profile is outdated
            if (profileVersion < ProfileVersion)
            {
                if (profileVersion < 1)
                {
                    UpdateProfile();
                }
                profileVersion = ProfileVersion;
            }
        }
        catch (Exception e)
        {
            //Error
            Debug.LogWarning("[PROFILE] Failed to load profile: " + e.Message);
            if (gameProgress == null)
                gameProgress = new GameProgress();
        }
        data.Close();
    }

    /// <summary>
    /// Upgrades a pre-version-1 profile. Each finished level with no recorded loot gets a value of
    /// its update treasure times its loot ratio (200 treasure at ratio 0.5 gives 100), which is
    /// also added to the treasure total. Spells 0 and 1 are learned once the level list reaches
    /// indices 1 and 4. Profile upgrades are then bought in definition order while the treasure
    /// covers them.
    /// </summary>
    private static void UpdateProfile()
    {
        var profile = gameProgress.GetEpisodeProfile(0);
        for (int i = 0; i < Game.Defines.episodes[0].levels.Length; i++)
        {
            var data = Game.Defines.episodes[0].levels[i];
            if (profile.LevelFinished(i))
            {
                var level = profile.GetProgress(i);
                if (level.mostGoldLooted == 0)
                {
                    level.mostGoldLooted = (uint)((float)data.profileUpdateTreasure * level.lootRatio);
                    gameProgress.AddTreasure(level.mostGoldLooted);
                }
            }

            if (i == 1)
            {
                GameProgress.LearnSpell(0);
            }

            if (i == 4)
            {
                GameProgress.LearnSpell(1);
            }
        }


        for (int i = 0; i < Game.Defines.episodes[0].secretLevels.Length; i++)
        {
            var data = Game.Defines.episodes[0].secretLevels[i];
            int id = 100 + i;
            if (profile.LevelFinished(id))
            {
                var level = profile.GetProgress(id);
                if (level.mostGoldLooted == 0)
                {
                    level.mostGoldLooted = (uint)((float)data.profileUpdateTreasure * level.lootRatio);
                    gameProgress.AddTreasure(level.mostGoldLooted);
                }
            }
        }

        foreach (var item in Game.Defines.unlockOnProfileUpgrade)
        {
            // With 300 treasure and two items priced 200, the first is bought, 100 is left and the
            // second is skipped.
            if(GameProgress.Treasure >= item.price)
            {
                GameProgress.AddUpgrade(item);
                GameProgress.TryToTakeTreasure(item.price);
            }
        }
        
    }

    /// <summary>
    /// Any deserialization error or type mismatch ends in an empty list rather than null, so
    /// GetCustomLevelData can always iterate.
    /// </summary>
    public static void LoadCustomLevelData()
    {
        string path = GamePaths.PathUserData + GamePaths.customLevelDataFileName;
        if (!File.Exists(path))
            return;

        FileStream data = File.Open(path, FileMode.Open);
        if (data == null)
            return;

        try
        {
            customLevelData = new BinaryFormatter().Deserialize(data) as List<CustomLevelData>;
        }
        catch (Exception e)
        {
            Debug.LogWarning("[PROFILE] Failed to load custom level data: " + e.Message);
            customLevelData = null;
        }
        finally
        {
            data.Close();
        }
        if (customLevelData == null)
            customLevelData = new List<CustomLevelData>();
    }


    private static CustomLevelData CreateCustomLevelData(string fileName)
    {
        CustomLevelData ld = new CustomLevelData(fileName);
        customLevelData.Add(ld);
        return ld;
    }

    /// <summary>
    /// Returns the first entry whose file name matches exactly (case-sensitive), or null when there
    /// is none.
    /// </summary>
    public static CustomLevelData GetCustomLevelData(string levelFileName)
    {
        foreach (CustomLevelData cld in customLevelData)
        {
            if (cld.fileName.Equals(levelFileName))
                return cld;
        }
        return null;
    }

    public static uint GetEpisodeScore(int episodeId)
    {
        return gameProgress.GetEpisodeScore(episodeId);
    }

    /// <summary>
    /// Submit high score to leaderboards
    /// </summary>
    public static void UpdateLeaderboards(HighscoreType type)
    {
        switch (type)
        {
            case HighscoreType.episode1:
                ZENVOTRO.GameService.SubmitScore((int)gameProgress.GetEpisodeScore(0), "episode1");
                break;
            default:
                break;
        }
    }

    #region Statistics

    public static void ResetStatisticsAndAchievements()
    {
        ZENVOTRO.GameService.ResetStats(true);
        achievementsProfile.ResetEverything();
        UnityEngine.Debug.Log("[PROFILE] Statistics & achievements cleared!");
        SaveProgress();
    }

    /// <summary>
    /// Statistics change only in studio-level games, except levelsFinishedUser, which is tracked in
    /// any game type. The amount is clamped to 0..1,000,000,000 before it is stored, and
    /// achievements get the stored value.
    /// </summary>
    public static void SetStat(StatisticType type, int amount, bool increaseOnly = true)
    {
        if (LiveData.CurrentGameType != GameType.studioLevel && type != StatisticType.levelsFinishedUser)
            return;

        Stats.SetValue(type, (uint)UnityEngine.Mathf.Clamp(amount, 0, 1000000000));
        ZENVOTRO.Achievements.OnStatChanged(type, (int)Stats.GetValue(type));
    }

    /// <summary>
    /// Achievements receive the saved value plus the temporary one, with the extra flag set, so
    /// progress can be reported before the temporary value is applied.
    /// </summary>
    public static void IncreaseTemporaryStat(StatisticType type, uint amount)
    {
        if (LiveData.CurrentGameType != GameType.studioLevel && type != StatisticType.levelsFinishedUser)
            return;


        Stats.IncraseValue_Temp(type, amount);
        var val = Stats.GetValue(type) + Stats.GetValue_Temp(type);
        ZENVOTRO.Achievements.OnStatChanged(type, (int)val, true);
    }

    public static void IncreaseStat(StatisticType type, uint amount = 1)
    {
        if (LiveData.CurrentGameType != GameType.studioLevel && type != StatisticType.levelsFinishedUser)
            return;

        Stats.IncreaseValue(type, amount);
        ZENVOTRO.Achievements.OnStatChanged(type, (int)Stats.GetValue(type));
    }

    /// <summary>
    /// Add all temporary stats to actual profile stats and clear them.
    /// </summary>
    public static void ApplyTemporaryStats()
    {
        for (int i = 0; i < 12; i++)
        {
            var type = (StatisticType)i;
            var val = Stats.GetValue_Temp(type);
            Stats.IncreaseValue(type, val);
        }
        ClearTemporaryStats();
    }

    /// <summary>
    /// Clear all temporary statistics.
    /// </summary>
    public static void ClearTemporaryStats()
    {
        for (int i = 0; i < 12; i++)
            Stats.SetValue_Temp((StatisticType)i, 0);
    }

    /// <summary>
    /// Holds two parallel arrays of 12 entries indexed by StatisticType: saved values and temporary
    /// values. Every setter caps results at 4,000,000,000. With incOnly set, the setters ignore
    /// values that don't exceed the current one.
    /// </summary>
    public class Statistics
    {
        private readonly uint MAX_VALUE = 4000000000;

        private uint[] values = new uint[12];
        private uint[] temp = new uint[12];

        public uint GetValue(StatisticType type)
        {
            return values[(int)type];
        }

        public uint GetValue_Temp(StatisticType type)
        {
            return temp[(int)type];
        }

        public void SetValue(StatisticType type, uint value, bool incOnly = false)
        {
            if (incOnly && value <= Val(type))
                return;
            values[(int)type] = Math.Min(value, MAX_VALUE); ;
        }

        public void SetValue_Temp(StatisticType type, uint value, bool incOnly = false)
        {
            if (incOnly && value <= ValTemp(type))
                return;
            temp[(int)type] = Math.Min(value, MAX_VALUE);
        }

        public void IncreaseValue(StatisticType type, uint amount)
        {
            values[(int)type] = (uint)Math.Min(values[(int)type] + amount, MAX_VALUE);
        }

        public void IncraseValue_Temp(StatisticType type, uint amount)
        {
            temp[(int)type] = (uint)Math.Min(temp[(int)type] + amount, MAX_VALUE);
        }

        private uint Val(StatisticType type)
        {
            return values[(int)type];
        }

        private uint ValTemp(StatisticType type)
        {
            return temp[(int)type];
        }
    }
    #endregion



    /// <summary>
    /// Best score and best time for one custom level file, serialized as a list by
    /// SaveCustomLevelData.
    /// </summary>
    [Serializable]
    public class CustomLevelData
    {
        public string fileName = "";
        public uint bestScore = 0;
        public double bestTime = 0;

        public CustomLevelData(string file)
        {
            fileName = file;
        }
    }
}
