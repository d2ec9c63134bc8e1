/*
 * Runs two stretches of a game through HostRun: the main menu, whose Quit ends the run, and a new
 * game into E1L1. Each run restarts the game, so the player's start and its moved position come
 * from two separate runs, read from Level.Player1 after each.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs that run in a scene holding a level: the main menu's backdrop map, quit, and a new official game.
public class GameTests
{
    /// <summary>
    /// Space skips the splash screen.
    /// </summary>
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";

    [Fact]
    public void MainMenuLoadsItsBackdropMapAndQuitEndsTheRun()
    {
        string text = HostRun.Run(ToMainMenu + "click Quit\nwait 2\nshow\n", out _);

        // The run's output begins with Program.Run's return code, here 0.
        Assert.StartsWith("0\n", text);
        Assert.Contains("Map Loaded...", text);
        Assert.True(Level.Loaded);
        Assert.True(Application.QuitRequested);
        Assert.DoesNotContain("[scene]", text); // the run ended before the script's show
        Assert.DoesNotContain("Exception", text);
    }

    const string ToFirstLevel = ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";

    [Fact]
    public void NewGameLoadsTheFirstLevelAndThePlayerMovesAndPauses()
    {
        string loaded = HostRun.Run(ToFirstLevel + "show\n", out _);
        Vector3 start = Level.Player1.transform.position;
        // A second run from a fresh start; start was recorded before this run replaced the level.
        string text = HostRun.Run(ToFirstLevel + "hold W 1\nshow\nkey Escape\nwait 1\nshow\nkey Escape\nwait 1\nshow\n", out _);
        Vector3 moved = Level.Player1.transform.position;

        Assert.Contains("Map Loaded...", loaded);
        Assert.True(Level.Loaded);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector2(1, 2), new Vector2(start.x, start.z)); // E1L1's player start
        Assert.Contains("[text] labelHealth: ", loaded);
        Assert.Contains("[text] labelMessage: • The Outer Ward •", loaded);
        Assert.True(moved.z > start.z + 0.5f, "W moves the player forward: " + start + " -> " + moved);
        // Three shows: after walking, after the first Escape, after the second.
        string[] shows = text.Split("[scene] ");
        Assert.DoesNotContain("Label: Resume", shows[^3]);
        Assert.Contains("Label: Resume", shows[^2]); // Escape: the pause menu
        Assert.DoesNotContain("Label: Resume", shows[^1]); // Escape again: closed
        Assert.DoesNotContain("Exception", loaded + text);
    }
}
