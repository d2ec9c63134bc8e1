using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Enemies: each creature type spawned with the console in a hall of a custom adventure sees the player, comes
// near, hurts it, is killed by the mace and drops its loot; the kills count in the level's stats.
public class EnemyTests
{
    // A custom adventure of one open hall (x -4..4, z -2..14, walled round), the player at (0, 0) facing +z.
    static void HallAdventure(string data)
    {
        var map = new System.Text.StringBuilder("w\nHall|x|Tester|0|1|0|0|0|120|0|0|2|\n");
        for (int x = -5; x <= 5; x++)
            for (int z = -3; z <= 15; z++) map.Append($"t|3|{(System.Math.Abs(x) == 5 || z == -3 || z == 15 ? 0 : 3)}|0|{x}|0|{z}|0||\n");
        // The player start at x 0, z 0 (positions in hundredths of a unit).
        map.Append("a|1|start|0|0|0|0||0|0|0||0|\n");
        Install(data, map.ToString());
    }

    // The map as the one map of an installed custom adventure.
    internal static void Install(string data, string map)
    {
        // The adventure lives in the data folder's modio/installed/1, with a def naming hall.map
        // as its one map.
        string mod = Path.Combine(data, "modio", "installed", "1");
        Directory.CreateDirectory(mod);
        File.WriteAllText(Path.Combine(mod, "adventure.def"), "Hall:Tester:0:1\nhall.map\nA test hall.\n");
        File.WriteAllText(Path.Combine(mod, "hall.map"), map);
    }

    /// <summary>
    /// Boot, then the first custom adventure's first level on Easy. The long wait lets the level
    /// load.
    /// </summary>
    internal const string ToHall = "wait 2\nkey Space\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Easy\nwait 7\n";

    /// <summary>
    /// BackQuote opens the console before the command and closes it after, so the keys that follow
    /// reach the game.
    /// </summary>
    internal static string Console(string command) => "key BackQuote\ntype " + command + "\nkey BackQuote\n";

    // God mode off a moment after it spawns (show: the player hurt), on again while the mace kills it; a step forward and
    // back picks up its loot (show).
    static string Fight(string type, int swings) => Console("/spawn creature " + type) + "wait 0.3\n" + Console("/wizgod") + "wait 1.5\nshow\n"
        + Console("/wizgod") + string.Concat(Enumerable.Repeat("key Mouse0\nwait 0.6\n", swings)) + "wait 1.5\nhold W 0.4\nhold S 0.4\nshow\n";

