using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// Progress between levels and starts: gold and upgrades kept, achievements, the secret and bonus levels, custom adventures.
public class ProgressTests
{
    /// <summary>
    /// Waits through the splash and presses Space to reach the main menu.
    /// </summary>
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";
    const string ToFirstLevel = ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";
    /// <summary>
    /// Three seconds of W is what it takes to cross those two tiles. Longer walks may overshoot
    /// into other triggers.
    /// </summary>
    const string WalkToTheEnd = "hold W 3\nwait 8\n"; // the end trigger lies two tiles ahead of the start
    const string LeaveTheShop = "key Escape\nwait 1\nclick Yes\nwait 8\n";
    // In E1L2, god mode on, beside its rat (one tile ahead, south), the mace's alternative attack (raised while held, swung when let go) six times.
    static readonly string MaceAltAtTheRat = "key BackQuote\ntype /wizgod\ntype /player move -3 -1\nkey BackQuote\nwait 0.5\n" + string.Concat(Enumerable.Repeat("hold Mouse1 0.3\nwait 0.6\n", 6));

    // The profile as the game reads it back from the run's data folder.
    static GameProgress SavedProfile(string dataDir)
    {
        // Setting the variable and initializing again makes ProfileManager read profile.dat from
        // that folder. This replaces the state the run left behind.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
        ProfileManager.Initialize();
        return ProfileManager.GameProgress;
    }

