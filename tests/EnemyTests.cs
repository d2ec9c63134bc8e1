using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Issue 14, enemies: each creature type spawned in E1L1 with the console sees the player, walks up, hurts it, is killed by
// the mace and drops its loot; the kills count in the level's stats.
public class EnemyTests
{
    const string ToFirstLevel = "wait 2\nkey Space\nwait 3\nclick New Game\nwait 1\nclick Select Level\nwait 1\nclick Easy\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";

    static string Console(string command) => "key BackQuote\ntype " + command + "\nkey BackQuote\n";

    // God mode off a moment after it spawns (show: the player hurt), on again while the mace kills it; a step forward and
    // back picks up its loot (show).
    static string Fight(string type, int swings) => Console("/spawn creature " + type) + "wait 0.3\n" + Console("/wizgod") + "wait 1\nshow\n"
        + Console("/wizgod") + string.Concat(Enumerable.Repeat("key Mouse0\nwait 0.6\n", swings)) + "wait 1.5\nhold W 0.4\nhold S 0.4\nshow\n";

    static void AssertFights(string[] types, int swings = 12)
    {
        string text = HostRun.Run(ToFirstLevel + Console("/wizgod") + "show\n" + string.Concat(types.Select(t => Fight(t, swings))), out _);

        Assert.DoesNotContain("Exception", text);
        int[] health = Regex.Matches(text, @"labelHealth: (-?\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        for (int i = 0; i < types.Length; i++)
            Assert.True(health[2 * i + 1] < health[2 * i], types[i] + " hurts the player: " + string.Join(",", health));
        var creatures = Object.FindObjectsOfType<Creature>(true).Where(c => !(c is PlayerController) && !(c is VehicleController)).ToArray();
        Assert.Equal(types.OrderBy(t => t), creatures.Select(c => c.info.type.ToString()).OrderBy(t => t));
        Assert.All(creatures, c => Assert.False(c.Alive, c.name + " killed by the mace, health " + c.CurrentHealth + " at " + c.transform.position + " state " + c.GetType().GetField("state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(c)));
        Assert.Equal(types.Length, Level.EnemiesKilled);
        int[] gold = Regex.Matches(text, @"labelGold: (\d+)").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        for (int i = 0; i < types.Length; i++)
            Assert.True(gold[2 * i + 2] > gold[2 * i + 1], types[i] + " drops gold: " + string.Join(",", gold));
    }

    [Theory]
    [InlineData("ogre", "goblinBerserker")]
    [InlineData("undead", "skeletonSwordsman")]
    [InlineData("bogBeast", "spiderMelee")]
    public void MeleeCreaturesHurtThePlayerAndDieToTheMace(string first, string second) => AssertFights(new[] { first, second });
}
