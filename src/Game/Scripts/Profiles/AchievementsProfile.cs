/// <summary>
/// Keeps achievement counters and flags in a fixed-size array of slots. A slot is bound to an
/// achievement id the first time GetData sees that id. SetValue writes the counter and decides
/// whether the goal is met, and GetValue and IsAchieved read them back.
/// </summary>
[System.Serializable]
public class AchievementData
{
    public int counter = 0;
    public bool achieved = false;

    // Util for easier steam/platform achievement searching
    public string uid = "";
}

[System.Serializable]
public class AchievementsProfile
{
    /// <summary>
    /// Fills every slot with a fresh entry, since GetData reads each slot's uid.
    /// </summary>
    public void Clear ()
    {
        for ( int i = 0; i < ZENVOTRO.Achievements.maxAchievements; i++ )
        {
            achievements[i] = new AchievementData();
        }
    }

    /// <summary>
    /// Zeros the existing entries, then replaces the array with fresh entries that have no id.
    /// </summary>
    public void ResetEverything ()
    {
        foreach ( var a in achievements )
        {
            a.counter = 0;
            a.achieved = false;
        }

        AchievementData[] newAchievements = new AchievementData[ZENVOTRO.Achievements.maxAchievements];

        for ( int i = 0; i < newAchievements.Length; i++ )
        {
            newAchievements[i] = new AchievementData();
            newAchievements[i].counter = 0;
            newAchievements[i].achieved = false;
            newAchievements[i].uid = "";
        }

        achievements = newAchievements;
    }

    public void SetValue(ZENVOTRO.AchievementInfo info, int value)
    {
        AchievementData achiv = GetData(info.id);

        if(achiv == null) return;

        achiv.counter = value;
        // This is recomputed on every set, so lowering the value can clear it: with a goal of 10,
        // a value of 12 gives true and a value of 8 gives false.
        achiv.achieved = value >= info.statisticGoal;
    }

    public int GetValue (string achievementId)
    {
        AchievementData achiv = GetData(achievementId);

        if(achiv == null) return 0;

        return achiv.counter;
    }

    /// <summary>
    /// Returns the slot bound to the id, or else binds the first empty slot to it. Reads through
    /// GetValue and IsAchieved also use up slots this way, and the result is null once every slot
    /// is taken.
    /// </summary>
    public AchievementData GetData(string achievementId)
    {
        // Find by id
        foreach ( var a in achievements )
        {
            if(a.uid == achievementId) return a;
        }

        foreach ( var a in achievements )
        {
            if(string.IsNullOrEmpty(a.uid))
            {
                a.uid = achievementId;
                return a;
            }
        }

        return null;
    }

    public bool IsAchieved (string achievementId)
    {
        AchievementData achiv = GetData(achievementId);

        if(achiv == null) return false;

        return achiv.achieved;
    }

    public AchievementData[] achievements = new AchievementData[ZENVOTRO.Achievements.maxAchievements];
}
