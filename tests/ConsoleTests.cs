using UnityEngine;
using Xunit;

// The developer console as a user uses it in a level: backquote opens it, a typed command runs and shows in its log.
public class ConsoleTests
{
    /// <summary>
    /// Boots to the main menu, starts a new game at Normal and plays the first level; the waits let
    /// each scene load.
    /// </summary>
    const string ToFirstLevel = "wait 2\nkey Space\nwait 3\nclick New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";

    [Fact]
    public void BackquoteOpensTheConsoleAndItsCommandsRun()
    {
        // The flag is static and outlives earlier runs, so it is cleared first; only then does the
        // check below show that /wizgod set it.
        Cheats.godMode = false;
        string text = HostRun.Run(ToFirstLevel + "show\nkey BackQuote\ntype /wizgod\ntype /giveall\ntype /nosuch\nshow\nkey BackQuote\nshow\n", out _);
        // One part per show: [^3] before the console opens, [^2] with it open after the commands,
        // [^1] after it closes.
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("[text] Log:", shows[^3]); // hidden until the key
        Assert.Contains("God Mode: ON", shows[^2]);
        Assert.Contains("You get everything and more, Harry!", shows[^2]);
        Assert.Contains("Invalid command - /nosuch", shows[^2]);
        Assert.True(Cheats.godMode);
        Assert.All(Level.Player1.Inventory.keys, k => Assert.True(k > 0)); // giveall: every key
        Assert.NotEmpty(Game.Defines.entitiesBank.weapons);
        Assert.All(Game.Defines.entitiesBank.weapons, w => Assert.True(Level.Player1.Inventory.HasWeapon(w.type), w.type + " unlocked"));
        Assert.DoesNotContain("[text] Log:", shows[^1]); // backquote again: closed
        Assert.Equal(1f, Time.timeScale); // and the game runs again
        Assert.DoesNotContain("Exception", text);
    }
}