    static void AssertFights(string[] types, int swings = 12)
    {
        // God mode is turned on before the first show, so that show is the untouched baseline.
        // Each fight then adds two shows.
        string text = HostRun.Run(ToHall + Console("/wizgod") + "show\n" + string.Concat(types.Select(t => Fight(t, swings))), out _, HallAdventure);

        Assert.DoesNotContain("Exception", text);
        // Health may read below zero, hence the optional sign.
        int[] health = Regex.Matches(text, @"labelHealth: (-?\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        for (int i = 0; i < types.Length; i++)
            Assert.True(health[2 * i + 1] < health[2 * i], types[i] + " hurts the player: " + string.Join(",", health));
        // The player and the vehicle are Creatures too, so they are left out, keeping only the
        // spawned enemies.
        var creatures = Object.FindObjectsOfType<Creature>(true).Where(c => !(c is PlayerController) && !(c is VehicleController)).ToArray();
        // Sorted names are compared, so each type appears exactly once and nothing else spawned.
        Assert.Equal(types.OrderBy(t => t), creatures.Select(c => c.info.type.ToString()).OrderBy(t => t));
        Assert.All(creatures, c => Assert.False(c.Alive, c.name + " killed by the mace, health " + c.CurrentHealth + " at " + c.transform.position));
        Assert.Equal(types.Length, Level.EnemiesKilled);
        int[] gold = Regex.Matches(text, @"labelGold: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        for (int i = 0; i < types.Length; i++)
            Assert.True(gold[2 * i + 2] > gold[2 * i + 1], types[i] + " drops gold: " + string.Join(",", gold));
    }

    [Theory]
    [InlineData("ogre", "goblinBerserker")]
    [InlineData("undead", "skeletonSwordsman")]
    [InlineData("bogBeast", "spiderMelee")]
    [InlineData("banshee", "eliteOgre")]
    public void MeleeCreaturesHurtThePlayerAndDieToTheMace(params string[] types) => AssertFights(types);

    // The oozeling bursts beside the player (its blast hurts, its coins drop); the chaos hive stays put and shoots, then, struck by the
    // mace, falls off and bursts on the floor (a death by the fall drops no loot).
    [Fact]
    public void OozelingBurstsAtThePlayerAndTheChaosHiveShootsThenFallsToTheMace()
    {
        Random.InitState(1);
        // Four shows: the baseline, hurt by the oozeling, after walking over its coins, and hurt
        // by the hive. There is no show after the hive dies, since a fall drops no loot.
        string text = HostRun.Run(ToHall + Console("/wizgod") + "show\n" + Console("/spawn creature oozeling") + "wait 0.3\n" + Console("/wizgod")
            + "wait 1.5\nshow\n" + Console("/wizgod") + "wait 2.5\nhold W 1.2\nshow\n" + Console("/spawn creature chaosHive") + Console("/wizgod") + "wait 2.5\nshow\n"
            + Console("/wizgod") + "hold W 1\n" + string.Concat(Enumerable.Repeat("key Mouse0\nwait 0.6\n", 9)), out _, HallAdventure);

        Assert.DoesNotContain("Exception", text);
        int[] health = Regex.Matches(text, @"labelHealth: (-?\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        int[] gold = Regex.Matches(text, @"labelGold: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.True(health[1] < health[0] && health[3] < health[2], "both hurt the player: " + string.Join(",", health));
        Assert.True(gold[2] > gold[1], "the oozeling drops gold: " + string.Join(",", gold));
        var creatures = Object.FindObjectsOfType<Creature>(true).Where(c => !(c is PlayerController) && !(c is VehicleController)).ToArray();
        Assert.All(creatures, c => Assert.False(c.Alive, c.name + " dead, health " + c.CurrentHealth + " at " + c.transform.position));
        Assert.Equal(2, Level.EnemiesKilled);
    }

    [Fact]
    public void ConsoleSpawnsEveryCreatureTypeOfTheBankAndTheyRunTogether()
    {
        // Every creature type in the Entities Bank resource, all spawned in one console session.
        var types = Resources.Load<EntitiesBank>("Entities Bank").creatures.Select(c => c.type.ToString()).ToArray();
        string text = HostRun.Run(ToHall + Console("/wizgod") + "key BackQuote\n" + string.Concat(types.Select(t => "type /spawn creature " + t + "\n"))
            + "show\nkey BackQuote\nwait 4\nshow\n", out _, HallAdventure);

        // A floor on the bank's size, so an empty or failed load cannot pass.
        Assert.True(types.Length >= 21, "creature types in the bank: " + types.Length);
        // One spawn message per type typed.
        Assert.Equal(types.Length, Regex.Matches(text, " has spawned!").Count);
        var spawned = Object.FindObjectsOfType<Creature>(true).Select(c => c.info.type.ToString()).ToArray();
        Assert.All(types, t => Assert.Contains(t, spawned));
        Assert.DoesNotContain("Invalid weapon", text);
        Assert.DoesNotContain("Exception", text);
    }
    // Ranged creatures, each placed in its own walled corridor (x = 3, 6, 9..., z -1..6) of a custom adventure, 3 tiles from its
    // mouth: the player, healed by a potion and moved to each corridor's mouth facing it, is hurt by its shots (god mode off 3 s),
    // then walks in swinging the mace (its wide alternative swing, with the mana /giveall gives) and walks the corridor over its loot.
    static System.Action<string> Corridors(string[] types, bool ceiling = false) => data =>
    {
        var map = new System.Text.StringBuilder("w\nCorridors|x|Tester|0|1|0|0|0|120|0|0|2|\n");
        // Corridors sit at every non-negative x that is a multiple of 3. x runs -1..3n+1, so each
        // corridor has wall cells on both sides. With two types, x runs -1..7 and the corridors
        // are at 0, 3 and 6, the first holding the start.
        for (int x = -1; x <= 3 * types.Length + 1; x++)
            for (int z = -2; z <= 7; z++)
            {
                bool open = x % 3 == 0 && x >= 0 && z >= -1 && z <= 6;
                // With ceiling, a second tile of kind 4 goes on the same open cell.
                map.Append($"t|3|{(open ? 3 : 0)}|0|{x}|0|{z}|0||\n" + (open && ceiling ? $"t|3|4|0|{x}|0|{z}|0||\n" : ""));
            }
        map.Append("a|1|start|0|0|0|0||0|0|0||0|\n"); // in a corridor of its own, with a health potion for each fight
        // Potion i sits at x 0, z 2i+2 (stored as 200i+200), where Corridor(i) first moves the
        // player.
        for (int i = 0; i < types.Length; i++) map.Append($"l|1|h{i}|0|0|{200 * i + 200}|0|\n");
        for (int i = 0; i < types.Length; i++)
            map.Append($"e|{(int)System.Enum.Parse<CreatureType>(types[i])}|c{i}|2|{300 * i + 300}|0|400|0|0|\n");
        Install(data, map.ToString());
    };

    /// <summary>
    /// First to the potion, then to the mouth. God mode is off 3 s for the hurt show, then on again
    /// for seven steps forward with the alternate swing. Last, back to the mouth and over the loot.
    /// </summary>
    static string Corridor(int i) => Console($"/player move 0 {2 * i + 2}") + Console($"/player move {3 * i + 3} 1") + "wait 0.3\n"
        + Console("/wizgod") + "wait 3\nshow\n" + Console("/wizgod")
        + string.Concat(Enumerable.Repeat("hold W 0.2\nhold Mouse1 0.5\nwait 0.6\n", 7)) + Console($"/player move {3 * i + 3} 1") + "hold W 1.5\nshow\n";

    [Theory]
    [InlineData("goblinCaster", "skeletonArcher")]
    [InlineData("eyeOfChaos", "tentacle")]
    [InlineData("cultist")]
    public void RangedCreaturesPlacedInAMapShootThePlayerAndDieToTheMace(params string[] types) => AssertShootsAndDies(1, types);

    // The spitting spider keeps its distance (it backs off, wanders and leaps about), so whether it is cornered depends on the seed.
    [Fact]
    public void TheSpittingSpiderPlacedInAMapSpitsAtThePlayerAndDiesToTheMace() => AssertShootsAndDies(2, new[] { "spiderRanged" });

    // The phantasm floats up to its altitude limit: under a ceiling (ceiling blocks over the corridor) it stays within the mace's reach.
    [Fact]
    public void ThePhantasmUnderACeilingShootsThePlayerAndDiesToTheMace() => AssertShootsAndDies(1, new[] { "phantasm" }, true);

    static void AssertShootsAndDies(int seed, string[] types, bool ceiling = false)
    {
        Random.InitState(seed); // the fights the same each run (a creature may otherwise slip behind the player)
        string text = HostRun.Run(ToHall + Console("/wizgod") + Console("/giveall") + "show\n" + string.Concat(types.Select((t, i) => Corridor(i))), out _, Corridors(types, ceiling));

        Assert.DoesNotContain("Exception", text);
        int[] health = Regex.Matches(text, @"labelHealth: (-?\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        int[] gold = Regex.Matches(text, @"labelGold: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        var creatures = Object.FindObjectsOfType<Creature>(true).Where(c => !(c is PlayerController) && !(c is VehicleController)).ToArray();
        string state = string.Join(", ", creatures.Select(c => c.name + " " + c.CurrentHealth + " " + c.transform.position))
            + "; health " + string.Join(",", health) + "; gold " + string.Join(",", gold);
        for (int i = 0; i < types.Length; i++)
        {
            Assert.True(health[2 * i + 1] < health[0], types[i] + " hurts the player: " + state); // healed to full before each
            // Gold after walking the corridor is compared with gold when hurt.
            Assert.True(gold[2 * i + 2] > gold[2 * i + 1], types[i] + " dies and drops gold: " + state);
        }
        Assert.Equal(types.Length, Level.EnemiesKilled);
    }

    // The bonus pigglet (no attack), placed in a corridor, wanders it, dies to the mace, counts a kill and drops its gold (its own
    // dropOnDeath and its CreatureInfo's), picked up as the player walks the corridor.
    [Fact]
    public void TheBonusPiggletPlacedInAMapDiesToTheMaceAndDropsItsLoot()
    {
        Random.InitState(1);
        string text = HostRun.Run(ToHall + Console("/wizgod") + Console("/giveall") + "show\n" + Corridor(0), out _, Corridors(new[] { "bonusPigglet" }));

        Assert.DoesNotContain("Exception", text);
        var pigglet = Object.FindObjectOfType<CreaturePigglet>(true);
        Assert.False(pigglet.Alive);
        // Placed at z 400, that is 4, so more than one unit away means it moved.
        Assert.True(Mathf.Abs(pigglet.transform.position.z - 4) > 1, "it wanders its corridor off the cell it was placed on (z 4): " + pigglet.transform.position);
        Assert.Equal(1, Level.EnemiesKilled);
        int[] gold = Regex.Matches(text, @"labelGold: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.True(gold[^1] > gold[^2], "its gold picked up: " + string.Join(",", gold));
    }
}
