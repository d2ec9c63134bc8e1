using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The bosses: each boss placed in a hall of a custom adventure (x -w..w, z -3..21, walled round; the player at (0, 0)
// facing +z) fights the player to its death.
public class BossTests
{
    static void Hall(string data, int w, params string[] entities)
    {
        var map = new System.Text.StringBuilder("w\nHall|x|Tester|0|1|0|0|0|120|0|0|2|\n");
        // Rows run from x -w-1 to w+1 and z -4 to 22; the outermost ring is the wall, so for w = 1
        // the floor is x -1..1.
        for (int x = -w - 1; x <= w + 1; x++)
            for (int z = -4; z <= 22; z++) map.Append($"t|3|{(System.Math.Abs(x) == w + 1 || z == -4 || z == 22 ? 0 : 3)}|0|{x}|0|{z}|0||\n");
        map.Append("a|1|start|0|0|0|0||0|0|0||0|\n");
        foreach (string e in entities) map.Append(e + "\n");
        EnemyTests.Install(data, map.ToString());
    }

    const string ToHall = EnemyTests.ToHall;

    static string Console(string command) => EnemyTests.Console(command);

    // Extra health, armor and extra armor under the player's first step: 20 health and 20 armor for the fight.
    static readonly string[] Supplies = { "l|17|hp|0|0|60|0|", "l|18|ar|0|0|80|0|", "l|5|ax|0|0|100|0|" };

    // The fight played from the program's start, the same each run (the stand-in's random numbers from one seed).
    static string Fight(string script, int w, params string[] entities)
    {
        // The seed is set before the run so the fight is the same each run.
        Random.InitState(14);
        return HostRun.Run(script, out _, d => Hall(d, w, Supplies.Concat(entities).ToArray()));
    }

    /// <summary>
    /// Collects every value of the label across all shows, in order: index 0 is the first show,
    /// index 1 the second.
    /// </summary>
    static int[] Ints(string text, string label) => Regex.Matches(text, label + @": (-?\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();

    // The warlord (at (0, 9)) leaps in and shoots the player (10 health at the start); god mode on, the pyroblast, fired straight ahead,
    // kills it when it stands before the player. Its portal opens at its start 5 further on: the player walks in, uses it and sees the
    // Episode 1 epilogue, then a key, another, and the main menu.
    [Fact]
    public void TheWarlordFightsToItsDeathAndItsPortalShowsTheEpisode1Ending()
    {
        // Eighteen one-second volleys wear the warlord down.
        string script = ToHall + "hold W 0.3\nwait 1\nshow\n" + Console("/wizgod") + Console("/giveall") + "key Alpha4\n" + string.Concat(Enumerable.Repeat("hold Mouse0 1\n", 18))
            + "show\nwait 2\nhold W 3\nwait 0.5\nkey E\nwait 4\nshow\nkey Space\nwait 0.5\nkey Space\nwait 3\nshow\n";
        // Fight is not used here: its supplies would lift the player's 10 health that the range
        // below depends on.
        Random.InitState(14);
        string text = HostRun.Run(script, out _, d => Hall(d, 9, "e|11|boss|0|0|0|900|0|0|"));

        Assert.DoesNotContain("Exception", text);
        // The first show must find the player hurt but alive, 1 to 9 health.
        Assert.InRange(Ints(text, "labelHealth")[0], 1, 9);
        string[] shows = text.Split("[scene] ");
        Assert.Contains("~ Epilogue ~", shows[^2]);
        Assert.StartsWith("Main Menu", shows[^1]);
    }

    // The shaman (at (0, 6) in a corridor three cells wide) sees the player, leaps on it three times, casts its ice lance, then walks
    // about its start between the corridor's walls, where the pyroblast fired straight ahead finds it. Key 4 pressed during the leaps
    // (each push locks the player's input) is lost; after them the mace swings with fire held, and key 4 then brings the pyroblast.
    [Fact]
    public void TheShamanFightsToItsDeath()
    {
        string script = ToHall + "hold W 0.3\nshow\nwait 2\n" + Console("/giveall") + "key Alpha4\nwait 3.5\nhold Mouse0 2\nkey Alpha4\nwait 1\n"
            + string.Concat(Enumerable.Repeat("hold Mouse0 1\n", 8)) + "show\n";
        string text = Fight(script, 1, "e|22|boss|0|0|0|600|0|0|");

        Assert.DoesNotContain("Exception", text);
        int[] health = Ints(text, "labelHealth"), armor = Ints(text, "labelArmor");
        Assert.True(health[1] + armor[1] < health[0] + armor[0], "the shaman hurts the player: " + string.Join(",", health) + " / " + string.Join(",", armor));
        var shaman = Object.FindObjectOfType<CreatureGoblinShaman>();
        Assert.False(shaman.Alive);
        // The walls stand at x ±2, so the shaman must have died inside the corridor, within half a
        // tile of its outer cells.
        Assert.InRange(shaman.transform.position.x, -1.5f, 1.5f);
        Assert.Equal(1, Level.EnemiesKilled);
    }

    // The baron (at (0, 6)) over two antennae before the player; seven boss relays in their load order: the player's and the baron's
    // places after its first death (its mirror images appear round the latter), relay 4 linked to three nodes where it teleports (beyond
    // the images' ground), relays 5 and 6, aside, where it dies and its portal opens.
    static readonly string[] BaronRoom = { "e|20|boss|0|0|0|600|0|0|", "a|76|ant1|0|0|0|250||0|0|0||0|", "a|76|ant2|0|0|0|350||0|0|0||0|",
        "a|77|r0|0|500|0|0||0|0|0||0|", "a|77|r1|0|0|0|0||0|0|0||0|", "a|77|r2|0|0|0|400||0|0|0||0|", "a|77|r3|0|-500|0|0||0|0|0||0|",
        "a|77|r4|0|0|0|1000|3*n1*n2*n3|0|0|0||0|", "a|77|r5|0|300|0|400||0|0|0||0|", "a|77|r6|0|300|0|800||0|0|0||0|",
        "a|61|n1|0|0|0|900||0|0|0||0|", "a|61|n2|0|0|0|1000||0|0|0||0|", "a|61|n3|0|0|0|1100||0|0|0||0|" };

    // The pyroblast breaks the antennae (the baron, angered, comes at the player and its lightning hurts it), then, god mode on, wears the
    // baron down to its first death. Left alone through its five blasting rounds it hides behind five mirror images; the pyroblast's orbs,
    // thrown beforehand about their ground, and its shots burn them; it comes back and, shot from beyond the divine shard they drop
    // (a pickup stops shots), dies and its portal opens.
    [Fact]
    public void TheBaronFightsToItsDeath()
    {
        string script = ToHall + "hold W 0.3\nshow\n" + Console("/giveall") + "key Alpha4\nwait 1\nhold Mouse0 0.3\nwait 1.9\nshow\n" + Console("/wizgod")
            + string.Concat(Enumerable.Repeat("hold Mouse0 0.5\nwait 0.5\n", 15)) + "wait 21\n"
            + string.Concat(new[] { "-2 0", "2 0", "-2 3", "2 3" }.Select(p => Console("/player move " + p) + "hold Mouse1 0.3\nwait 0.6\n")) + Console("/player move 0 0")
            + string.Concat(Enumerable.Repeat("hold Mouse0 0.5\nwait 0.5\n", 8)) + "wait 6\n" + Console("/player move 0 7") + string.Concat(Enumerable.Repeat("hold Mouse0 0.5\nwait 0.5\n", 15)) + "show\n";
        string text = Fight(script, 9, BaronRoom);

        Assert.DoesNotContain("Exception", text);
        int[] health = Ints(text, "labelHealth"), armor = Ints(text, "labelArmor");
        Assert.True(health[1] + armor[1] < health[0] + armor[0], "the baron hurts the player: " + string.Join(",", health) + " / " + string.Join(",", armor));
        // With true, inactive objects are found too, so the baron is found even after its object
        // is deactivated.
        var baron = Object.FindObjectOfType<CreatureBaron>(true);
        Assert.False(baron.Alive);
        Assert.NotNull(Object.FindObjectOfType<Portal>());
        var images = Object.FindObjectsOfType<Creature>(true).Where(c => c.info.type == CreatureType.baronMirrorImage).ToArray();
        Assert.Equal(5, images.Length); // its mirror images came after its fifth blasting round, and were dealt with
        Assert.All(images, i => Assert.False(i.Alive));
    }
}
