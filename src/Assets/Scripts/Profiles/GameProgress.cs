/*
 * Keeps a player's saved progress: per-episode lists of per-level records, learned spells, owned
 * upgrade ids and a treasure balance. Callers reach level records through GetEpisodeProfile,
 * GetLevelProfile or EpisodeProfile.GetProgress, each of which creates and stores an empty record
 * on first lookup instead of returning null. The two EpisodeProfile save methods merge a finished
 * run into the stored record by keeping only improvements. They also grant achievements and newly
 * looted gold, then ask ProfileManager to save. Lock state is worked out on demand from finished
 * flags and the episode definitions in Game.Defines.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GameProgress
{
    [System.Serializable]
    public struct SpellData
    {
        public bool learned;
        public int level;
        public int charges;

        /// <summary>
        /// Resets one spell slot, with charges going back to 1, not 0. SpellData is a struct, so
        /// Clear only changes the stored slot when called directly on an array element or field, as
        /// GameProgress.Clear does.
        /// </summary>
        public void Clear()
        {
            learned = false;
            level = 0;
            charges = 1;
        }
    }

    [System.Serializable]
    public class LevelProfile
    {
        /// <summary>
        /// -1 marks a record with no level yet; GetProgress sets the id when it creates a record.
        /// </summary>
        public int id = -1;

        /// <summary>
        /// Times are in seconds. A value at or below 0 means no time is recorded yet, and the save
        /// methods test for that before comparing.
        /// </summary>
        public double bestTime        = -1;
        public double bestTimeRun     = -1;

        public float lootRatio               = 0f;
        public uint levelScore               = 0;
        public uint mostGoldLooted           = 0;
        public bool allEnemies               = false;
        public bool allTreasure              = false;
        public bool allSecrets               = false;
        public bool allChests                = false;
        public bool parTime                  = false;

        public bool finished                 = false;
        public bool secretFinished           = false;

        /// <summary>
        /// Holds one flag per difficulty. SaveProgress sets every entry up to the difficulty
        /// played, so the array needs a slot for the highest Difficulty value.
        /// </summary>
        public bool[] difficultiesBeaten = new bool[4];

        /// <summary>
        /// Only enemies, treasure and secrets count; chests and par time don't.
        /// </summary>
        public bool Perfect { get { return allEnemies && allTreasure && allSecrets; } }
    }

    [System.Serializable]
    public class EpisodeProfile
    {
        public int id = -1;
        List<LevelProfile> levels = new List<LevelProfile>();

        /// <summary>
        /// Level 0 is always open. For any other level, the episode definition names the level that
        /// unlocks it, and a negative answer means nothing does. Ids 100-199 need the secret exit
        /// of the unlocking level, while other ids only need it finished. Example: if UnlockedBy(3)
        /// returns 2, level 3 opens once level 2's record has finished set.
        /// </summary>
        public bool LevelUnlocked ( int levelId )
        {
            if ( levelId == 0 )
            {
                return true;
            }

            int unlockID = Game.Defines.episodes[id].UnlockedBy(levelId);

            if ( unlockID >= 0 )
            {
                if ( levelId >= 100 && levelId < 200 ) // Secret levels are in 100-199 range
                {
                    return SecretLevelFinished(unlockID);
                }
                
                return LevelFinished(unlockID);
            }

            return false;
        }

        /// <summary>
        /// Returns false when the level has no record, and unlike GetProgress it creates none.
        /// </summary>
        public bool ParTimeReached ( int levelId )
        {
            foreach ( LevelProfile level in levels )
            {
                if ( level.id == levelId )
                {
                    return level.parTime;
                }
            }

            return false;
        }

        public bool LevelFinished(int levelId)
        {
            return levels.Exists(x => x.id == levelId && x.finished);
        }

        public bool SecretLevelFinished ( int levelId )
        {
            return levels.Exists(x => x.id == levelId && x.secretFinished);
        }

        /// <summary>
        /// Sums each stored level's best score; an episode with no records scores 0.
        /// </summary>
        public uint GetScore ()
        {
            uint score = 0;

            foreach( LevelProfile level in levels )
            {
                score += level.levelScore;
            }

            return score;
        }

        /// <summary>
        /// The count includes levels that were only looked up through GetProgress, not just those
        /// played.
        /// </summary>
        public int ProgressCount { get { return levels.Count; } }

        /// <summary>
        /// Find-or-create. A missing level gets a fresh record added to the list, so callers never
        /// get null, but each lookup of a new id grows the list.
        /// </summary>
        public LevelProfile GetProgress(int levelId)
        {
            LevelProfile level = levels.Find(x => x.id == levelId);

            if(level == null)
            {
                level = new LevelProfile();
                level.id = levelId;
                levels.Add(level);
            }

            return level;
        }

        /// <summary>
        /// Records a speed-run time. Times of 0.01 s or less are ignored. A new best is stored and
        /// submitted in hundredths of a second, so 12.345 s becomes 1234. Par time stays set once
        /// reached. The whole profile is saved even when nothing improved.
        /// </summary>
        public void SaveTimeRunProgress ( int levelId, double time )
        {
            if ( time <= 0.01f )
            {
                return;
            }

            LevelProfile profile = GetProgress(levelId);
            EpisodeData.LevelData levelData = Game.Defines.episodes[id].GetLevelData(levelId);

            if ( profile.bestTimeRun <= 0 || time < profile.bestTimeRun )
            {
                profile.bestTimeRun = time;

                ZENVOTRO.GameService.SubmitScoreOverride((int)(time * 100), ZENVOTRO.GameService.SpeedRunHighscoreName(id, levelId));
            }


            // Carries a better speed-run time over into the level's overall best time.
            if ( profile.bestTimeRun < profile.bestTime )
            {
                profile.bestTime = profile.bestTimeRun;
            }

            // Check if par time reached
            profile.parTime |= time <= levelData.mapHeader.parTime;

            ProfileManager.SaveProgress();
        }

        /// <summary>
        /// Merges one finished run into the level record: each stat keeps the better of the stored
        /// and new values, and each flag stays true once set. It then marks the level finished. If
        /// the run opened the secret exit, it also sets secretFinished, which LevelUnlocked reads
        /// for levels 100-199. Finally it saves.
        /// </summary>
        public void SaveProgress(int levelId, double time, float lootRatio, uint score, Difficulty difficulty, 
                                 bool allEnemies, bool allSecrets, bool allChests, bool secretLevelUnlocked, uint goldLooted )
        {
            LevelProfile profile = GetProgress(levelId);
            EpisodeData.LevelData levelData = Game.Defines.episodes[id].GetLevelData(levelId);

            if(profile.bestTime <= 0 || time < profile.bestTime)
            {
                profile.bestTime = time;
            }

            if(lootRatio > profile.lootRatio)
            {
                profile.lootRatio = lootRatio;
            }

            if(score > profile.levelScore)
            {
                profile.levelScore = score;
            }

            // Marks the played difficulty and every lower one as beaten; a difficulty whose value
            // is 2 sets indices 0, 1 and 2.
            for(int i = 0; i <= (int)difficulty; ++i)
            {
                profile.difficultiesBeaten[i] = true;
            }

            // Full treasure is judged by the loot ratio reaching 1, since no flag for it is passed
            // in.
            profile.allTreasure = profile.allTreasure || lootRatio >= 1f;
            profile.allEnemies = profile.allEnemies || allEnemies;
            profile.allSecrets = profile.allSecrets || allSecrets;
            profile.allChests = profile.allChests || allChests;

            // Only gold above the previous best goes into the wallet, so replays don't pay twice.
            // With a best of 30, a 50-gold run adds 20, and a later 40-gold run adds nothing. The
            // check also keeps the unsigned subtraction from going below zero.
            if ( goldLooted > profile.mostGoldLooted )
            {
                uint newGold = goldLooted - profile.mostGoldLooted;

                profile.mostGoldLooted = goldLooted;
                ProfileManager.GameProgress.AddTreasure(newGold);
            }
            
            // Tests the stored record, so flags earned on earlier runs also count toward the
            // perfect-level achievement.
            if(profile.allTreasure && profile.allEnemies && profile.allSecrets)
            {
                ZENVOTRO.Achievements.AchieveSafe("level-perf");
            }

            // This check runs before parTime is updated below. That way the par-time achievement
            // fires only on the first run under par, and never on bonus levels. Doing the update
            // first would stop this condition from ever being true.
            if(Level.LevelType != LevelType.bonus && !profile.parTime && time <= levelData.mapHeader.parTime)
            {
                ZENVOTRO.Achievements.AchieveSafe("par-time");
            }

            // Check if par time reached
            profile.parTime = profile.parTime || time <= levelData.mapHeader.parTime;

            profile.finished = true;
            
            if(secretLevelUnlocked)
            {
                profile.secretFinished = true;
            }
            
            ProfileManager.SaveProgress();
        }

        /// <summary>
        /// True if at least one stored level is Perfect; false for an episode with no records.
        /// </summary>
        internal bool AnyPerfectLevel()
        {
            foreach(LevelProfile profile in levels)
            {
                if(profile.Perfect)
                {
                    return true;
                }
            }

            return false;
        }
    }

    private List<EpisodeProfile> episodes = new List<EpisodeProfile>();
    private List<string> upgradesFound = new List<string>();

    /// <summary>
    /// Four spell slots indexed by spell id. HasSpell, LearnSpell and ForgetSpell index the array
    /// directly, so an id outside 0-3 throws IndexOutOfRangeException.
    /// </summary>
    private SpellData[] spells = new SpellData[4];
    private SpellData divineTouch;

    /// <summary>
    /// The wallet is shared by all episodes. Only the treasure methods below and Clear change it.
    /// </summary>
    private uint treasure = 0;

    public uint Treasure {  get { return treasure; } }

    /// <summary>
    /// Refuses instead of going below zero. With 50 held, taking 80 returns false and leaves 50,
    /// while taking 30 leaves 20.
    /// </summary>
    public bool TryToTakeTreasure ( uint amount )
    {
        if(amount > treasure)
        {
            return false;
        }

        treasure -= amount;

        return true;
    }

    public void ClearTreasure()
    {
        treasure = 0;
    }

    public void AddTreasure ( uint amount )
    {
        treasure += amount;
    }

    public bool HasTreasure ( uint amount )
    {
        return treasure >= amount;
    }

    /// <summary>
    /// Wipes all progress in place, keeping the same episode list and spell array. Each spell slot
    /// goes back to the SpellData.Clear defaults.
    /// </summary>
    internal void Clear ()
    {
        if(upgradesFound == null)
        {
            upgradesFound = new List<string>();
        }
        else
        {
            upgradesFound.Clear();
        }

        episodes.Clear();

        for ( int i = 0; i < spells.Length; i++ )
        {
            spells[i].Clear();
        }

        divineTouch.Clear();

        treasure = 0;
    }

    /// <summary>
    /// Replaces a null upgrade list or spell array with empty ones, so later calls don't
    /// dereference null.
    /// </summary>
    public void Validate()
    {
        if (upgradesFound == null)
        {
            upgradesFound = new List<string>();
        }

        if (spells == null)
        {
            spells = new SpellData[4];
        }
    }

    /// <summary>
    /// Unlike GetEpisodeProfile, creates no record, so an unknown episode scores 0.
    /// </summary>
    public uint GetEpisodeScore ( int episodeID )
    {
        EpisodeProfile episode = episodes.Find(x => x.id == episodeID);

        if(episode == null)
        {
            return 0;
        }

        return episode.GetScore();
    }

    /// <summary>
    /// Find-or-create like EpisodeProfile.GetProgress, so the result is never null.
    /// </summary>
    public EpisodeProfile GetEpisodeProfile ( int id )
    {
        EpisodeProfile profile = episodes.Find(x => x.id == id);

        if(profile == null)
        {
            profile = new EpisodeProfile();
            profile.id = id;
            episodes.Add(profile);
        }

        return profile;
    }

    public LevelProfile GetLevelProfile ( int episodeId, int levelId )
    {
        EpisodeProfile episodeProfile = GetEpisodeProfile(episodeId);

        return episodeProfile.GetProgress(levelId);
    }

    public bool HasSpell ( int spellId )
    {
        return spells[spellId].learned;
    }

    /// <summary>
    /// Clears only the learned flag of slots 0-3, leaving levels, charges and divine touch as they
    /// were. Unlike LearnSpell and ForgetSpell, it saves at once.
    /// </summary>
    public void EraseSpells ()
    {
        for(int i = 0; i < 4; ++i)
        {
            ForgetSpell(i);
        }
        
        ProfileManager.SaveProgress();
    }

    public void ForgetSpell ( int spellId )
    {
        spells[spellId].learned = false;
    }

    public void RemoveAllUpgrades()
    {
        upgradesFound.Clear();
        ProfileManager.SaveProgress();
    }

    public void LearnDivineTouch ()
    {
        divineTouch.learned = true;
    }

    public void ForgetDivineTouch()
    {
        divineTouch.learned = false;
    }

    public void LearnSpell ( int spellId )
    {
        spells[spellId].learned = true;
    }

    /// <summary>
    /// Stores the item's uid at most once, so HasUpgrade is a plain membership test.
    /// </summary>
    internal void AddUpgrade(ShopItemData item)
    {
        if(!upgradesFound.Contains(item.uid))
        {
            upgradesFound.Add(item.uid);
        }
    }

    public bool HasUpgrade ( string uid )
    {
        return upgradesFound.Contains(uid);
    }

    /// <summary>
    /// Walks episode 0's levels in order, treats each array index as its level id, and returns the
    /// first level that isn't finished. The last level is returned as soon as it is reached,
    /// without being checked. Example with five levels: if 0 and 1 are finished, i=2 returns
    /// levels[2]; if 0-3 are finished, i=4 returns levels[4]. Returns null only when the episode
    /// has no levels.
    /// </summary>
    public EpisodeData.LevelData GetLastLevelUnlocked ()
    {
        EpisodeProfile progress = GetEpisodeProfile(0);

        int maxLevelUnlocked = -1;

        for(int i = 0; i < Game.Defines.episodes[0].levels.Length; ++i)
        {
            maxLevelUnlocked++;

            if(maxLevelUnlocked >= (Game.Defines.episodes[0].levels.Length - 1))
            {
                return Game.Defines.episodes[0].levels[maxLevelUnlocked];
            }

            if(!progress.LevelFinished(i))
            {
                return Game.Defines.episodes[0].levels[i];
            }
        }

        return null;
    }

    /// <summary>
    /// A null item counts as not owned.
    /// </summary>
    internal bool HasUpgrade(ShopItemData shopItemData)
    {
        if ( shopItemData == null )
        {
            return false;
        }

        if (upgradesFound == null)
        {
            upgradesFound = new List<string>();
        }

        return upgradesFound.Contains(shopItemData.uid);
    }
}
