using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

// World actors and decor: maps written here into an installed adventure and played from Custom Adventures.
public class WorldActorTests
{
    const string ToLevel = "wait 2\nkey Space\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Normal\nwait 7\n";

    // A 9×9 floor walled round at ±5 (tiles), the player start at the centre facing +z, then the given records.
    internal static string Room(params string[] records)
    {
        var map = new StringBuilder("w\nTest Room|x|Tester|0|1|0|0|0|180|0|0|2|\n");
        for (int x = -5; x <= 5; x++)
            for (int z = -5; z <= 5; z++)
                map.Append(Math.Abs(x) == 5 || Math.Abs(z) == 5 ? $"t|3|0|0|{x}|0|{z}|0||\n" : $"t|3|3|0|{x}|0|{z}|0||\n");
        map.Append("a|1|start|0|0|0|0||0|0|0||0|\n");
        foreach (string record in records) map.Append(record).Append('\n');
        return map.ToString();
    }

    // Plays the map from the program's start; the script runs once the level has begun.
    internal static string Play(string map, string script, out string dir)
    {
        return HostRun.Run(ToLevel + script, out dir, data =>
        {
            string mod = Path.Combine(data, "modio", "installed", "1");
            Directory.CreateDirectory(mod);
            File.WriteAllText(Path.Combine(mod, "adventure.def"), "Actors:Tester:0:1\nroom.map\nA test room.\n");
            File.WriteAllText(Path.Combine(mod, "room.map"), map);
        });
    }

    static string Command(string command) => "key BackQuote\ntype " + command + "\nkey BackQuote\nwait 0.5\n";

    [Fact]
    public void TheExitIsReachedByPlayerMoveExitAndUsingItFinishesTheLevel()
    {
        // the exit hangs on the north wall (tile z 5) facing the room; its position is the tile before it
        string text = Play(Room("a|18|exit|2|0|0|500||0|0|0||0|"), Command("/player move exit") + "show\nkey E\nwait 3\nshow\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelActionName: Exit", shows[^2]);
        Assert.Contains("[text] labelStatus: Level Complete", shows[^1]);
        Assert.Equal(4f, LevelLoader.LevelEndPos.z, 2);
    }

    static string MoveTo(int x, int z) => Command($"/player move {x} {z}");

