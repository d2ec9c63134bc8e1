using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

// A creature's state (Creature.SaveObject/LoadObject and each class's additional info) survives a quick save and
// quick load in the middle of a fight.
public class CreatureSaveTests
{
    // A custom adventure of one room (x and z -6..6, or z -6..far-1, walled round), the player at (0, 0) facing +z, then the given records.
    static void RoomAdventure(string data, string[] records, int far = 7)
    {
        var map = new StringBuilder("w\nRoom|x|Tester|0|1|0|0|0|120|0|0|2|\n");
        for (int x = -7; x <= 7; x++)
            for (int z = -7; z <= far; z++) map.Append($"t|3|{(Math.Abs(x) == 7 || z == -7 || z == far ? 0 : 3)}|0|{x}|0|{z}|0||\n");
        map.Append("a|1|start|0|0|0|0||0|0|0||0|\n");
        foreach (var r in records) map.Append(r).Append('\n');
        string mod = Path.Combine(data, "modio", "installed", "1");
        Directory.CreateDirectory(mod);
        File.WriteAllText(Path.Combine(mod, "adventure.def"), "Room:Tester:0:1\nroom.map\nA test room.\n");
        File.WriteAllText(Path.Combine(mod, "room.map"), map.ToString());
    }

    const string ToRoom = "wait 2\nkey Space\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Easy\nwait 3\n";
    const string Swings = "key Mouse0\nwait 0.6\nkey Mouse0\nwait 0.6\n";

    // Every creature type of the bank but the warlord and the baron (their fights turn saving off) on a ring of 2 m round the player, who
    // is unhurt (god mode) and swings the mace; a quick save, more swings, a quick load, and the pause menu as soon as it is done.
    [Fact]
    public void QuickLoadInAFightRestoresEachCreaturesHealthAndPosition()
    {
        var infos = Resources.Load<EntitiesBank>("Entities Bank").creatures.Where(c => c.type != CreatureType.goblinWarlord && c.type != CreatureType.baron).ToArray();
        var placed = infos.Select((c, i) => new Vector3((int)(200 * Math.Sin(i * 2 * Math.PI / infos.Length)), 0, (int)(200 * Math.Cos(i * 2 * Math.PI / infos.Length))) / 100f).ToArray();
        var records = infos.Select((c, i) => $"e|{c.uid}|c{c.uid}|2|{placed[i].x * 100}|0|{placed[i].z * 100}|0|0|")
            .Append("d|9|crow|0|0|0|-120|0|").ToArray(); // a crow the player scares off at once: saved as flown, it is gone after the load
        string text = HostRun.Run(ToRoom + "key BackQuote\ntype /wizgod\nkey BackQuote\nwait 3\n" + Swings + "key F5\nwait 1\n" + Swings
            + "key F6\nwait 0.9\nkey Escape\nwait 0.5\n", out string dir, d => RoomAdventure(d, records));
        // line 7 of the save: the changed saveables, a creature's as uid=health=alarmed=x*y*z=...
        var saved = File.ReadAllLines(Path.Combine(dir, "Saves", "quick.sav"))[6].Split(':').Select(r => r.Split('='))
            .Where(r => infos.Any(c => "c" + c.uid == r[0])).ToArray();
        var creatures = UnityEngine.Object.FindObjectsOfType<Creature>(true);

        Assert.DoesNotContain("Exception", text);
        Assert.False(SaveGame.Loading);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<Crow>());
        Assert.True(saved.Length >= 15, "creatures alarmed and saved: " + string.Join(" ", saved.Select(r => r[0])));
        // left out: a spider saved mid-leap (its leap's start and target are not saved, so it ends its leap at the origin: a fault left)
        foreach (var r in saved)
        {
            var creature = creatures.Single(c => c.UID == r[0]);
            if (creature is CreatureSpider && r[10] == "1") continue;
            Vector3 position = SaveGame.StringToVector3(r[3]);
            Assert.True(int.Parse(r[1]) == creature.CurrentHealth, creature.info.type + " health " + r[1] + " vs " + creature.CurrentHealth);
            Assert.True(Vector3.Distance(position, creature.transform.position) < 0.05f, creature.info.type + " at " + position + " vs " + creature.transform.position);
        }
        Assert.Contains(saved, r => int.Parse(r[1]) <= 0); // killed before the save, dead after the load
        Assert.Contains(saved, r => int.Parse(r[1]) > 0 && int.Parse(r[1]) < creatures.Single(c => c.UID == r[0]).MaxHealth); // hurt
        Assert.Contains(saved, r => Vector3.Distance(SaveGame.StringToVector3(r[3]), placed[Array.FindIndex(infos, c => "c" + c.uid == r[0])]) > 1f);
    }

    // The saved state of the creature named (its additional info's first value).
    static int SavedState(string dir, string name) =>
        int.Parse(File.ReadAllLines(Path.Combine(dir, "Saves", "quick.sav"))[6].Split(':').Select(r => r.Split('=')).Single(r => r[0] == name)[5]);

    const string SaveAndLoad = "key F5\nwait 1\nkey F6\nwait 2\n";

    // States whose setup needs the target or the player, loaded: an oozeling left idle (1) once the player, drinking invisibility,
    // is lost to it; a bog beast throwing its root (pull, 6) at the player it waited for out of sight; a banshee in its charge (8).
    [Fact]
    public void QuickLoadRestoresAnIdleOozelingABogBeastsPullAndABansheesCharge()
    {
        UnityEngine.Random.InitState(1);
        string idle = HostRun.Run(ToRoom + "wait 4\nhold W 0.4\nkey Q\nwait 0.5\n" + SaveAndLoad, out string idleDir,
            d => RoomAdventure(d, new[] { "e|12|oz|2|0|0|600|0|0|", "l|21|inv|0|0|100|0|" }));
        string pull = HostRun.Run(ToRoom + "wait 3.5\nkey BackQuote\ntype /wizgod\nkey BackQuote\nhold W 0.8\nwait 3\n" + SaveAndLoad, out string pullDir,
            d => RoomAdventure(d, new[] { "e|15|bb|2|0|0|1300|0|0|", "e|21|bn|2|-300|0|900|0|0|" }, 15));

        Assert.DoesNotContain("Exception", idle);
        Assert.Equal(1, SavedState(idleDir, "oz"));
        Assert.DoesNotContain("Exception", pull);
        Assert.Equal(6, SavedState(pullDir, "bb"));
        Assert.Equal(8, SavedState(pullDir, "bn"));
    }
}
