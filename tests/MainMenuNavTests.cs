using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

// The main menu by keyboard: its sections, the level book (pages, locked levels, the chosen difficulty), settings values,
// key rebinding and the link to the game's page.
public class MainMenuNavTests
{
    const string ToMenu = "wait 2\nkey Space\nwait 3\n";
    const string FinishLevelOne = "key BackQuote\ntype /profile unlock 1 1\nkey BackQuote\n"; // the console marks E1L1 finished

    /// <summary>
    /// Returns everything from the last scene marker to the end. With no show in the text,
    /// Substring(-1) throws.
    /// </summary>
    static string Last(string text) => text.Substring(text.LastIndexOf("[scene]"));

    /// <summary>
    /// Carries only the prefs into a later run's new folder. That folder does not exist yet, and
    /// File.Copy throws if the source is missing.
    /// </summary>
    static void CopyPrefs(string from, string to)
    {
        Directory.CreateDirectory(to);
        File.Copy(Path.Combine(from, "PlayerPrefs.json"), Path.Combine(to, "PlayerPrefs.json"));
    }

    [Fact]
    public void ArrowKeysReachCustomAdventuresAndEscapeReturns()
    {
        // shows[0] holds the exit code and anything before the first show, so the shows start at
        // index 1.
        string text = HostRun.Run(ToMenu + "key DownArrow\nkey S\nkey Return\nwait 0.5\nshow\nkey Escape\nwait 0.5\nshow\nquit\n", out _); // S: one row, as the arrow
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label: Play Adventure", shows[1]);
        Assert.DoesNotContain("[text] Label: Select Level", shows[1]);
        Assert.Contains("[text] Label: New Game", shows[2]);
        Assert.DoesNotContain("[text] Label: Play Adventure", shows[2]);
    }

    [Fact]
    public void LevelTwoOpensOnlyAfterLevelOneIsFinished()
    {
        // A new profile: the book stays on level 1 (no Next); Escape on the difficulty side turns back to the level side.
        string text = HostRun.Run(ToMenu + "key Return\nwait 0.5\nkey RightArrow\nwait 0.5\nshow\nkey Return\nwait 0.5\nkey Escape\nwait 0.5\nshow\nquit\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelLevel: Level 1", shows[1]);
        Assert.DoesNotContain("[text] Label: Next", shows[1]);
        Assert.Contains("[text] Label: Select Level", shows[2]);
        Assert.DoesNotContain("[text] Label: Start", shows[2]);
        // Checked after the run returns, against the progress ProfileManager still holds.
        Assert.False(ProfileManager.GameProgress.GetEpisodeProfile(0).LevelUnlocked(1)); // level 1 was only looked at

        // Level 1 finished: Next turns to level 2, whose Start loads E1L2.
        text = HostRun.Run(ToMenu + FinishLevelOne + "click New Game\nwait 0.5\nclick Next\nwait 0.5\nshow\nclick Select Level\nwait 0.5\nclick Start\nwait 4\nshow\nquit\n", out _);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelLevel: Level 2", text.Split("[scene] ")[1]);
        Assert.StartsWith("[scene] Game", Last(text));
        Assert.Contains("The Cellars", Last(text));
        // Zero-based, so 1 is level 2.
        Assert.Equal(1, LiveData.ActiveLevelId);
        Assert.True(ProfileManager.GameProgress.GetEpisodeProfile(0).LevelUnlocked(1));
    }

    [Fact]
    public void NewGameOnHardRunsTheLevelOnHard()
    {
        // Keyboard only: New Game, Select Level, down to Hard, choose it, down past Time Run (locked) to Start; in game F5.
        string text = HostRun.Run(ToMenu + "key Return\nwait 0.5\nkey Return\nwait 0.5\nkey DownArrow\nkey DownArrow\nkey Return\nkey DownArrow\nkey Return\n"
            + "wait 3\nkey Return\nkey Return\nwait 4\nkey F5\nwait 0.5\nshow\nquit\n", out string dir);

        Assert.DoesNotContain("Exception", text);
        Assert.StartsWith("[scene] Game", Last(text));
        Assert.Equal(Difficulty.Hard, LiveData.CurrentDifficulty);
        // Field 3 of line index 1 in the quick save holds the difficulty.
        string[] save = File.ReadAllLines(Path.Combine(dir, "Saves", "quick.sav"))[1].Split(':');
        Assert.Equal((int)Difficulty.Hard, int.Parse(save[3]));
    }