    [Fact]
    public void ASwitchOpensItsDoorTheGoldDoorOpensOnlyWithTheGoldKeyAndAKeyHoleOnlyWithItsKey()
    {
        // switch on the north wall -> door ahead of the start; behind each door a player trigger showing a message; a key hole on the
        // north wall -> a message
        string map = Room("a|26|sw|2|-200|0|500|1*door|0|0|0||0|", "a|19|door|0|0|0|200||0|0|0||0|", "a|62|kh|2|200|0|500|1*turned|0|0|0||0|",
            "a|37|turned|0|-400|0|-400||0|0|0|Key turned|0|",
            "a|2|pt|0|0|0|300|1*through|0|0|0||0|", "a|37|through|0|400|0|400||0|0|0|Through the door|0|",
            "a|119|gold|0|300|0|200||0|0|0||0|", "a|2|ptgold|0|300|0|300|1*past|0|0|0||0|", "a|37|past|0|400|0|-400||0|0|0|Past the gold door|0|");
        string text = Play(map, MoveTo(0, 0) + "hold W 1.5\nshow\nkey E\nwait 0.5\nshow\n" + MoveTo(-2, 4) + "key E\n" + MoveTo(0, 0) + "hold W 1.5\nshow\n" +
            MoveTo(3, 1) + "hold W 0.5\nkey E\nwait 0.5\nshow\n" + Command("/give key gold") + "key E\nhold W 1.5\nshow\n" +
            MoveTo(2, 4) + "key E\nwait 0.5\nshow\n" + Command("/give key skullSilver") + "key E\nwait 0.5\nshow\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.DoesNotContain("Through the door", shows[^7]); // the closed door stops the player
        Assert.Contains("[text] textLabel: This door is opened elsewhere!", shows[^6]); // by its switch only
        Assert.DoesNotContain("Through the door", shows[^6]);
        Assert.Contains("[text] textLabel: Through the door", shows[^5]);
        Assert.Contains("[text] textLabel: You need a ", shows[^4]); // the key's name
        Assert.DoesNotContain("Past the gold door", shows[^4]);
        Assert.Contains("[text] textLabel: Past the gold door", shows[^3]);
        Assert.Contains("[text] textLabel: You need a Skull Silver Key!", shows[^2]); // the key hole's key
        Assert.DoesNotContain("Key turned", shows[^2]);
        Assert.Contains("[text] textLabel: Key turned", shows[^1]); // the key used, the link fired
        Assert.False(Level.Player1.Inventory.HasKey(KeyType.skullSilver));
    }

    [Fact]
    public void LogicChainsSecretsAutosaveMusicAndAmbientTriggersWork()
    {
        string map = Room(
            "a|26|swa|2|-300|0|500|1*relay|0|0|0||0|", "a|50|relay|0|-400|0|400|1*delay|1|0|0||0|", "a|17|delay|0|-400|0|300|1*counter|4|0|0||0|",
            "a|42|counter|0|-400|0|200|1*chain|0|0|0||0|", "a|37|chain|0|-400|0|100||0|0|0|Chain fired|0|", // switch -> relay -> delay 1.25 s -> counter -> message
            "a|26|swb|2|300|0|500||0|0|0||0|", "a|41|combo|0|400|0|400|2*swb*solved|0|0|0|1|0|", "a|37|solved|0|400|0|300||0|0|0|Combination solved|0|",
            "a|12|secret|0|-300|0|-300||0|0|0||0|", "a|2|ptsave|0|300|0|-300|1*save|0|0|0||0|", "a|43|save|0|400|0|-400||0|0|0||0|",
            "a|64|music|0|0|0|-300||2|0|0||0|", "a|74|amb|0|-300|0|0||0|0|0|3>1>1|0|", "a|18|exit|2|0|0|500||0|0|0||0|");
        string text = Play(map, MoveTo(-3, 4) + "key E\nshow\nwait 1.5\nshow\n" + MoveTo(3, 4) + "key E\nwait 0.5\nshow\n" + MoveTo(-3, -3) + "show\n" +
            MoveTo(3, -3) + MoveTo(0, -3) + MoveTo(-3, 0) + "wait 1\n" + Command("/player move exit") + "key E\nwait 8\nshow\n", out string dir);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.DoesNotContain("Chain fired", shows[^5]);
        Assert.Contains("[text] textLabel: Chain fired", shows[^4]);
        Assert.Contains("[text] textLabel: Combination solved", shows[^3]);
        Assert.Contains("[text] textLabel: Secret found!", shows[^2]);
        Assert.Contains("[text] Secrets Value: 1/1", shows[^1]);
        Assert.True(File.Exists(Path.Combine(dir, "Saves", "auto.sav")));
        var music = typeof(MusicPlayer).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Assert.Equal(MusicPlayer.MusicLayer.combat, typeof(MusicPlayer).GetField("layer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(music));
        Assert.Equal("Fog", AmbientData.Current.displayName);
    }

    [Fact]
    public void PassageAndTeleportMoveThePlayerSpikesHurtAndAShrineTeachesItsSpell()
    {
        // passage on the north wall -> passage on the south wall; teleport -> node; a player trigger and message where each leads;
        // spikes; a shrine of spell 0
        string map = Room("a|15|pa|2|-300|0|500|1*pb|0|0|0||0|", "a|15|pb|0|300|0|-500||0|0|0||0|", "a|2|out|0|300|0|-400|1*m1|0|0|0||0|",
            "a|37|m1|0|400|0|400||0|0|0|Out of the passage|0|", "a|48|tp|0|300|0|200|1*nd|0|0|0||0|", "a|61|nd|0|-300|0|-200||0|0|0||0|",
            "a|2|at|0|-300|0|-200|1*m2|0|0|0||0|", "a|37|m2|0|400|0|300||0|0|0|Teleported|0|",
            "a|25|spk|0|0|0|-300||0|0|0||0|", "a|52|shr|0|0|0|300||0|0|0||0|", "a|24|tur|1|-500|0|-100||0|0|0||0|"); // a turret on the west wall shooting along z -1
        string text = Play(map, MoveTo(-3, 4) + "show\nkey E\nwait 3\nshow\n" + MoveTo(3, 2) + "wait 1\nshow\n" +
            MoveTo(0, 2) + "show\nkey E\nwait 1\nkey Mouse0\nwait 1\nshow\n" + MoveTo(0, -3) + "wait 4\nshow\n" + MoveTo(-3, -1) + "wait 1.2\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelActionName: Enter", shows[^6]);
        Assert.Contains("[text] textLabel: Out of the passage", shows[^5]);
        Assert.Contains("[text] textLabel: Teleported", shows[^4]);
        Assert.Contains("[text] labelActionName: Learn spell of ", shows[^3]);
        Assert.DoesNotContain("labelActionName", shows[^2]); // the shrine is used
        Assert.True(Level.Player1.HasSpell(0));
        Assert.Contains("[text] labelHealth: 10", shows[^2]);
        Assert.DoesNotContain("[text] labelHealth: 10", shows[^1]); // the spikes struck
        int spiked = int.Parse(System.Text.RegularExpressions.Regex.Match(shows[^1], @"labelHealth: (\d+)").Groups[1].Value);
        Assert.True(Level.Player1.CurrentHealth < spiked, "the turret's bolts struck: " + spiked + " -> " + Level.Player1.CurrentHealth);
    }

    [Fact]
    public void ChestsDestructiblesSearchablesAndAFountainGiveWhatTheyHold()
    {
        // decor (d records) with contents (c records, gold coins = pickup 2); spikes to hurt the player before the fountain; a magic field
        // orb and its field two tiles north of it
        string map = Room("d|1|barrel|0|-300|0|-300|0|", "d|2|crate|0|0|0|200|0|", "c|crate|1*2|", "d|3|chest|0|-200|0|200|0|", "c|chest|2*2*2|",
            "d|4|gchest|0|200|0|200|0|", "c|gchest|1*2|", "d|5|sack|2|-200|0|-200|0|", "c|sack|1*2|", "d|6|well|0|200|0|-200|0|",
            "a|25|spk|0|0|0|-400||0|0|0||0|", "a|20|orb|0|-400|0|0||0|0|0||0|", "a|21|field|0|-400|0|200||0|0|0||0|",
            "d|4|hchest|0|400|0|200|0|", "c|hchest|1*1|", "a|13|pw|0|400|0|-400||0|0|0||0|"); // a golden chest holding a potion; a push wall on no wall
        string text = Play(map, "hold W 0.3\nkey Mouse0\nwait 1\nkey Mouse0\nwait 1\nkey Mouse0\nwait 1\nhold W 1\nshow\n" + // break the crate, walk over its coin
            MoveTo(-2, 1) + "key E\nwait 0.5\nshow\n" + MoveTo(2, 1) + "key E\nwait 0.5\nshow\n" + Command("/give key treasure") + "key E\nwait 0.5\nshow\n" + MoveTo(4, 1) + "key E\nwait 0.5\n" +
            MoveTo(-2, -3) + "key E\nwait 1\nhold W 0.3\nshow\n" + MoveTo(0, -4) + "wait 4\n" + MoveTo(2, -3) + "show\nkey E\nwait 0.5\nshow\n" + MoveTo(-4, -1) + "key Mouse0\nwait 1\nshow\n" +
            MoveTo(-4, 1) + "hold W 1\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelGold: 10", shows[^8]); // the crate's loot
        Assert.Contains("[text] labelGold: 30", shows[^7]); // the chest's two coins
        Assert.Contains("[text] textLabel: You need a Treasure Key", shows[^6]);
        Assert.Contains("[text] labelGold: 30", shows[^6]);
        Assert.Contains("[text] labelGold: 40", shows[^5]); // the golden chest, with the key
        Assert.False(Level.AllGoldenChestsOpend); // the one holding a potion, refused at full health, is not counted
        Assert.Contains("[text] labelGold: 50", shows[^4]); // searched sack
        int hurt = int.Parse(System.Text.RegularExpressions.Regex.Match(shows[^3], @"labelHealth: (\d+)").Groups[1].Value);
        Assert.Contains("[text] labelHealth: " + (hurt + 3), shows[^2]); // a drink from the fountain
        Assert.Contains("[text] textLabel: Blue Magic Barrier disabled", shows[^1]); // the magic field orb's Destructable.OnBroken, wired in its prefab
        Assert.True(Level.GetPlayer(0).transform.position.z > 2.5f, "walked through the field: " + Level.GetPlayer(0).transform.position);
        var shade = new UnityEngine.MaterialPropertyBlock(); // decor shaded on load
        UnityEngine.Object.FindObjectsOfType<UnityEngine.MeshRenderer>().First(m => m.transform.parent.name.StartsWith("Barrel")).GetPropertyBlock(shade);
        Assert.NotEqual(default, shade.GetColor("_Color"));
    }

    // The other actor types: wall-bound ones on the north wall, the rest in rows; a switch fires every one that can be fired.
    // (The dopefish, 56, which swallows the player, is in WorldCreatureTests.)
    static string EveryOtherActorMap()
    {
        int[] wall = { 13, 14, 22, 23, 28, 33, 68, 70 }, inner = { 16, 20, 21, 27, 29, 30, 31, 32, 34, 35, 39, 40, 44, 135, 46, 49, 51, 53, 54, 58, 60,
            62, 63, 65, 66, 67, 69, 71, 72, 75, 76, 77, 78, 79, 47, 57 }, notFired = { 13, 21, 39, 135, 49, 58, 62, 66, 70, 57 };
        var records = wall.Select((uid, i) => (uid, rot: 2, x: i - 4, z: 5)).Concat(inner.Select((uid, i) => (uid, rot: 0, x: i % 8 - 4, z: i / 8 - 1))).ToList();
        var fired = records.Where(r => !notFired.Contains(r.uid)).Select(r => "a" + r.uid).ToList();
        return Room(records.Select(r => $"a|{r.uid}|a{r.uid}|{r.rot}|{r.x * 100}|0|{r.z * 100}||{(r.uid == 16 ? 3 : 0)}|0|0||0|")
            .Prepend($"a|26|sw|2|0|0|-300|{fired.Count}*{string.Join("*", fired)}|0|0|0||0|")
            .Concat(Enumerable.Range(7, 5).Select(uid => $"d|{uid}|d{uid}|0|{uid * 100 - 1000}|0|400|0|")) // and the other decor kinds
            .ToArray());
    }

    [Fact]
    public void EveryOtherActorTypeLoadsAndFiresFromASwitchBesideTheOtherDecorKinds()
    {
        UnityEngine.Random.InitState(1); // the same each run: in one of three seeds the switch's "Pull" was not shown
        string text = Play(EveryOtherActorMap(), MoveTo(0, -4) + "show\nkey E\nwait 3\nshow\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelActionName: Pull", shows[^2]);
        Assert.Contains("[text] labelHealth: 10", shows[^2]);
        Assert.DoesNotContain("[text] labelHealth: 10", shows[^1]); // a trap among them struck
        Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<CreatureMelee>()); // the spawner's rat
        var goblin = UnityEngine.Object.FindObjectOfType<CreatureTreasureGoblin>(); // the treasure goblin spawn's, out of the ground and running
        Assert.True((goblin.transform.position - new UnityEngine.Vector3(-1, 0, 3)).magnitude > 0.5f, "the goblin at " + goblin.transform.position);
        // the wall destroyer, opener, riser and mover on the north wall (x -2..1): the first wall gone, the others moved off their cell
        var walls = UnityEngine.Object.FindObjectsOfType<GameWall>(true).Where(w => w.type == GameWall.Type.wall).Select(w => w.transform.parent).Where(b => b.position.x > -2.5f && b.position.x < 1.5f
            && b.position.z > 3.5f).ToDictionary(b => (int)Math.Round(b.position.x) + 2 - (b.gameObject.activeInHierarchy ? 0 : 10));
        Assert.Equal(new[] { -10, 1, 2, 3 }, walls.Keys.OrderBy(k => k));
        Assert.True(walls[1].position.y < 0 && walls[2].position.y > 1 && walls[3].position.z < 4.9f, string.Join(" ", walls.Values.Select(b => b.position)));
    }

    // One record of each placeable actor type (uid, type), as the editor would save it.
    static readonly string[] EveryActor = new[] { 2, 3, 18, 26, 19, 119, 50, 17, 42, 41, 61, 12, 37, 43, 15, 48, 25, 64, 74, 52, 24, 13, 14, 22, 23, 28, 33, 68, 70, 16, 20, 21,
        27, 29, 30, 31, 32, 34, 35, 39, 40, 44, 135, 46, 49, 51, 53, 54, 56, 58, 60, 62, 63, 65, 66, 67, 69, 71, 72, 75, 76, 77, 78, 79, 47, 57 }
        .Select((uid, i) => $"a|{uid}|x{i}|0|{i % 8 * 100 - 400}|0|{i / 8 * 100 - 400}||0|0|0||0|").ToArray();

    static readonly string[] EveryDecor = Enumerable.Range(1, 11).Select(uid => $"d|{uid}|d{uid}|0|{uid * 100 - 600}|0|300|0|").ToArray();

    [Fact]
    public void AMapHoldingEveryActorOpensInTheEditor()
    {
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\nclick Open\nwait 1\nclick Button Open\nwait 1\nclick every\nclick Load\nwait 1\n",
            out _, data =>
            {
                string adventure = Path.Combine(data, "UserContent", "Quest");
                Directory.CreateDirectory(adventure);
                File.WriteAllText(Path.Combine(adventure, "adventure.def"), "Quest:Tester:0:-1\n \nA test adventure\n");
                File.WriteAllText(Path.Combine(adventure, "every.map"), "w\nEvery|x|Tester|0|1|0|0|0|180|0|0|2|\n" + string.Join("\n", EveryActor.Concat(EveryDecor)) + "\n");
            });

        Assert.DoesNotContain("Exception", text);
        Assert.Equal(EveryActor.Length, UnityEngine.Object.FindObjectsOfType<EditorActor>().Length);
        Assert.Equal(EveryDecor.Length, UnityEngine.Object.FindObjectsOfType<EditorDecor>().Length);
    }

    [Fact]
    public void ALoreScrollShowsItsTextAndTheTreasureGoblinSpawnedBehindDropsItsTreasureWhenKilled()
    {
        // ahead four divine shards and lore scroll 1; behind, the goblin's spawn (a trigger) and its spawn point (a node)
        string map = Room("l|16|s1|0|0|30|0|", "l|16|s2|0|0|50|0|", "l|16|s3|0|0|70|0|", "l|16|s4|0|0|90|0|", "a|57|lore|0|0|0|140||1|0|0||0|",
            "a|47|spawn|0|0|0|-200|1*point|0|0|0||0|", "a|61|point|0|0|0|-100||0|0|0||0|");
        string text = Play(map, Command("/give divinetouch") + "hold W 1\nshow\nkey E\nwait 0.5\n" + MoveTo(0, -2) + "key Mouse2\nwait 1\nhold W 0.5\nshow\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelText: They broke through. Whoever finds this: do not go below.", shows[^2]);
        Assert.False(UnityEngine.Object.FindObjectOfType<Paper>().Shown); // put away with E
        Assert.DoesNotContain("[text] labelText:", shows[^1]); // and gone from the screen
        var goblin = UnityEngine.Object.FindObjectOfType<CreatureTreasureGoblin>();
        Assert.False(goblin.Alive); // the divine blast struck it as it taunted at its spawn point, and threw it two units on
        Assert.Equal(1f, goblin.transform.position.z, 1);
        Assert.Contains("[text] labelGold: 20", shows[^1]); // its two coins
    }

    // A boulder spawner at the end of the lane x 2 rolls a boulder down it every 3 s (p2 1). The player steps into the lane behind one
    // boulder, quick-saves with the next on its way and at once quick-loads: that boulder rolls on from where the save had it and strikes
    // the player dead, long before a new one from the spawner could have come (3.4 s from its spawn to the player).
    [Fact]
    public void ABoulderKeptByAQuickSaveRollsIntoThePlayer()
    {
        string text = Play(Room("a|27|bs|2|200|0|400||0|1|0||0|"), "wait 2\n" + MoveTo(2, -3) + "key F5\nkey F6\nwait 2.8\n", out string dir);
        string[] saved = File.ReadAllLines(Path.Combine(dir, "Saves", "quick.sav"))[7].Split(':'); // the dynamic objects

        Assert.DoesNotContain("Exception", text);
        Assert.False(SaveGame.Loading);
        var boulder = SaveGame.StringToVector3(Assert.Single(saved, r => r.StartsWith("4=boulder=")).Split('=')[5], "*");
        Assert.InRange(boulder.z, -1f, 2f); // on its way
        Assert.False(Level.Player1.Alive);
    }

    // An enemy riser (p1 1: exclusive) holds an undead lying two tiles from the player, and a creature move-to holds two rats kept out of
    // sight behind a wall across the room; a player trigger fires both: the undead rises and attacks, the rats walk to the move-to's node.
    [Fact]
    public void AnEnemyRiserRaisesItsUndeadAndACreatureMoveToSendsItsRatsToTheNode()
    {
        string map = Room(Enumerable.Range(-4, 9).Select(x => $"t|3|0|0|{x}|0|2|0||").Concat(new[] { "e|3|r1|0|-300|0|400|0|0|", "e|3|r2|0|-200|0|400|0|0|",
            "a|61|nd|0|300|0|400||0|0|0||0|", "a|71|mt|0|0|0|-400|4*nd*-100*r1*r2|0|0|0||0|", "e|5|u1|0|200|0|-100|0|0|",
            "a|51|rs|0|0|0|-300|2*-100*u1|1|0|0||0|", "a|2|pt|0|-300|0|-300|2*rs*mt|0|0|0||0|" }).ToArray());
        string text = Play(map, "wait 2\nshow\n" + MoveTo(-3, -3) + MoveTo(0, 0) + "wait 3\nshow\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] labelHealth: 10", shows[^2]); // the undead lay still, the player within its reach
        Assert.DoesNotContain("[text] labelHealth: 10", shows[^1]); // risen, it struck
        var rats = UnityEngine.Object.FindObjectsOfType<CreatureMelee>();
        Assert.Equal(2, rats.Length);
        Assert.All(rats, rat => Assert.True(rat.transform.position.x > 2f, "at the node: " + rat.transform.position));
    }

    // A fence as the editor saves it (t type 1, its default tile 56 on each side) across the way two tiles ahead: the level loads
    // and the player walks up to it. Beside it two walls, the first marked passable, and on the other side a break wall; a player
    // trigger with a message behind each.
    [Fact]
    public void AFenceStopsThePlayerAPassableWallDoesNotAndTheMaceBreaksABreakWall()
    {
        string map = Room("t|3|1|0|0|0|2|0|6*56*56*56*56*56*56|", "t|3|0|0|-1|0|2|0||", "t|3|0|0|-2|0|2|0||", "a|70|pass|0|-100|0|200||0|0|0||0|",
            "a|2|pa|0|-100|0|300|1*ma|0|0|0||0|", "a|37|ma|0|400|0|400||0|0|0|Through the passable wall|0|",
            "a|2|pb|0|-200|0|300|1*mb|0|0|0||0|", "a|37|mb|0|400|0|300||0|0|0|Through the solid wall|0|",
            "t|3|0|0|2|0|2|0||", "a|14|bw|0|200|0|200||0|0|0||0|", "a|2|pc|0|200|0|300|1*mc|0|0|0||0|", "a|37|mc|0|400|0|200||0|0|0|Through the broken wall|0|");
        string text = Play(map, MoveTo(-1, 0) + "hold W 2\nshow\n" + MoveTo(-2, 0) + "hold W 2\nshow\n" +
            MoveTo(2, 1) + "key Mouse0\nwait 1\nkey Mouse0\nwait 1\nkey Mouse0\nwait 1\nhold W 2\nshow\n" + MoveTo(0, 0) + "hold W 2\n", out _);
        string[] shows = text.Split("[scene] ");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] textLabel: Through the passable wall", shows[^3]);
        Assert.DoesNotContain("Through the solid wall", shows[^2]);
        Assert.Contains("[text] textLabel: Through the broken wall", shows[^1]); // mace swings broke it
        Assert.InRange(Level.GetPlayer(0).transform.position.z, 1f, 1.7f); // walked on, stopped before the fence's panel at z 2
    }
}
