using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// The world's own creatures: the enslaved rat the player frees and rides (VehicleController), the crow, the dopefish.
public class WorldCreatureTests
{
    // A 9×9 floor walled round at ±5 (tiles), the player start at the centre facing +z, then the given records.
    static string Play(string script, out string dir, params string[] records) => WorldActorTests.Play(WorldActorTests.Room(records), script, out dir);

    [Fact]
    public void TheEnslavedRatIsFreedRiddenForwardAndLeft()
    {
        // the rat on the tile ahead: E frees it, E mounts it, it bites, W rides it on, E gets off behind it
        // and two crows (decor 9): one beside the start flies off from the player at once and is gone, one in a far corner stays
        string text = Play("key E\nwait 0.5\nshow\nkey E\nwait 1.5\nshow\nkey Mouse0\nhold W 1\nkey E\nwait 2\nshow\n", out _, "a|63|rat|0|0|0|100||0|0|0||0|",
            "d|9|crow1|0|-150|0|0|0|", "d|9|crow2|0|400|0|-400|0|");
        string[] shows = text.Split("[scene] ");
        // The map holds a single enslaved rat.
        var rat = UnityEngine.Object.FindObjectOfType<EnslavedRat>();

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelActionName: Mount", shows[^3]);
        Assert.DoesNotContain("labelActionName", shows[^2]); // riding: the player is off, the rat's controller on
        Assert.Contains("[text] labelActionName: Mount", shows[^1]);
        Assert.True(rat.transform.position.z > 3f, "the ridden rat carried the player on: " + rat.transform.position);
        Assert.True(Level.Player1.gameObject.activeSelf && !Level.VehicleController.gameObject.activeSelf);
        Assert.True(Vector3.Distance(Level.Player1.transform.position, rat.transform.position) < 1f, "got off beside it: " + Level.Player1.transform.position);
        // Only the far crow remains, and it sits at x 4.
        Assert.True(Assert.Single(UnityEngine.Object.FindObjectsOfType<Crow>()).transform.position.x > 3f); // the far one
    }

    [Fact]
    public void TheRiddenRatLeapsForwardAndKilledLeavesThePlayerBesideIt()
    {
        // mounted, the right button held charges the leap, let go it leaps up to 3 m on; then a deadly hit (the console's
        // /player kill) goes to the ridden rat: it dies, the player is put down unhurt and the dead rat offers no mount. Before the
        // leap a rat spawned ahead bites the ridden one (VehicleController.OnDamaged: its hurt particles); the leap kills it
        string text = Play("key E\nkey E\nwait 1.5\nkey BackQuote\ntype /spawn creature rat\nkey BackQuote\nwait 1.5\ndown Mouse1\nwait 0.7\nup Mouse1\nwait 1\n"
            + "key BackQuote\ntype /player kill\nkey BackQuote\nwait 3\nshow\n",
            out _, "a|63|rat|0|0|0|100||0|0|0||0|");
        // The spawned rat is a CreatureMelee, so this finds only the ridden one.
        var rat = UnityEngine.Object.FindObjectOfType<EnslavedRat>();

        Assert.DoesNotContain("Exception", text);
        Assert.True(rat.transform.position.z > 3f, "it leapt: " + rat.transform.position);
        Assert.True(Level.Player1.gameObject.activeSelf && Level.Player1.transform.parent == null && !Level.VehicleController.gameObject.activeSelf);
        Assert.Equal(10, Level.Player1.CurrentHealth);
        // The last dump is the one after the kill.
        Assert.DoesNotContain("labelActionName", text.Substring(text.LastIndexOf("[scene]")));
        Assert.False(Assert.Single(UnityEngine.Object.FindObjectsOfType<CreatureMelee>()).Alive);
        // The kill alone would take 400 from 50, leaving -350. Anything lower means the spawned
        // rat's bite also landed.
        Assert.True(Level.VehicleController.CurrentHealth < 50 - 400, "bitten: " + Level.VehicleController.CurrentHealth); // the deadly hit took 400 (200 doubled on Normal)
    }

    // The dopefish (actor 56) ahead sees the player, swims up and swallows the player (the player off, the camera its own).
    [Fact]
    public void TheDopefishSwimsUpAndSwallowsThePlayer()
    {
        // The fish starts at z 4, and 3 s is enough for it to reach the player.
        string text = Play("wait 3\n", out _, "a|56|fish|2|0|0|400||0|0|0||0|");

        Assert.DoesNotContain("Exception", text);
        var fish = UnityEngine.Object.FindObjectOfType<Dopefish>();
        Assert.False(Level.Player1.gameObject.activeSelf);
        // While the player is swallowed, the camera is parented to the fish.
        Assert.Equal(fish.transform, Camera.main.transform.parent);
        Assert.True(fish.transform.position.z < 3f, "it swam up: " + fish.transform.position);
    }
}
