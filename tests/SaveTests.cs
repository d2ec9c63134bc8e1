/*
 * Drives the game through text scripts run by HostRun.Run, which returns the logged output and
 * gives back the data folder it used, then checks the save files and the live game state. The
 * script constants build on one another: ToMainMenu reaches the main menu, ToFirstLevel starts a
 * normal game on the first level, and SaveToSlot1 steps back and saves to slot 1. The load test
 * edits a slot file written by one run and copies it into the next run's folder through
 * HostRun.Run's setup callback, so that run order matters. Checks on Level, SceneManager and
 * LiveData read whatever state the most recent run left behind.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Saved games: save from the pause menu, quick save / quick load, load from the main menu.
public class SaveTests
{
    /// <summary>
    /// Each command sits on its own line, and the wait times give scenes and menus time to appear
    /// before the next input.
    /// </summary>
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";
    const string ToFirstLevel = ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";
    /// <summary>
    /// The player walks backward for half a second before pausing, so the save holds a position
    /// that differs from the start, and show logs the resulting scene for the assertions.
    /// </summary>
    const string SaveToSlot1 = ToFirstLevel + "hold S 0.5\nkey Escape\nwait 1\nclick Save Game\nwait 1\nclick Save Slot 1\nwait 1\nshow\n";

    // The player's position as line 6 of a save holds it (x:y:z in hundredths).
    static Vector3 SavedPosition(string file)
    {
        // Index 5 is the sixth line, and the part before its first '=' holds x:y:z as integers, so
        // 100:150:-50 gives (1, 1.5, -0.5).
        var v = File.ReadAllLines(file)[5].Split('=')[0].Split(':');
        return new Vector3(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2])) / 100f;
    }

    [Fact]
    public void SaveGameFromThePauseMenuWritesSlotFileAndThumbnail()
    {
        string text = HostRun.Run(SaveToSlot1, out string dir);
        string saves = Path.Combine(dir, "Saves");
        string[] lines = File.ReadAllLines(Path.Combine(saves, "game0.sav"));
        string[] game = lines[1].Split(':');

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] textLabel: Adventure Recorded...", text);
        // Only the text after the last [scene] marker is searched, so a Resume label logged while
        // the menu was still open does not count.
        Assert.DoesNotContain("Label: Resume", text.Substring(text.LastIndexOf("[scene]"))); // the menu closed
        Assert.True(File.Exists(Path.Combine(saves, "game0.png")));
        Assert.Equal(11, lines.Length);
        Assert.Equal(640 * 400 * 4, Convert.FromBase64String(lines[0]).Length); // the raw RGBA32 thumbnail
        Assert.True(game.Length >= 14);
        Assert.Equal(new[] { "1", "Episode 1 - The Outer Ward", "1", "1" }, game[..4]); // format, level, studio level, normal
        Assert.Equal("0", game[10]); // episode
        Vector3 saved = SavedPosition(Path.Combine(saves, "game0.sav"));
        // The player starts at z 2, so walking back must leave z below 1.5 while x stays at 1.
        Assert.True(saved.x == 1f && saved.z < 1.5f, "the player stepped back from the start (1, 2): " + saved);
    }

    [Fact]
    public void QuickSaveThenQuickLoadRestoresThePlayerPosition()
    {
        // The second hold moves the player away from the quick-saved spot, so a quick load has a
        // visible change to undo.
        const string script = ToFirstLevel + "hold S 0.5\nkey F5\nwait 1\nhold S 0.5\n"; // backwards, away from the end trigger
        HostRun.Run(script, out string dir);
        Vector3 saved = SavedPosition(Path.Combine(dir, "Saves", "quick.sav"));
        Vector3 walked = Level.Player1.transform.position;
        // This run replays the whole first script and then quick-loads, so comparing against the
        // first run's file assumes both runs move the player the same way.
        string text = HostRun.Run(script + "key F6\nwait 5\nshow\n", out _);
        Vector3 loaded = Level.Player1.transform.position;

        Assert.DoesNotContain("Exception", text);
        // A gap of at least half a unit shows that the walk after F5 really happened.
        Assert.True(walked.z < saved.z - 0.5f, "walked on after the quick save: " + saved + " -> " + walked);
        Assert.True(Vector3.Distance(loaded, saved) < 0.05f, "quick load puts the player back: " + saved + " vs " + loaded);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void LoadGameFromTheMainMenuRestoresLevelPositionHealthAndScore()
    {
        HostRun.Run(SaveToSlot1, out string first);
        string file = Path.Combine(first, "Saves", "game0.sav");
        string[] lines = File.ReadAllLines(file);
        string[] game = lines[1].Split(':');
        game[4] = "1234"; // score
        lines[1] = string.Join(":", game);
        string[] player = lines[5].Split('=');
        // Only the text before the first ':' of field 3 is replaced, so a field such as 10:x
        // becomes 7:x.
        player[3] = "7" + player[3].Substring(player[3].IndexOf(':')); // health
        lines[5] = string.Join("=", player);
        string[] ambient = lines[2].Split(':');
        ambient[1] = "1"; // the ambient sound off
        lines[2] = string.Join(":", ambient);
        File.WriteAllLines(file, lines);
        // The edits leave the position line's coordinates unchanged, so this still gives the saved
        // position.
        Vector3 saved = SavedPosition(file);

        string text = HostRun.Run(ToMainMenu + "click Load Game\nwait 1\nshow\nclick Save Slot 1\nwait 1\nclick Yes\nwait 8\nshow\nkey F5\nwait 1\n", out string second, dir =>
        {
            Directory.CreateDirectory(Path.Combine(dir, "Saves"));
            foreach (var f in Directory.GetFiles(Path.Combine(first, "Saves"))) File.Copy(f, Path.Combine(dir, "Saves", Path.GetFileName(f)));
        });

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelName: Episode 1 - The Outer Ward", text); // the slot lists the save
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal("Episode 1 - The Outer Ward", LiveData.saveGameLevelName); // the level the save names was loaded
        Assert.True(Vector3.Distance(Level.Player1.transform.position, saved) < 0.05f, saved + " vs " + Level.Player1.transform.position);
        Assert.Equal(1234u, Level.Player1.Score);
        Assert.Contains("[text] labelHealth: 7", text.Substring(text.LastIndexOf("[scene]")));
        Assert.False(SoundPlayer.IsAmbient); // still off, and saved so again
        Assert.Equal("1", File.ReadAllLines(Path.Combine(second, "Saves", "quick.sav"))[2].Split(':')[1]);
    }
}
