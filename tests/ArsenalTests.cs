using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The player's arsenal: a map written into an installed adventure (a corridor, x -4..-2 and z -3..7, the player at its
// north end facing south) and played from Custom Adventures, as a user does.
public class ArsenalTests
{
    /// <summary>
    /// Each step here waits on the menus of the step before, so the order matters: the title screen
    /// is left with Space, then Custom Adventures, the adventure, its level entry and the Normal
    /// difficulty.
    /// </summary>
    const string ToLevel = "wait 2\nkey Space\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Normal\nwait 6\n";

    /// <summary>
    /// Builds the corridor map, installs it as an adventure in the data folder and returns the
    /// host's output for the given script.
    /// </summary>
    static string Play(string script, params string[] entities)
    {
        var map = new[] { "w", "Arsenal|A test map.|Tester|0|1|0|0|0|180|0|0|2|" }.ToList();
        // z runs from -3 to 7 (z < 8), and x from -4 to -2 (x < -1), three floor tiles across each
        // row.
        for (int z = -3; z < 8; z++)
        {
            for (int x = -4; x < -1; x++) map.Add($"t|3|3|0|{x}|0|{z}|0||");
            // The tiles at x -5 and -1 close the corridor's sides; in BossTests the same record
            // marks the hall's border.
            map.Add($"t|3|0|0|-5|0|{z}|0||");
            map.Add($"t|3|0|0|-1|0|{z}|0||");
        }
        // These rows close its ends, at z -4 and z 8, so no pickup or rat can leave the corridor.
        for (int x = -4; x < -1; x++) { map.Add($"t|3|0|0|{x}|0|-4|0||"); map.Add($"t|3|0|0|{x}|0|8|0||"); }
        // Positions are in hundredths of a tile: -300, 700 is (-3, 7), the north end, so walking
        // with W heads south towards lower z.
        map.Add("a|1|start|2|-300|0|700||0|0|0||0|");
        map.AddRange(entities);
        return HostRun.Run(ToLevel + script, out _, data =>
        {
            // The adventure's folder is created before the map is written, so both the folder and
            // the map exist before the program starts.
            string mod = Path.Combine(data, "modio", "installed", "1");
            Directory.CreateDirectory(mod);
            File.WriteAllText(Path.Combine(mod, "adventure.def"), "Arsenal:Tester:0:1\narsenal.map\nA test adventure.\n");
            File.WriteAllLines(Path.Combine(mod, "arsenal.map"), map);
        });
    }

    // A pickup record: uid, at x -3 and the given z (tiles).
    static string Pickup(int uid, float z) => $"l|{uid}|p{uid}-{z}|-300|0|{(int)(z * 100)}|0|";

    /// <summary>
    /// Returns the output from the last "[scene]" on; if there is no show it throws, because
    /// LastIndexOf gives -1.
    /// </summary>
    static string Last(string text) => text.Substring(text.LastIndexOf("[scene]"));

    [Fact]
    public void GiveAllTeachesTheFourSpellsAndEachSpellKeyCastsIt()
    {
        string text = Play("key BackQuote\ntype /giveall\nkey BackQuote\nwait 0.5\nshow\nkey X\nkey C\nkey V\nkey B\nwait 0.5\nshow\n");

        Assert.DoesNotContain("Exception", text);
        Assert.All(Enumerable.Range(0, 4), i => Assert.True(Level.Player1.HasSpell(i)));
        string[] shows = text.Split("[scene] ");
        // Splitting and taking one from the count gives the number of occurrences: the four
        // spells' charges before casting, then after it.
        Assert.Equal(4, shows[^2].Split("labelCharges: 1").Length - 1);
        Assert.Equal(4, shows[^1].Split("labelCharges: 0").Length - 1); // each spell spent its charge
        Assert.Contains("[text] Effect weaponPower: ", shows[^1]); // Wizard's Wrath: the weapon power rune
        Assert.True(Level.Player1.consumableInterface.WeaponPower);
    }