    /// <summary>
    /// galaxy.json is where the GOG store used in these runs keeps achievements, stats and
    /// leaderboards.
    /// </summary>
    static JObject Galaxy(string dataDir) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "galaxy.json")));

    /// <summary>
    /// Gives a setup action that seeds the next run's folder with everything the previous run
    /// wrote.
    /// </summary>
    static Action<string> CopyOf(string dataDir) => next => CopyFolder(dataDir, next);

    static void CopyFolder(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        // Recurses so subfolders such as Saves and Data are copied too.
        foreach (var d in Directory.GetDirectories(from)) CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
    }

    [Fact]
    public void TimeRunOfTheFirstLevelGoesToItsSpeedRunBoardShownOnTheLevelPageOnTheNextStart()
    {
        // Time Run is offered for a finished level: the console marks E1L1 finished first
        const string toTimeRun = "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Time Run\nwait 0.5\n";
        string text = HostRun.Run(ToMainMenu + "key BackQuote\ntype /profile unlock 1 1\nkey BackQuote\n" + toTimeRun + "click Start\nwait 8\n"
            + WalkToTheEnd + "show\nkey Mouse0\nwait 4\nquit\n", out string dir);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelStatus: Timed Run Finished", text.Split("[scene] ")[^1]);
        Assert.Equal("Main Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name); // no shop after a time run
        double best = SavedProfile(dir).GetLevelProfile(0, 0).bestTimeRun;
        // A walk of two tiles takes seconds, so anything outside 1 to 30 seconds points to a wrong
        // unit or a missing time.
        Assert.InRange(best, 1, 30);
        Assert.True(ProfileManager.Achievements.IsAchieved("timed-run"));
        // Takes the first value of the first entry on the sr-101 board.
        int submitted = (int)Galaxy(dir)["leaderboards"]["sr-101"]["scores"].First.First;
        // The board keeps hundredths of a second, truncated, so a best time of 12.345 s is
        // submitted as 1234.
        Assert.Equal((int)(best * 100), submitted);

        text = HostRun.Run(ToMainMenu + toTimeRun + "show\nquit\n", out _, CopyOf(dir));
        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Rank: 1", text);
        Assert.Contains("[text] Name: " + ZENVOTRO.GameService.GetUserName(), text);
        Assert.Contains("[text] Score: " + GameUtil.FormatTimeDetailed((uint)submitted), text);
    }

    [Fact]
    public void GoldEarnedInTheFirstLevelIsSpentInTheShopAndTheRestKeptWithTheLevelsAchievement()
    {
        // the gold pile lies one tile left of the start; the shop's Heavy Mace costs 300
        string text = HostRun.Run(ToFirstLevel + "hold A 0.4\nhold D 0.4\n" + WalkToTheEnd + "key Mouse0\nwait 3\nshow\nhold E 1.5\nshow\n" + LeaveTheShop + MaceAltAtTheRat, out string dir);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        // The shop shows 400 gold before the buy. After paying 300, 100 is left.
        Assert.Contains("[text] Label Gold: 400", shows[^2]);
        Assert.Contains("[text] Label Gold: 100", shows[^1]);
        var profile = SavedProfile(dir);
        Assert.Equal(100u, profile.Treasure);
        Assert.True(profile.HasUpgrade("mace-upgrade"));
        Assert.False(UnityEngine.Object.FindObjectOfType<CreatureMelee>().Alive); // the Heavy Mace bought: its alternative attack works
        Assert.True(ProfileManager.Achievements.IsAchieved("outer-ward")); // E1L1's achievementId
        Assert.Equal(1, ProfileManager.Achievements.GetValue("hoarder")); // one treasure of three picked up
        Assert.False(ProfileManager.Achievements.IsAchieved("hoarder"));
        var galaxy = Galaxy(dir);
        Assert.NotNull(galaxy["achievements"]["outer-ward"]);
        Assert.Null(galaxy["achievements"]["hoarder"]);
        Assert.Equal(1, (int)galaxy["stats"]["bonusItems"]);
        Assert.Equal(300, (int)galaxy["stats"]["treasurespent"]);

        // the next start reads profile.dat back: the level page shows the gold left; the main menu sends the platform
        // (here a new GOG store) the achievements of the profile
        text = HostRun.Run(ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nshow\nquit\n", out string next,
            d => { CopyOf(dir)(d); File.Delete(Path.Combine(d, "galaxy.json")); });
        Assert.Contains("[text] labelGold: 100", text);
        Assert.Equal(100u, ProfileManager.GameProgress.Treasure);
        Assert.True(ProfileManager.GameProgress.HasUpgrade("mace-upgrade"));
        Assert.True(ProfileManager.Achievements.IsAchieved("outer-ward"));
        Assert.NotNull(Galaxy(next)["achievements"]["outer-ward"]);
    }

    [Fact]
    public void SecretExitLeadsToTheSecretLevelWhoseEndFiresItsAchievementAndReturnsToTheEpisode()
    {
        // The console finishes E1L1 through its secret exit, so no walking is needed. The next
        // level is entered after leaving the shop.
        string text = HostRun.Run(ToFirstLevel + "key BackQuote\ntype /finishlevel secret\nkey BackQuote\nwait 8\nkey Mouse0\nwait 3\n" + LeaveTheShop + "show\n"
            + WalkToTheEnd + "key Mouse0\nwait 3\n" + LeaveTheShop + "show\n" + MaceAltAtTheRat, out string dir);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelMessage: • The Hidden Vault •", shows[^2]);
        Assert.Contains("[text] labelMessage: • The Cellars •", shows[^1]);
        // After the vault the episode continues with E1L2 (id 1), not with the level after the
        // vault.
        Assert.Equal(1, LiveData.ActiveLevelId);
        Assert.True(UnityEngine.Object.FindObjectOfType<CreatureMelee>().FullHealth); // no Heavy Mace bought: the mace's alternative attack does nothing
        var episode = SavedProfile(dir).GetEpisodeProfile(0);
        Assert.True(episode.GetProgress(0).secretFinished);
        // 100 is the vault's level id. The bonus level in the next test is 200.
        Assert.True(episode.LevelFinished(100));
        Assert.True(ProfileManager.Achievements.IsAchieved("vault")); // the vault's exit trigger also fires its achievement actor
        Assert.NotNull(Galaxy(dir)["achievements"]["vault"]);
    }

    [Fact]
    public void CollectingEveryPigletonLeadsToTheBonusLevel()
    {
        // the only pigleton lies one tile right of the start
        string text = HostRun.Run(ToFirstLevel + "hold D 0.4\nhold A 0.4\n" + WalkToTheEnd + "key Mouse0\nwait 8\nshow\n", out _);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelMessage: • The Pigsty •", text.Split("[scene] ")[^1]);
        Assert.Equal(200, LiveData.ActiveLevelId);
        Assert.Equal(LevelType.bonus, Level.LevelType);
    }

    [Fact]
    public void LocalAdventurePlaysBothMapsRecordsItsBestAndItsSaveLoadsBack()
    {
        const string toBrowser = "click Custom Adventures\nclick Play Adventure\nwait 0.5\n";
        const string saveToSlot1 = "hold S 0.5\nkey Escape\nwait 1\nclick Save Game\nwait 1\nclick Save Slot 1\nwait 1\n";
        // The save is taken inside the second map, after the first map has ended. It is loaded
        // back at the end of the script.
        string text = HostRun.Run(ToMainMenu + toBrowser + "click Level Entry(Clone)\nclick Normal\nwait 8\n" + WalkToTheEnd + "key Mouse0\nwait 8\nshow\n"
            + saveToSlot1 + WalkToTheEnd + "key Mouse0\nwait 5\n" + toBrowser + "show\nkey Escape\nwait 0.5\nkey Escape\nwait 0.5\n"
            + "click Load Game\nwait 1\nclick Save Slot 1\nwait 1\nclick Yes\nwait 8\nquit\n", out string dir, dir =>
        {
            string adventure = Path.Combine(dir, "UserContent", "duo");
            Directory.CreateDirectory(adventure);
            File.WriteAllText(Path.Combine(adventure, "adventure.def"), "Duo:Tester:0:-1\nfirst.map:second.map\nTwo maps.\n");
            string map = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Maps", "E1L1.txt"));
            File.WriteAllText(Path.Combine(adventure, "first.map"), map);
            File.WriteAllText(Path.Combine(adventure, "second.map"), map.Replace("The Outer Ward|", "Second Hall|"));
        });
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelMessage: • Second Hall •", shows[^2]); // the second map after the first
        var record = ProfileManager.GetCustomLevelData("Duo");
        // The adventure's best is written to Data/customlevels.dat in the run's folder.
        Assert.True(File.Exists(Path.Combine(dir, "Data", "customlevels.dat")));
        Assert.InRange(record.bestTime, 1, 30);
        Assert.Contains("[text] labelScore: " + record.bestScore, shows[^1]); // the browser shows the adventure's best
        Assert.Contains("[text] labelTime: " + GameUtil.FormatTime(record.bestTime), shows[^1]);
        Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name); // the save loaded back into the adventure
        Assert.Equal("Second Hall", LevelLoader.header.title);
        Assert.Equal(CustomLevelType.local, LiveData.CustomLevelType);
        Assert.Equal("Duo", LiveData.AdventureSelected.name);
    }
}
