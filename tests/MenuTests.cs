/*
 * Drives the game through HostRun scripts from the main menu, then checks the printed scene text,
 * the PlayerPrefs.json in the run's data folder and the game's static state. Some runs take a
 * callback that prepares the run's data folder first, for instance installing a mod or submitting
 * a score. Persistence is checked by a second run whose folder holds only the first run's
 * PlayerPrefs.json.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;
using ZENVOTRO;

public class MenuTests
{
    /// <summary>
    /// Waits, presses Space and waits again; every script here starts with it to reach the main
    /// menu.
    /// </summary>
    const string ToMenu = "wait 2\nkey Space\nwait 3\n";

    [Fact]
    public void SettingsToggleIsSavedAndReadBackOnTheNextStart()
    {
        string text = HostRun.Run(ToMenu + "click Settings\nwait 0.5\nclick Input\nclick Invert Mouse Y\nkey Escape\nwait 0.5\nshow\nquit\n", out string dir);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label: New Game", text); // back in the main section
        // The toggle is stored as the integer 1 under invertMouseY.
        Assert.Equal(1, (int)JObject.Parse(File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")))["invertMouseY"]);
        // A second run on a new folder holding only the saved prefs; GameSettings then reflects
        // what that start read.
        HostRun.Run("wait 0.5\nquit\n", out _, next => { Directory.CreateDirectory(next); File.Copy(Path.Combine(dir, "PlayerPrefs.json"), Path.Combine(next, "PlayerPrefs.json")); });
        Assert.True(GameSettings.InvertMouseY);
    }

    [Fact]
    public void LeaderboardsShowTheSubmittedScoreWithTheUsersName()
    {
        string text = HostRun.Run(ToMenu + "click Leaderboards\nwait 0.5\nshow\nkey Escape\nwait 0.5\nshow\nquit\n", out _, dir =>
        {
            // Before the game starts, the callback points the data path at the run's folder and
            // sets up profiles. It then launches the service, runs at most five frames until it
            // reports Running, and waits for the submission of 1234 to episode1.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
            UnityEngine.PlayerLoopRunner.Reset();
            GamePaths.ValidateDirectories();
            ProfileManager.Initialize();
            GameService.Launch();
            for (int i = 0; i < 5 && !GameService.Running; i++) UnityEngine.PlayerLoopRunner.RunFrame();
            GameService.SubmitScore(1234, "episode1").Wait();
        });

        Assert.DoesNotContain("Exception", text);
        // From the first scene dump on, which is the leaderboard shown after the click.
        string board = text.Substring(text.IndexOf("[scene]"));
        Assert.Contains("[text] Rank: 1", board);
        Assert.Contains("[text] Name: " + GameService.GetUserName(), board);
        // One optional non-digit between 1 and 234 lets the score match with or without a group
        // separator, as in 1,234.
        Assert.Matches(@"\[text\] Score: 1\D?234", board);
        Assert.Contains("[text] Label: New Game", text.Substring(text.LastIndexOf("[scene]")));
    }

    [Fact]
    public void ChangelogShowsItsTextAndEscapeReturns()
    {
        string text = HostRun.Run(ToMenu + "click Changelog\nwait 0.5\nshow\nkey Escape\nwait 0.5\nshow\nquit\n", out _);

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Text: Version 1.0.0 (Early Access)", text);
        // The last dump follows Escape, so the changelog must be closed by then.
        Assert.DoesNotContain("[text] Title: Changelog", text.Substring(text.LastIndexOf("[scene]")));
    }

    [Fact]
    public void CustomAdventureIsListedAndStartsOnTheChosenDifficulty()
    {
        string text = HostRun.Run(ToMenu + "click Custom Adventures\nclick Play Adventure\nwait 0.5\nshow\nclick Level Entry(Clone)\nclick Hard\nwait 3\nshow\nquit\n", out _, dir =>
        {
            // Installs a mod as folder 1 under modio/installed, with a definition naming Crypt Run
            // and crypt.map, the map copied from E1L1.
            string mod = Path.Combine(dir, "modio", "installed", "1");
            Directory.CreateDirectory(mod);
            File.WriteAllText(Path.Combine(mod, "adventure.def"), "Crypt Run:Tester:0:1\ncrypt.map\nA short crypt.\n");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Resources", "Maps", "E1L1.txt"), Path.Combine(mod, "crypt.map"));
        });

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label Name: Crypt Run", text);
        Assert.Contains("[scene] Game", text);
        Assert.Equal("Crypt Run", LiveData.AdventureSelected.name);
        Assert.Equal(Difficulty.Hard, LiveData.CurrentDifficulty);
    }

    [Fact]
    public void SettingsRowsChangeWithTheArrowKeysAndAreKeptOnTheNextStart()
    {
        string text = HostRun.Run(ToMenu + "click Settings\nwait 0.5\nkey LeftArrow\n" + // weapon bobbing 1 -> 0.9
            "click Video\nkey RightArrow\nkey DownArrow\nkey DownArrow\nkey LeftArrow\nkey UpArrow\nkey RightArrow\nshow\nclick Apply\n" + // FOV +0.1, windowed, next resolution
            "click Audio\nkey DownArrow\nkey LeftArrow\nkey Escape\nwait 0.5\nquit\n", out string dir); // music 0.9 -> 0.8, leave

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label Value: 79", text); // 60 + 40 * 0.475
        Assert.Contains("[text] Label Value: 2560x1440", text);
        var prefs = JObject.Parse(File.ReadAllText(Path.Combine(dir, "PlayerPrefs.json")));
        Assert.Equal(0.9f, (float)prefs["weaponBobbingFactor"], 3);
        Assert.Equal(0.475f, (float)prefs["fov"], 3);
        Assert.Equal(0.8f, (float)prefs["volumeMusic"], 3);
        Assert.Equal(0, (int)prefs["windowMode"]);
        Assert.Equal(4, (int)prefs["resolution"]);
        HostRun.Run("wait 0.5\nquit\n", out _, next => { Directory.CreateDirectory(next); File.Copy(Path.Combine(dir, "PlayerPrefs.json"), Path.Combine(next, "PlayerPrefs.json")); });
        // Resolution index 4 is expected to read back as a 2560-pixel-wide windowed screen.
        Assert.Equal(2560, UnityEngine.Screen.width);
        Assert.Equal(UnityEngine.FullScreenMode.Windowed, UnityEngine.Screen.fullScreenMode);
    }

    [Fact]
    public void F12SavesAScreenshotOfTheScreensSize()
    {
        string text = HostRun.Run(ToMenu + "key F12\nwait 0.5\nquit\n", out string dir);

        Assert.DoesNotContain("Exception", text);
        // Exactly one screenshot is expected; it is decoded and its size compared with the
        // screen's.
        string shot = Assert.Single(Directory.GetFiles(Path.Combine(dir, "Screenshots"), "screenshot-*.png"));
        var image = new UnityEngine.Texture2D(2, 2);
        Assert.True(UnityEngine.ImageConversion.LoadImage(image, File.ReadAllBytes(shot)));
        Assert.Equal((UnityEngine.Screen.width, UnityEngine.Screen.height), (image.width, image.height));
    }

    [Fact]
    public void BrowseModIoOpensTheBrowserAndClosingReturnsToTheMenu()
    {
        string text = HostRun.Run(ToMenu + "click Custom Adventures\nclick Browse mod.io\nwait 0.5\nshow\nclick Close\nwait 0.5\nshow\nquit\n", out _);

        Assert.DoesNotContain("Exception", text);
        // Output before the last dump covers the browser being open; after it the menu is expected
        // back.
        int closed = text.LastIndexOf("[scene]");
        Assert.DoesNotContain("[text] Label: Play Adventure", text.Substring(0, closed)); // the menu hidden while browsing
        Assert.Contains("[text] Label: Play Adventure", text.Substring(closed));
        Assert.False(ModIOBrowser.Browser.IsOpen);
    }
}
