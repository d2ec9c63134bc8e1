using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Unity's own behaviour the jobs rest on, run from the program's start: errors logged and the run goes on, walls that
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
        // The exception is expected. Being back in the Main Menu after Yes shows the script kept
        // going past it.
        Assert.Contains("Exception: System.NullReferenceException", text); // the empty picker's Open
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void HeldShiftOpensTheModIoLoginAndTheChangelogOpensTwice()
    {
        // LeftShift stays down while B is pressed, so the game sees B with Shift held.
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
        // This first run holds A against the wall for 3 s. Position and yaw are read before the
        // next Run replaces the player.
        string text = HostRun.Run(NewGame + "hold A 3\nmouse 960 540\nwait 0.5\n", out _);
        Vector3 position = Level.Player1.transform.position;
        float yaw = Level.Player1.transform.eulerAngles.y;
        text += HostRun.Run(NewGame + "mouse 960 540\nwait 0.5\nkey F5\nwait 0.5\nmouse 1160 540\nwait 1\n" +
            "key Escape\nwait 0.5\nclick Resume\nwait 0.5\nkey Escape\nwait 0.5\nclick Save Game\nwait 0.5\nclick Save Slot 1\nwait 0.5\n" +
            "key Escape\nwait 0.5\nclick Resume\nwait 0.5\nshow\n" +
            // the mouse 100 px left and 160 down, saved; 100 up; the turn key right; the turn key left with Strafe held
            "mouse 1060 380\nwait 1\nkey Escape\nwait 0.5\nclick Save Game\nwait 0.5\nclick Save Slot 2\nwait 0.5\nmouse 1060 480\nwait 1\n" +
            "hold RightArrow 0.3\nwait 1\ndown LeftAlt\nhold LeftArrow 0.5\nup LeftAlt\nwait 0.5\n", out string dir);
        // Reads line index 5 of a save, takes the part before '=', and splits it on ':'. This only
        // works after the second run, whose folder is dir.
        float[] Saved(string file) => System.IO.File.ReadAllLines(System.IO.Path.Combine(dir, "Saves", file))[5].Split('=')[0].Split(':').Select(float.Parse).ToArray();
        float[] start = Saved("quick.sav"), right = Saved("game0.sav"), left = Saved("game1.sav"); // x, y, z (hundredths), pitch, yaw
        float turned = right[4], step = 50 * GameSettings.MouseSensitivityValue; // degrees per 100 px
        Transform player = Level.Player1.transform;

        Assert.InRange(position.x, -0.5f, 2.5f); // E1L1's room: floor x 0..2, walls at x = -1 and 3
        // xUnit's precision here counts decimal places, so the two yaws must still differ after
        // rounding to one.
        Assert.NotEqual(yaw, turned, 1);
        // quick.sav was written with the mouse at 960 and game0.sav after the move to 1160. At
        // sensitivity 1, step is 50, so the turn is 100° ± 1.
        Assert.InRange(Mathf.DeltaAngle(start[4], turned), 2 * step - 1, 2 * step + 1); // 200 px right: turned right
        Assert.InRange(Mathf.DeltaAngle(turned, left[4]), -step - 1, -step + 1); // 100 px left: turned left
        Assert.InRange(Mathf.DeltaAngle(right[3], left[3]), 1.6f * step - 1, 1.6f * step + 1); // 160 px down: the view lowered
        float pitch = Level.Player1.fader.transform.localEulerAngles.x;
        Assert.InRange(Mathf.DeltaAngle(left[3], pitch), -step - 1, -step + 1); // 100 px up: raised
        // 0.3 s × 200°/s = 60°. The ±10 allows for frame timing.
        Assert.InRange(Mathf.DeltaAngle(left[4], player.eulerAngles.y), 50, 70); // the turn key right, 0.3 s at 200°/s
        // The save holds hundredths, hence the division by 100. A dot product below -0.5 means
        // more than half a unit to the player's left.
        Assert.True(Vector3.Dot(player.position - new Vector3(left[0], left[1], left[2]) / 100f, player.right) < -0.5f, "strafed left");
        Assert.DoesNotContain("Label: Resume", text.Substring(text.LastIndexOf("[scene]"))); // the second Resume closed the menu
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void TheRatsMeleeFrameEventHurtsThePlayerAgainAndAgain()
    {
        string text = HostRun.Run(NewGame + "hold W 3\nwait 8\nkey Mouse0\nwait 3\nkey Escape\nwait 1\nclick Yes\nwait 8\n" +
            "show\nhold W 2\nwait 3\nshow\n", out _);
        // One health value per show, in output order.
        var health = Regex.Matches(text, @"\[text\] labelHealth: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToList();

        // The show at the second level's start.
        Assert.Equal(10, health[^2]);
        // 10 − 2 − 2 = 6.
        Assert.True(health[^1] <= 6, "the charge (2) and at least one melee swing (2): " + health[^1]); // its attack ends by a frame event too
        Assert.DoesNotContain("Exception", text);
    }
}
