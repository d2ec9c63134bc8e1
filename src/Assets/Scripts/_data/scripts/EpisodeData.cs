/*
 * Describes one episode as lists of main, bonus and secret levels that share one integer id
 * scheme: a main level's id is its index, a secret level's id is 100 plus its index, and a bonus
 * level's id is 200 plus its index. FetchData fills each level's mapHeader by parsing the second
 * line of its level text asset, and it tags bonus and secret entries with their type.
 * ConstructOrderedList gives the play order and UnlockedBy gives the level that unlocks another,
 * both using the same ids.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using UnityEngine;

[CreateAssetMenu(fileName = "Episode Data", menuName = "Wizordum/Episode Data", order = 1)]
public class EpisodeData : ScriptableObject {
    [Serializable]
    public class LevelData
    {
        public enum Type
        {
            normal,
            bonus,
            secret
        }

        public enum Episode
        {
            Episode1,
            Episode2,
            Episode3,
        }

        [Serializable]
        public struct DefaultUnlocks
        {
            [Header("Skills")]
            public bool divineTouch;
            public bool spell1;
            public bool spell2;
            public bool spell3;
            public bool spell4;

            [Header("Weapons")]
            public bool fireRings;
            public bool frostWeaver;
            public bool spellStriker;
            public bool pyroblast;
            public bool stormGauntlets;
            public bool magicBombs;
        }

        public TextAsset level;
        public LevelEditorDefines.MapHeader mapHeader;
        public Sprite thumbnail;
        public Type type;
        public Episode episode;
        public uint profileUpdateTreasure;  // Total value of treasures to add to profile
        public DefaultUnlocks defaultUnlocks;
        public string achievementId;        // Id of the achievement corresponding to this map, leave empty to ignore 

        public int bonusLevelId = -1;       // Id of the bonus map inside this map
        public int secretLevelId = -1;      // Id of the secret map inside this map
        public int ownerLevelId = -1;
     }
  
    public int id;
    public string displayName = "";
    public LevelData[] levels;
    public LevelData[] bonusLevels;
    public LevelData[] secretLevels;

    public List<int> ConstructOrderedList()
    {
        List<int> list = new List<int>();
    
        // Each main level is followed by its secret level, if it has one. For example, with three
        // main levels where level 1 has secretLevelId 0, the order is 0, 1, 100, 2.
        for(int i =0; i < levels.Length; i++)
        {
            list.Add(i);
            if(levels[i].secretLevelId >= 0)
                list.Add(levels[i].secretLevelId + 100);
        }

        return list;
    }
    
    internal int UnlockedBy(int levelId)
    {
        // Level 0 has no unlocking level. Main level n is unlocked by n-1. Secret level 100+k is
        // unlocked by the main level whose secretLevelId is k, or -1 if no main level claims it.
        if (levelId == 0)
            return -1;
        
        if(levelId < 100)
        {
            return levelId - 1;
        }
        if (levelId >= 100)
        {
            int secretLevelId = levelId - 100;
            for(int i =0; i < levels.Length; i++)
            {
                if (levels[i].secretLevelId == secretLevelId)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    public void FetchData()
    {
        // The archive name uses id + 1, so episode 0 reads Data1.dat; the using block closes the
        // archive after all three loops.
        string basePath = Application.streamingAssetsPath + "/Data" + (id + 1) + ".dat";

        using (ZipArchive archive = ZipFile.Open(basePath, ZipArchiveMode.Read))
        {
            for (int i = 0; i < levels.Length; i++)
            {
                string levelId = (i + 1).ToString("00");
                string fileName = "e" + (id + 1) + "l" + levelId + ".map";

                SetData(levels[i]);

            }

            for (int i = 0; i < bonusLevels.Length; i++)
            {
                string levelId = (i + 1).ToString();
                string fileName = "e" + (id + 1) + "b" + levelId + ".map";

                SetData(bonusLevels[i]);
                // The type is set after parsing, so bonus and secret entries are tagged no matter
                // what value was serialized.
                bonusLevels[i].type = LevelData.Type.bonus;
            }

            for (int i = 0; i < secretLevels.Length; i++)
            {
                string levelId = (i + 1).ToString();
                string fileName = "e" + (id + 1) + "s" + levelId + ".map";

                SetData(secretLevels[i]); 
                secretLevels[i].type = LevelData.Type.secret;
            }
        }
    }

    internal LevelData GetLevelData(int id)
    {
        // Ranges are checked from the highest down: id 203 reads bonusLevels[3] and id 101 reads
        // secretLevels[1]. Only main ids are bounds-checked, giving null past the end.
        if (id >= 200)
            return bonusLevels[id - 200];
        if (id >= 100)
            return secretLevels[id - 100];
        if (id >= levels.Length)
            return null;
        return levels[id];
    }
    
    private void SetData(LevelData level)
    {
        if (level.level == null)
            return;

        string[] lines = null;
        int lineToUse = 0;
        if (level.level)
        {
            // The header is the second line of the text split on newline characters; the first
            // line is skipped.
            lines = level.level.text.Split('\n');
            lineToUse = 1;
        }

        string data = lines[lineToUse];
        level.mapHeader.FromSaveString(data);
    }
}