    [Fact]
    public void WalkingOverThePickupsTakesEachKeyArmorHealthTreasureMapAndOrb()
    {
        int[] uids = { 2, 3, 4, 18, 5, 6, 7, 8, 9, 10, 11, 12, 13, 15, 17, 51 }; // armor before extra armor: armor is refused above its maximum
        // Sixteen pickups spaced 0.4 apart, from z 6.5 down to 6.5 - 15 * 0.4 = 0.5, are all
        // crossed during the three seconds of walking.
        string text = Play("show\nhold W 3\nwait 0.5\nshow\n", uids.Select((uid, i) => Pickup(uid, 6.5f - i * 0.4f)).ToArray());

        Assert.DoesNotContain("Exception", text);
        // A pickup that is still in the scene would fail here.
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pickup>()); // every one taken
        var player = Level.Player1;
        var hud = player.hud;
        Assert.All(new[] { hud.keyBronze, hud.keySilver, hud.keyGold, hud.skullSilver, hud.skullGold, hud.keyTreasure }, key => Assert.True(key.gameObject.activeSelf));
        Assert.All(Enumerable.Range(0, 6), k => Assert.True(player.Inventory.HasKey((KeyType)k)));
        Assert.True(player.Inventory.Map && player.Inventory.SeersOrb);
        Assert.Contains("[text] labelArmor: 20", Last(text)); // armor and extra armor
        Assert.Contains("[text] labelGold: 460", Last(text)); // gold coins 10, the gold pile 400 and the chalice 50
        Assert.Contains("[text] labelHealth: 20", Last(text)); // extra health above the maximum
        Assert.Contains("[text] labelBombs: 2", Last(text)); // the magic orbs, two
    }

    [Fact]
    public void TheEditorPlacesKeysConsumablesAndPickupsAndOpensTheMapAgain()
    {
        string[] names = { "Bronze Key", "Scroll of Hellfire", "Armor", "Seer's Orb" };
        // The four kinds are placed at x 700, 800, 900 and 1000, at y 600, one click each.
        string place = string.Concat(names.Select((n, i) => $"click {n}\nmouse {700 + i * 100} 600\nkey Mouse0\nwait 0.5\n"));
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\nclick Open\nwait 1\nkey Alpha6\nwait 0.5\n" + place +
            "click Button Save\nwait 1\nclick Input File Name\ntype first\nclick Save\nwait 1\nclick Button New\nwait 0.5\nclick Button Open\nwait 1\n" +
            "click first\nclick Load\nwait 1\n", out string dir, data =>
        {
            Directory.CreateDirectory(Path.Combine(data, "UserContent", "Quest"));
            File.WriteAllText(Path.Combine(data, "UserContent", "Quest", "adventure.def"), "Quest:Tester:0:-1\n \nA test adventure\n");
        });

        Assert.DoesNotContain("Exception", text);
        string[] lines = File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "first.map"));
        // Each placed kind must appear in the saved map exactly once, by uid; placing one twice
        // would fail Assert.Single.
        Assert.All(new[] { 6, 25, 18, 13 }, uid => Assert.Single(lines, l => l.StartsWith($"l|{uid}|")));
        Assert.Equal(4 + 1, UnityEngine.Object.FindObjectsOfType<EditorPickup>().Length); // loaded again from the map, and the one under the pointer
    }

    [Fact]
    public void EachConsumableIsPickedUpAndUsedWithQ()
    {
        // One per consumable type but chicken, scroll5 (no use) and health (refused at full health); each new kind picked is selected,
        // each used up selects the next kind, so from the invisibility potion (picked last) each is used in turn.
        int[] uids = Enumerable.Range(22, 14).Where(uid => uid != 24 && uid != 30).Append(21).ToArray();
        // One Q for each uid, so every kind is used once.
        string use = string.Concat(Enumerable.Repeat("key Q\nwait 0.2\n", uids.Length));
        // Walking 2.5 seconds reaches the last pickup, at z 6.5 - 12 * 0.4 = 1.7.
        string text = Play("hold W 2.5\nwait 0.5\n" + use + "show\n", uids.Select((uid, i) => Pickup(uid, 6.5f - i * 0.4f)).ToArray());

        Assert.DoesNotContain("Exception", text);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Pickup>());
        var inventory = Level.Player1.Inventory;
        Assert.All(uids, uid => Assert.Equal(0, inventory.GetConsumable(Game.Defines.entitiesBank.GetPickupFromTypeId(uid).consumableType)));
        foreach (var effect in new[] { "divine", "invisibility", "weaponPower", "torch", "fireShield", "haste", "spellHaste", "arcaneShield" })
            Assert.Contains("[text] Effect " + effect + ": ", Last(text));
        Assert.True(Level.Player1.consumableInterface.Invisible && Level.Player1.consumableInterface.ArcaneShield);
    }

    [Fact]
    public void TheLevelStartsAgainWithAConsumableStillSelected()
    {
        string text = Play("hold W 1\nwait 0.5\nkey Escape\nwait 1\nclick Restart Level\nwait 1\nclick Yes\nwait 6\nshow\n", Pickup(31, 6));

        Assert.DoesNotContain("Exception", text);
        Assert.Equal(ConsumableType.torch, GameProfile.SelectedConsumable); // the player selected it before the selector made its entries
        // Searching again one character past the first "Map Loaded..." requires a second load, the
        // one after the restart.
        Assert.Contains("Map Loaded...", text.Substring(text.IndexOf("Map Loaded...") + 1));
    }

    // God mode on, the weapon picked up one tile ahead (switched to as it is new), then the attack's script; a rat waits further on.
    [Theory]
    [InlineData(41, AmmoType.fireMana, "hold Mouse0 2\n")]
    [InlineData(41, AmmoType.fireMana, "hold Mouse1 3\n")] // the flames at close range
    [InlineData(42, AmmoType.arcaneRock, "hold Mouse0 2\n")]
    [InlineData(42, AmmoType.arcaneRock, "key Mouse1\nwait 1\n")] // the arcane orb
    [InlineData(43, AmmoType.iceShards, "hold Mouse0 4\n")] // frozen on the way, then slowly worn down
    [InlineData(43, AmmoType.iceShards, "hold Mouse0 0.6\nwait 0.2\nkey Mouse1\nwait 1\n")] // frozen, then shattered
    [InlineData(44, AmmoType.fireMana, "hold Mouse0 2\nkey F\nwait 1\n")] // then the quick mace swing: the pyroblast back in hand
    [InlineData(45, AmmoType.storm, "hold Mouse0 2\n")]
    [InlineData(46, AmmoType.arrows, "hold Mouse0 2\n")]
    [InlineData(42, AmmoType.arcaneRock, "wait 1.5\nkey Mouse1\nkey Mouse1\nwait 0.6\nkey Mouse1\nkey Mouse1\nwait 0.6\nkey Mouse1\nkey Mouse1\nwait 0.6\n" +
        "key Mouse1\nkey Mouse1\nwait 0.6\n")] // the arcane orb detonated as soon as shot, four times, the rat at hand
    [InlineData(44, AmmoType.fireMana, "key Mouse1\nwait 2\n")] // the scorchlash orb falls and lashes the rat as it passes
    // The mace's alternative attack (raised while held, swung when let go), three times.
    [InlineData(56, AmmoType.rawMana, "hold Mouse1 1.5\nwait 0.6\nhold Mouse1 0.2\nwait 0.6\nhold Mouse1 0.2\n")]
    // Two rats, each targeted as the aim sweeps across the corridor, then linked.
    [InlineData(45, AmmoType.storm, "down Mouse1\nhold A 0.3\nhold D 0.6\nup Mouse1\nwait 1\n", "e|3|rat2|0|-230|0|-200|0|0|")]
    // The magic orb thrown (quick action) with the Rune of Power used: it falls behind the rat, whose share of the blast is doubled.
    [InlineData(49, AmmoType.magicOrbs, "key Q\nwait 0.3\nkey G\nwait 3\n", "l|22|rune|-300|0|570|0|")]
    public void EachWeaponPickedUpFromTheFloorKillsARatAndSpendsItsAmmo(int pickup, AmmoType ammo, string attack, string more = null)
    {
        UnityEngine.Random.InitState(1); // the same each run (the frostweaver's few shards froze the rat by chance)
        // The pickup sits at z 6, one tile ahead of the start; the rat is at z -2. The optional
        // extra entity is dropped when it is null.
        string text = Play("key BackQuote\ntype /wizgod\nkey BackQuote\nhold W 0.4\nwait 1\n" + attack + "wait 0.5\nshow\n",
            new[] { Pickup(pickup, 6), "e|3|rat|0|-300|0|-200|0|0|", more }.Where(e => e != null).ToArray());

        Assert.DoesNotContain("Exception", text);
        var info = Game.Defines.entitiesBank.GetPickupFromTypeId(pickup);
        Assert.True(info.type != PickupType.weapon || Level.Player1.Inventory.HasWeapon(info.weaponType)); // the mace's mana: ammo only
        // The ammo left must be at least one below what the pickup gave, so it shows the attack
        // spent some.
        Assert.InRange(Level.Player1.Inventory.GetAmmo(ammo), 0, info.amount - 1);
        // the weapon picked up in hand (the mace for ammo, and for the magic orb, which G only throws), also after F and G
        Assert.Equal(info.type != PickupType.weapon || info.weaponType == WeaponType.magicOrb ? WeaponType.mace : info.weaponType, Level.Player1.ActiveWeapon.info.type);
        Assert.All(UnityEngine.Object.FindObjectsOfType<CreatureMelee>(), rat => Assert.False(rat.Alive));
    }

    [Fact]
    public void FourDivineShardsFillTheMeterAndTheDivineBlastKillsTheRat()
    {
        // The four shards lie 0.2 apart, from z 6.7 to 6.1, and the rat waits at z 2.
        string text = Play("key BackQuote\ntype /wizgod\ntype /give divinetouch\nkey BackQuote\nkey Mouse2\nhold W 1.5\nwait 1\nshow\nkey Mouse2\nwait 1\nshow\n",
            Pickup(16, 6.7f), Pickup(16, 6.5f), Pickup(16, 6.3f), Pickup(16, 6.1f), "e|3|rat|0|-300|0|200|0|0|");

        Assert.DoesNotContain("Exception", text);
        Assert.False(UnityEngine.Object.FindObjectOfType<CreatureMelee>().Alive);
        Assert.False(Level.Player1.Inventory.DivinePowerFull); // full after the fourth shard (the first middle click did nothing), spent by the blast
        // (the rat may drop a shard of its own within the player's reach)
    }

    [Fact]
    public void TheScrollOfRepulsionThrowsTheRatBack()
    {
        UnityEngine.Random.InitState(1); // the same each run (the rat's charge)
        string text = Play("key BackQuote\ntype /wizgod\nkey BackQuote\nhold W 0.4\nwait 2.5\nkey Q\nwait 0.5\n", Pickup(32, 6), "e|3|rat|0|-300|0|-200|0|0|");

        Assert.DoesNotContain("Exception", text);
        // The player faces -z, so the gap is the player's z minus the rat's z.
        float gap = Level.Player1.transform.position.z - UnityEngine.Object.FindObjectOfType<CreatureMelee>().transform.position.z;
        Assert.True(gap > 2.5f, "the rat thrown back: " + gap); // from the player's reach, three units
    }

    [Fact]
    public void AmmoIsRefilledUpToItsMaximumAndTheWeaponKeysAndWheelSwitch()
    {
        // The fire rings (20 fire mana) and five fire mana (20 each): the fifth is left, the maximum (100) reached.
        string text = Play("hold W 2\nwait 1\nkey Alpha1\nwait 1\nshow\nscroll 1\nwait 1\nshow\nscroll -1\nwait 1\n",
            new[] { Pickup(41, 6.5f) }.Concat(Enumerable.Range(0, 5).Select(i => Pickup(50, 6.2f - i * 0.3f))).ToArray());

        Assert.DoesNotContain("Exception", text);
        Assert.Equal(100, Level.Player1.Inventory.GetAmmo(AmmoType.fireMana));
        // Only the fifth fire mana, refused at the maximum, remains.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Pickup>());
        string[] shows = text.Split("[scene] ");
        Assert.DoesNotContain("[text] labelAmmo: 100", shows[^2]); // key 1: the mace
        Assert.Contains("[text] labelAmmo: 100", shows[^1]); // the wheel up: the next weapon, the fire rings
        Assert.Equal(WeaponType.mace, Level.Player1.ActiveWeapon.info.type); // one step down: the mace again
    }
}
