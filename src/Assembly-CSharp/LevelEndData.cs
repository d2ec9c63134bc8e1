/// <summary>
/// Carries the counts, scores, times and treasure of a finished level as plain values. Three
/// properties turn the counts into all-or-nothing flags.
/// </summary>
public struct LevelEndData
{
    public int enemiesAll;
    public int enemiesKilled;

    public int secretsAll;
    public int secretsFound;

    public float lootRatio;

    public uint scoreCurrent;
    public uint scoreBest;
    public uint scoreOverall;

    public double timeNow;
    public double timePar;
    public double timeBest;
    public double timeRunBest;

    public bool  secretEnding;

    // Treasure belonging before the level
    public uint treasureBefore;

    // Treasure belonging to the player after the level
    public uint treasureNow;

    /// <summary>
    /// With zero enemies, or zero secrets, the matching flag stays false.
    /// </summary>
    public bool AllEnemiesKilled => (enemiesAll > 0 && enemiesKilled >= enemiesAll);

    public bool AllSecretsFound => (secretsAll > 0 && secretsFound >= secretsAll);

    public bool AllLootFound => lootRatio >= 1.0f;
}