    [Fact]
    public void OneLeftStepsSettingsByOneTickAndTheyAreKept()
    {
        // Camera Bobbing 1.0 -> 0.9; three rows further Gore 3 -> 2 (by A); F5 and F6 in the menu save and load nothing
        string text = HostRun.Run(ToMenu + "click Settings\nwait 0.5\nkey DownArrow\nkey LeftArrow\nkey DownArrow\nkey DownArrow\nkey DownArrow\nkey A\nshow\nkey Escape\nwait 0.5\n" +
            "key F5\nwait 0.5\nkey F6\nwait 0.5\nquit\n", out string dir);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label Value: 0.9", text);
        var prefs = JObject.Parse(File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")));
        Assert.Equal(0.9f, (float)prefs["cameraBobbingFactor"], 3);
        Assert.Equal(2, (int)prefs["goreAmount"]);
        // No quick save file exists, so F5 did nothing in the menu.
        Assert.False(File.Exists(Path.Combine(dir, "Saves", "quick.sav")));
        // A third run whose new folder holds only the copied prefs.
        HostRun.Run("wait 0.5\nquit\n", out _, next => CopyPrefs(dir, next));
        Assert.Equal(0.9f, GameSettings.CameraBobbingFactor, 3);
        Assert.Equal(2, GameSettings.GoreAmount);
    }

    [Fact]
    public void QuickSaveReboundToKSavesInGameIsKeptAndResetGivesF5Back()
    {
        const string ToBindings = "click Settings\nwait 0.5\nclick Input\nclick Key Bindings\nwait 0.2\n";
        // K for Quick Save; E for Quick Load is refused (Interact has it); then in game (level 2, no prologue) K quick-saves.
        // In the pause menu, Reset gives F5 back at once, and K bound again saves at once (each key then tried, the other first).
        const string Saves = "wait 0.3\nshow\nwait 2\n", Resume = "key Escape\nkey Escape\nwait 0.5\nclick Resume\nwait 1\n";
        string text = HostRun.Run(ToMenu + ToBindings + "click Quick Save\nkey K\nclick Quick Load\nkey E\nshow\nkey Escape\nkey Escape\nwait 0.5\n"
            + FinishLevelOne + "click New Game\nwait 0.5\nclick Next\nwait 0.5\nclick Select Level\nwait 0.5\nclick Start\nwait 4\nkey K\nwait 0.5\n"
            + "key Escape\nwait 1\n" + ToBindings + "click Reset\nclick Yes\nwait 0.2\n" + Resume + "key K\n" + Saves + "key F5\n" + Saves
            + "key Escape\nwait 1\n" + ToBindings + "click Quick Save\nkey K\n" + Resume + "key F5\n" + Saves + "key K\n" + Saves + "quit\n", out string dir);
        // The last four shows are all in game: K after Reset (no save), F5 (save), F5 after K is
        // bound again (no save), and K (save).
        string[] inGame = text.Split("[scene] ")[^4..];

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label Key: K", text);
        // Quick Load stays on F6 because E was refused.
        Assert.Contains("[text] Label Key: F6", text);
        Assert.Contains("is already assigned to another action", text);
        Assert.True(File.Exists(Path.Combine(dir, "Saves", "quick.sav")));
        Assert.Equal(new[] { false, true, false, true }, System.Array.ConvertAll(inGame, show => show.Contains("Adventure Recorded")));

        // A new run with the first run's prefs. Its first show must still have K, and the show
        // after Reset must have F5.
        text = HostRun.Run(ToMenu + ToBindings + "show\nclick Reset\nclick Yes\nwait 0.2\nshow\nquit\n", out _, next => CopyPrefs(dir, next));
        string[] shows = text.Split("[scene] ");

        // Relies on the action's name and its key being on consecutive output lines.
        Assert.Contains("Quick Save\n[text] Label Key: K", shows[1]);
        Assert.Contains("Quick Save\n[text] Label Key: F5", shows[2]);
    }

    [Fact]
    public void TheLinkOpensTheGamesPage()
    {
        // (also after the leaderboards, which hide it, were opened and left)
        string text = HostRun.Run(ToMenu + "click Leaderboards\nwait 0.5\nclick Back\nwait 0.5\nclick Link mod.io\nquit\n", out _);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("OpenURL: https://mod.io/g/wizordum/r", text);
    }
}
