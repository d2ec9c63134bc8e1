/*
 * Four runs of the game, each played once per class by the Runs fixture and shared by every test,
 * exercise each console word a user can type, and the tests only read what those runs left. Runs
 * plays them in order: the first level, a custom-adventure room, the main menu and a second
 * main-menu start whose data folder begins as a copy of the first menu's. After each run it reads
 * the global state it needs (Level.Player1, Game.Defines, Cheats), because the next run replaces
 * it. The tests split each run's output on "[scene] ", so the n-th show of a script is at index n.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

// Every word of the developer console with the arguments its code reads, typed as a user does (backquote, `type /...`).
// The words share four runs (the first level, a room of a custom adventure, the main menu and its next start); each test reads its
// word's effects from them.
public class ConsoleWordTests : IClassFixture<ConsoleWordTests.Runs>
{
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";
    /// <summary>
    /// Ends in the first level with the console closed; the two Return presses and the long wait
    /// come after Start and before any show.
    /// </summary>
    const string ToFirstLevel = ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";

    /// <summary>
    /// Typed commands after this go into the reopened console, so the next "player pos" reports
    /// where the walk ended.
    /// </summary>
    const string WalkBack = "key BackQuote\nhold S 2\nkey BackQuote\n"; // the console closed, two seconds backwards
    /// <summary>
    /// Typed("a", "b") gives "type /a\ntype /b\n"; with no commands it gives only "type /\n".
    /// </summary>
    static string Typed(params string[] commands) => "type /" + string.Join("\ntype /", commands) + "\n";
    /// <summary>
    /// Opens the console first; it stays open until a later backquote.
    /// </summary>
    static string Console(params string[] commands) => "key BackQuote\n" + Typed(commands);

    // What the runs left: their output and the state each word is judged by, read right after its run.
    public class Runs
    {
        /// <summary>
        /// Full outputs of the four runs, in the order the constructor plays them.
        /// </summary>
        public string play, room, menu, menuNext;
        public string[] playShows, roomShows;
        public PlayerController player, roomPlayer;
        public WeaponType roomWeapon;
        public Creature spawned;
        public int layer;
        /// <summary>
        /// Snapshots taken right after the first-level run.
        /// </summary>
        public bool hudOn, weaponsOn, godMode, skipDecor;
        public int skipDecorStep;
        public double gameplayTime;
        public GameProgress profile, profileNext;
        public bool achieved, achievedNext;
        public JObject galaxy, galaxyNext;

        /// <summary>
        /// The runs' order matters: menuNext starts from the folder menu left, and each read
        /// follows its own run before the next one replaces the globals.
        /// </summary>
        public Runs()
        {
            // Three shows: [1] before the console opens, [2] after fps and hud, [3] after every
            // later word; the console then closes for one second of play, which the gameplaytime
            // test allows for.
            play = HostRun.Run(ToFirstLevel + "show\n" + Console("fps", "hud") + "show\n" + Typed("hud weapon", "player pos") + WalkBack
                + Typed("player pos", "wizclip") + WalkBack + Typed("player pos", "wizclip", "gameplaytime 125", "info treasure", "log hello there",
                "optimize decorcount", "optimize decorskip 1", "optimize decorskipstep 4",
                "give pigletons", "give seerorb", "give divinetouch", "give map", "give score", "give key", "give key gold", "give key all",
                "give weapon", "give weapon nosuch", "give weapon all", "spawn creature", "spawn creature nosuch",
                "player pos", "player loot", "player move 3 4", "player pos", "player move 3", "profile move 2 5", "player pos",
                "wizgod", "player kill") + "show\nkey BackQuote\nwait 1\n", out _);
            playShows = play.Split("[scene] ");
            // Read now: the room run sets a new Level.Player1.
            player = Level.Player1;
            layer = player.gameObject.layer;
            hudOn = Hud.instance.gameObject.activeSelf;
            weaponsOn = player.weapons.gameObject.activeSelf;
            godMode = Cheats.godMode;
            gameplayTime = Level.GameplayTime;
            // Kept before the reset below, so the optimize test sees the values typed in this run.
            skipDecor = Game.Defines.skipDecorOptimization;
            skipDecorStep = Game.Defines.skipDecorStep;
            Game.Defines.skipDecorOptimization = false; // the asset outlives the run here, not in the game
            // Put back with the line above so the later runs do not start with the decor settings
            // typed in the first level.
            Game.Defines.skipDecorStep = 2;

            // Shows: [^3] after fire rings are chosen with key 3, [^2] after the console words,
            // [^1] four seconds after finishlevel with the console closed. The actors are an exit
            // and two points of interest, which "player pos" later reports at x -3 and 3, z -3.
            room = PlayRoom(Console("give weapon fireRings") + "key BackQuote\nkey Alpha3\nwait 1\nshow\n" + Console("giveall", "spawn creature ogre",
                "player poi", "player pos", "player poi 0", "player pos", "player move exit", "player pos", "player kill", "finishlevel")
                + "show\nkey BackQuote\nwait 4\nshow\n",
                "a|18|exit|2|0|0|500||0|0|0||0|", "a|135|poi0|0|-300|0|-300||0|0|0||0|", "a|135|poi1|0|300|0|-300||0|0|0||0|");
            roomShows = room.Split("[scene] ");
            roomPlayer = Level.Player1;
            roomWeapon = roomPlayer.weapons.ActiveWeapon.info.type;
            // Any ogre found here is the one "spawn creature ogre" made, since the room's actors
            // include no creature.
            spawned = Array.Find(Object.FindObjectsOfType<Creature>(), c => c.info.type == CreatureType.ogre);

            // quit ends the run, so profile.dat and galaxy.json are read as that run left them;
            // dir is its data folder.
            menu = HostRun.Run(ToMainMenu + Console("profile unlockall", "profile forget spells", "profile forget upgrades",
                "achievement achieve outer-ward") + "show\nquit\n", out string dir);
            galaxy = Galaxy(dir);
            profile = SavedProfile(dir, out achieved);

            // The last argument copies the first menu's data folder into this run's folder before
            // it starts, so "profile clear" starts from the profile unlockall wrote. The bare
            // "profile unlock", "profile forget" and "achievement" are typed to get their error
            // lines.
            menuNext = HostRun.Run(ToMainMenu + Console("profile clear", "profile addtreasure 250", "profile learn spells", "profile learn upgrades",
                "profile unlock 1 1", "profile finishsecret 0 0", "profile setperfect 0 1", "profile unlock", "profile forget",
                "achievement reset", "achievement") + "show\nkey BackQuote\nclick New Game\nwait 1\nclick Select Level\nwait 1\nshow\nquit\n",
                out string nextDir, next => CopyFolder(dir, next));
            galaxyNext = Galaxy(nextDir);
            profileNext = SavedProfile(nextDir, out achievedNext);
        }

        // A 9×9 room walled round (tiles ±5), the player at its centre facing +z, and the given actors, played from Custom Adventures.
        static string PlayRoom(string script, params string[] actors)
        {
            // Example: x 5, z 2 is on the edge and gets the 0 tile; x 4, z 4 is inside and gets 3,
            // giving 11×11 tiles with a 9×9 floor.
            var map = new StringBuilder("w\nRoom|x|Tester|0|1|0|0|0|180|0|0|2|\n");
            for (int x = -5; x <= 5; x++)
                for (int z = -5; z <= 5; z++)
                    map.Append($"t|3|{(Math.Abs(x) == 5 || Math.Abs(z) == 5 ? 0 : 3)}|0|{x}|0|{z}|0||\n");
            // AppendJoin adds no newline after the last actor.
            map.Append("a|1|start|0|0|0|0||0|0|0||0|\n").AppendJoin("\n", actors);
            // The wait of seven seconds lets the room load before the given script runs.
            return HostRun.Run(ToMainMenu + "click Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Normal\nwait 7\n"
                + script, out _, data =>
            {
                // Written into the run's data folder before the game starts, so Custom Adventures
                // lists this room as its one entry.
                string mod = Path.Combine(data, "modio", "installed", "1");
                Directory.CreateDirectory(mod);
                File.WriteAllText(Path.Combine(mod, "adventure.def"), "Room:Tester:0:1\nroom.map\nA test room.\n");
                File.WriteAllText(Path.Combine(mod, "room.map"), map.ToString());
            });
        }

        // The profile as the next start reads it from profile.dat.
        static GameProgress SavedProfile(string dataDir, out bool outerWard)
        {
            // Points ProfileManager at the run's folder, so it loads the saved files the way the
            // game's next start would.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
            ProfileManager.Initialize();
            outerWard = ProfileManager.Achievements.IsAchieved("outer-ward");
            return ProfileManager.GameProgress;
        }

        static JObject Galaxy(string dataDir) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "galaxy.json")));

        /// <summary>
        /// Copies files and subfolders recursively; the target may not yet exist.
        /// </summary>
        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }

    readonly Runs runs;
    /// <summary>
    /// xUnit builds one Runs for the class and hands the same instance to every test.
    /// </summary>
    public ConsoleWordTests(Runs runs) { this.runs = runs; }

    [Fact]
    public void RunsTypeEveryCommandWithoutAnException()
    {
        Assert.DoesNotContain("Exception", runs.play + runs.room + runs.menu + runs.menuNext);
        // menuNext is left out because its bare "achievement" is meant to be invalid.
        Assert.DoesNotContain("Invalid command", runs.play + runs.room + runs.menu);
    }

    [Fact]
    public void FpsShowsTheCounter()
    {
        // Show 1 comes before /fps, so the counter must not appear there yet.
        Assert.DoesNotContain("[text] label: FPS:", runs.playShows[1]);
        Assert.Contains("FPS Counter: ON", runs.playShows[2]);
        Assert.Contains("[text] label: FPS:", runs.playShows[2]);
    }

    [Fact]
    public void HudHidesAndShowsTheHudThenTheWeaponView()
    {
        Assert.Contains("[text] labelHealth:", runs.playShows[1]);
        Assert.DoesNotContain("[text] labelHealth:", runs.playShows[2]); // /hud: off
        // "hud weapon" turned the HUD back on and hid the weapon view, as hudOn and weaponsOn
        // show.
        Assert.Contains("/hud weapon / HUD: ON", runs.playShows[3]);
        Assert.Contains("[text] labelHealth:", runs.playShows[3]);
        Assert.True(runs.hudOn);
        Assert.False(runs.weaponsOn); // the weapon view went with the second
    }

    [Fact]
    public void GameplaytimeSetsTheLevelsClock()
    {
        // 125 seconds shown as minutes and seconds: 02:05.
        Assert.Contains("Gameplay time set to: 02:05", runs.playShows[3]);
        Assert.InRange(runs.gameplayTime, 125, 127); // the console paused it; a second of play after
    }

    [Fact]
    public void WizclipTwiceLeavesThePlayerOnTheLayerCreaturesLookFor()
    {
        // the wall behind the start stops the player at z -0.2; with noclip on it walks on through
        Assert.Contains("/player pos / Player position: (1.00, 0.05, -0.20) / /wizclip", runs.playShows[3]);
        // The captured z is where the second backward walk ended with noclip on; it must pass the
        // wall's -0.2 by more than a tile.
        var walked = Regex.Match(runs.playShows[3], @"/wizclip / Noclip: ON / /player pos / Player position: \(1\.00, 0\.05, (-[\d.]+)\) / /wizclip / Noclip: OFF");
        Assert.True(walked.Success);
        Assert.True(float.Parse(walked.Groups[1].Value, CultureInfo.InvariantCulture) < -1.5f);
        Assert.Equal(LayerMask.NameToLayer("Creature"), runs.layer);
        // The player mask must include that layer's bit, so the layer restored after noclip is one
        // creatures search.
        Assert.NotEqual(0, Game.Defines.layers.player & (1 << runs.layer));
    }

    [Fact]
    public void WizgodKeepsThePlayerAliveThroughAKill()
    {
        // God mode is on before the kill, so the player outlives it.
        Assert.Contains("/wizgod / God Mode: ON / /player kill / Seppuku initiated", runs.playShows[3]);
        Assert.True(runs.godMode);
        Assert.True(runs.player.Alive);
    }

    [Fact]
    public void InfoTreasureAndLog()
    {
        Assert.Contains("/info treasure / Treasure in level: 400", runs.playShows[3]); // E1L1's gold pile
        Assert.Contains("\nhello there\n", runs.play); // Debug.Log
    }

    [Fact]
    public void OptimizeSetsTheDecorSkipping()
    {
        // decorcount reports zero of zero in this level.
        Assert.Contains("/optimize decorcount / 0/0 /", runs.playShows[3]);
        Assert.True(runs.skipDecor);
        Assert.Equal(4, runs.skipDecorStep);
    }

    [Fact]
    public void GiveEachItemKeyAndWeapon()
    {
        string log = runs.playShows[3];
        Assert.Contains("[text] textLabel: Bonus Level Unlocked!", log); // E1L1's one pigleton
        var inventory = runs.player.Inventory;
        Assert.True(inventory.SeersOrb);
        Assert.True(inventory.DivineTouch);
        Assert.True(inventory.Map);
        Assert.Contains("/give score / /give key / Missing parameter - (what key?) / /give key gold / gold key added / /give key all / All Keys Given", log);
        // Every slot holds one except one holding two, matching a gold key given alone and again
        // with all.
        Assert.Equal(new[] { 1, 1, 2, 1, 1, 1 }, inventory.keys);
        Assert.Contains("/give weapon / Missing parameter - (what weapon?) / /give weapon nosuch / Invalid weapon - nosuch / /give weapon all / All Weapons Given", log);
        Assert.All(Game.Defines.entitiesBank.weapons, w => Assert.True(inventory.HasWeapon(w.type), w.type + " unlocked"));
        // in the room: fire rings given, then chosen with their key (3), show their 50 charges
        Assert.Contains("/give weapon fireRings / Fire Rings given", runs.roomShows[^2]);
        // Show [^3] is the one taken right after key 3 chose the fire rings.
        Assert.Contains("[text] labelAmmo: 50", runs.roomShows[^3]);
        Assert.Equal(WeaponType.fireRings, runs.roomWeapon);
    }

    [Fact]
    public void SpawnCreature()
    {
        // The error lines are checked word for word as the console prints them.
        Assert.Contains("/spawn creature / Missing parameter - (what creature?) / /spawn creature nosuch / Invalid weapon - nosuch", runs.playShows[3]);
        Assert.Contains(" Ogre has spawned!", runs.roomShows[^2]);
        Assert.NotNull(runs.spawned); // in the room, which had no creature
    }

    [Fact]
    public void PlayerPosLootMoveAndKill()
    {
        string log = runs.playShows[3];
        Assert.Contains("/player pos / Player position: (1.00, 0.05, 2.00)", log); // E1L1's start
        Assert.Contains("/player loot / 0/1(0%)", log);
        // The move takes x and z as given, with the same height of 0.05.
        Assert.Contains("/player move 3 4 / /player pos / Player position: (3.00, 0.05, 4.00)", log);
        Assert.Contains("/player move 3 / Invalid position - Command format: ' /player move x y) '", log);
        // the room's two points of interest (x -3 and 3, z -3): poi goes to the next, poi n to the n-th
        Assert.Contains("/player poi / Player moved to point of interest 1 / /player pos / Player position: (3.00, 0.05, -3.00) / "
            + "/player poi 0 / Player moved to point of interest 0 / /player pos / Player position: (-3.00, 0.05, -3.00)", runs.roomShows[^2]);
        // The regex accepts 0.00 with or without a minus sign.
        Assert.Matches(@"/player move exit / Player moved to Exit Position / /player pos / Player position: \(-?0\.00, 0\.05, 4\.00\)",
            runs.roomShows[^2]); // the tile before the exit on the north wall
        Assert.Contains("/player kill / Seppuku initiated", runs.roomShows[^2]);
        // God mode was only switched on in the first-level run, so this kill takes effect.
        Assert.False(runs.roomPlayer.Alive); // without god mode
    }

    [Fact]
    public void GiveallGivesEveryWeaponConsumableAndSpell()
    {
        Assert.Contains("You get everything and more, Harry!", runs.roomShows[^2]);
        var inventory = runs.roomPlayer.Inventory;
        // giveall in a fresh level leaves exactly one of each key.
        Assert.All(inventory.keys, k => Assert.Equal(1, k));
        Assert.All(Game.Defines.entitiesBank.weapons, w => Assert.True(inventory.HasWeapon(w.type), w.type + " unlocked"));
        // Every consumable pickup type in the bank counts five after giveall.
        Assert.All(Array.FindAll(Game.Defines.entitiesBank.pickups, p => p.type == PickupType.consumable),
            p => Assert.Equal(5, inventory.consumables[(int)p.consumableType]));
        Assert.All(new[] { 0, 1, 2, 3 }, s => Assert.True(runs.roomPlayer.HasSpell(s)));
        Assert.True(inventory.DivineTouch); // (the map it gave went with the level's end)
    }

    [Fact]
    public void FinishlevelEndsTheLevel()
    {
        Assert.Contains("Level finished!", runs.roomShows[^2]);
        Assert.Contains("[text] labelStatus: Level Complete", runs.roomShows[^1]);
    }

    [Fact]
    public void ProfileArgumentsReachProfileDat()
    {
        // first start: unlockall finishes every level of episode 1 and learns the spells, forget unlearns them and the upgrades
        var episode = runs.profile.GetEpisodeProfile(0);
        // Read from the first menu's saved profile: levels 0, 1 and 100 of the first episode.
        Assert.True(episode.LevelFinished(0) && episode.LevelFinished(1) && episode.LevelFinished(100));
        Assert.All(new[] { 0, 1, 2, 3 }, s => Assert.False(runs.profile.HasSpell(s)));
        Assert.False(runs.profile.HasUpgrade("mace-upgrade"));
        Assert.Contains("All spells forgotten! / /profile forget upgrades / All upgrades removed!", runs.menu);

        // next start: clear drops it all, then each argument adds its part
        episode = runs.profileNext.GetEpisodeProfile(0);
        // clear removed what unlockall had finished.
        Assert.False(episode.LevelFinished(100));
        // Treasure is unsigned, hence 250u.
        Assert.Equal(250u, runs.profileNext.Treasure);
        Assert.Contains("[text] labelGold: 250", runs.menuNext); // the level book shows it
        Assert.All(new[] { 0, 1, 2, 3 }, s => Assert.True(runs.profileNext.HasSpell(s)));
        Assert.True(runs.profileNext.HasUpgrade("mace-upgrade") && runs.profileNext.HasUpgrade("striker-upgrade"));
        // "unlock 1 1" finishes level index 0 of episode index 0, so both numbers are counted from
        // one.
        Assert.True(episode.LevelFinished(0)); // unlock 1 1: episode and level counted from one
        Assert.True(episode.GetProgress(0).secretFinished); // finishsecret 0 0: from zero
        // setperfect stores a best time of 60 seconds along with all three completion flags.
        Assert.Equal(60.0, episode.GetProgress(1).bestTime); // setperfect 0 1
        Assert.True(episode.GetProgress(1).allEnemies && episode.GetProgress(1).allSecrets && episode.GetProgress(1).allChests);
        Assert.Contains("/profile unlock / Invalid parameters - Command format: ' /profile unlock", runs.menuNext); // <episode> <level>, read as tags
        Assert.Contains("/profile forget / Invalid parameters - Command format: ' /profile forget", runs.menuNext);
        // "profile move 2 5" was typed in the first level, so its lines are in the play log, not
        // the menus'.
        Assert.Contains("/profile move 2 5 / Player moved to X:2 Y:5 / /player pos / Player position: (2.00, 0.05, 5.00)", runs.playShows[3]);
    }

    [Fact]
    public void AchievementAchieveAndReset()
    {
        // The first menu saved outer-ward both in the profile and in galaxy.json.
        Assert.True(runs.achieved);
        Assert.NotNull(runs.galaxy["achievements"]["outer-ward"]);
        Assert.Contains("[PROFILE] Statistics & achievements cleared!", runs.menuNext);
        Assert.DoesNotContain("Invalid command - /achievement reset", runs.menuNext);
        Assert.Contains("Invalid command - /achievement", runs.menuNext); // no argument
        // The reset in the next start cleared both, and galaxy.json keeps an empty achievements
        // object.
        Assert.False(runs.achievedNext);
        Assert.Empty((JObject)runs.galaxyNext["achievements"]);
    }
}
