using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue 10: Unity's own behaviour the jobs rest on, run from the program's start: errors logged and the run goes on, walls that
// block, held keys and mouse movement, event calls kept in data (the rat's melee frame event), buttons that answer again.
public class HostBehaviourTests
{
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";
    const string NewGame = ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";

    [Fact]
    public void AnErrorInAButtonHandlerIsLoggedAndTheScriptGoesOn()
    {
        string text = HostRun.Run(ToMainMenu + "click Level Editor\nwait 3\nclick Open\nwait 1\n" +
            "click Create New Adventure\nclick Input Name\ntype Quest\nclick Create\nwait 1\nkey Escape\nwait 1\nclick Yes\nwait 3\n", out _);

        Assert.StartsWith("0\n", text);
        Assert.Contains("Exception: System.NullReferenceException", text); // the empty picker's Open
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HeldShiftOpensTheModIoLoginAndTheChangelogOpensTwice()
    {
        string text = HostRun.Run(ToMainMenu + "click Changelog\nwait 0.5\nshow\nkey Escape\nwait 0.5\nclick Changelog\nwait 0.5\nshow\n" +
            "key Escape\nwait 0.5\ndown LeftShift\nkey B\nup LeftShift\nwait 0.5\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.True(EgModIoAuthenticator.Shown);
        Assert.Contains("[text] Title: Changelog", shows[^2]);
        Assert.Contains("[text] Title: Changelog", shows[^1]); // the button answers a second time
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void InTheFirstLevelWallsBlockTheMouseTurnsAndResumeWorksTwice()
    {
        string text = HostRun.Run(NewGame + "hold A 3\nmouse 960 540\nwait 0.5\n", out _);
        Vector3 position = Level.Player1.transform.position;
        float yaw = Level.Player1.transform.eulerAngles.y;
        text += HostRun.Run(NewGame + "mouse 960 540\nwait 0.5\nmouse 1160 540\nwait 1\n" +
            "key Escape\nwait 0.5\nclick Resume\nwait 0.5\nkey Escape\nwait 0.5\nclick Resume\nwait 0.5\nshow\n", out _);
        float turned = Level.Player1.transform.eulerAngles.y;

        Assert.InRange(position.x, -0.5f, 2.5f); // E1L1's room: floor x 0..2, walls at x = -1 and 3
        Assert.NotEqual(yaw, turned, 1);
        Assert.DoesNotContain("Label: Resume", text.Substring(text.LastIndexOf("[scene]"))); // the second Resume closed the menu
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void TheRatsMeleeFrameEventHurtsThePlayerAgainAndAgain()
    {
        string text = HostRun.Run(NewGame + "hold W 3\nwait 8\nkey Mouse0\nwait 3\nkey Escape\nwait 1\nclick Yes\nwait 8\n" +
            "show\nhold W 2\nwait 3\nshow\n", out _);
        var health = Regex.Matches(text, @"\[text\] labelHealth: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToList();

        Assert.Equal(10, health[^2]);
        Assert.True(health[^1] <= 6, "the charge (2) and at least one melee swing (2): " + health[^1]); // its attack ends by a frame event too
        Assert.DoesNotContain("Exception", text);
    }
}
