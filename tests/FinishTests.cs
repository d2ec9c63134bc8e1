/*
 * Walks a new game through scripted runs of HostRun, each a fresh start of the game: ToFirstLevel
 * reaches E1L1, and ToWonScreen and ToShop extend it step by step. Each test appends its own steps
 * and shows, then splits the output on "[scene] " so the last pieces are the run's last shows.
 * WithGold seeds the data folder before the game starts, and SavedProfile reads the profile back
 * from that folder after the run has ended.
 */
using System;
using System.IO;
using UnityEngine.SceneManagement;
using Xunit;

// Finishing E1L1 (walking into its end trigger), the won screen, the shop that follows and the next level.
public class FinishTests
{
    const string ToFirstLevel = "wait 2\nkey Space\nwait 3\nclick New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";
    const string ToWonScreen = ToFirstLevel + "hold W 3\nwait 8\n"; // the end trigger lies two tiles ahead of the start
    /// <summary>
    /// Mouse0 is fire, which leaves the won screen for the shop.
    /// </summary>
    const string ToShop = ToWonScreen + "key Mouse0\nwait 3\n";

    // The profile as the game reads it back from the run's data folder.
    static GameProgress SavedProfile(string dataDir)
    {
        // Set before Initialize so the profile is read from this run's folder.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
        ProfileManager.Initialize();
        return ProfileManager.GameProgress;
    }

    // A player who kept 1000 gold from earlier levels.
    static void WithGold(string dataDir)
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
        // HostRun calls this before it sets the variable itself, so the path is set here and the
        // folder made before the profile is written.
        Directory.CreateDirectory(GamePaths.PathUserData);
        ProfileManager.Initialize();
        // Cleared first, so the treasure is exactly 1000 whatever the new profile held.
        ProfileManager.GameProgress.ClearTreasure();
        ProfileManager.GameProgress.AddTreasure(1000);
        ProfileManager.GameProgress.RemoveAllUpgrades(); // saves profile.dat
    }

    [Fact]
    public void WalkingIntoTheEndFinishesTheLevelAndContinuingOpensTheShop()
    {
        string text = HostRun.Run(ToWonScreen + "show\nkey Mouse0\nwait 3\nshow\n", out string dataDir);
        // shows[^2] is the won screen and shows[^1] the shop that Fire opened.
        string[] shows = text.Split("[scene] ");

        Assert.StartsWith("Game", shows[^2]);
        Assert.Contains("[text] labelStatus: Level Complete", shows[^2]);
        Assert.Contains("[text] Par Time Value: 02:00.00", shows[^2]);
        Assert.Contains("[text] Kills Value: 0/0", shows[^2]);
        Assert.Contains("[text] labelPrompt: Press Fire to continue", shows[^2]);
        Assert.StartsWith("Shop", shows[^1]);
        Assert.Contains("[text] labelTitle: Heavy Mace", shows[^1]);
        Assert.Contains("[text] labelTitle: Chain Striker", shows[^1]);
        Assert.Equal("Shop", SceneManager.GetActiveScene().name);
        // Episode 0, level 0 is E1L1, read back from the saved profile on disk.
        Assert.True(SavedProfile(dataDir).GetEpisodeProfile(0).LevelFinished(0));
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void HoldingInteractOnAnItemBuysIt()
    {
        // the profile keeps the upgrade when the shop is left (Shop.ConfirmExit saves it)
        string text = HostRun.Run(ToShop + "hold E 1.5\nshow\nkey Escape\nwait 1\nclick Yes\nwait 3\n", out string dataDir, WithGold);
        string shop = text.Split("[scene] ")[^1];

        Assert.Contains("[text] labelPrice: Purchased", shop);
        // Seeded with 1000 and left with 700: the mace upgrade cost 300.
        Assert.Contains("[text] Label Gold: 700", shop);
        var profile = SavedProfile(dataDir);
        Assert.True(profile.HasUpgrade("mace-upgrade"));
        Assert.False(profile.HasUpgrade("striker-upgrade"));
        Assert.Equal(700u, profile.Treasure);
        Assert.True(ProfileManager.Achievements.IsAchieved("shop1"));
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void LeavingTheShopLoadsTheNextLevel()
    {
        string text = HostRun.Run(ToShop + "key Escape\nwait 1\nshow\nclick Yes\nwait 8\nshow\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.Contains("[text] Label Title: Exit Shop", shows[^2]);
        Assert.StartsWith("Game", shows[^1]);
        Assert.Contains("[text] labelMessage: • The Cellars •", shows[^1]);
        Assert.Equal(1, LiveData.ActiveLevelId);
        Assert.Equal("The Cellars", LevelLoader.header.title);
        Assert.DoesNotContain("Exception", text);
    }
}
