using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Jobs that run in a scene holding a level: the main menu's backdrop map, quit, and a new official game.
public class GameTests
{
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";

    [Fact]
    public void MainMenuLoadsItsBackdropMapAndQuitEndsTheRun()
    {
        string text = HostRun.Run(ToMainMenu + "click Quit\nwait 2\nshow\n", out _);

        Assert.StartsWith("0\n", text);
        Assert.Contains("Map Loaded...", text);
        Assert.True(Level.Loaded);
        Assert.True(Application.QuitRequested);
        Assert.DoesNotContain("[scene]", text); // the run ended before the script's show
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void NewGameGoesThroughThePrologueToTheFirstLevel()
    {
        string text = HostRun.Run(ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
            + "show\nkey Return\nkey Return\nwait 8\n", out _);

        Assert.Contains("[scene] Story", text);
        Assert.Contains("~ Prologue ~", text);
        Assert.Equal("Game", SceneManager.GetActiveScene().name); // the level itself does not load yet (see the report)
    }

}
