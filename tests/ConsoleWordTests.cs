using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Every word of the developer console with the arguments its code reads, typed as a user does (backquote, `type /...`).
// The words share four runs (two in the first level, two in the main menu); each test reads its word's effects from them.
public class ConsoleWordTests : IClassFixture<ConsoleWordTests.Runs>
{
    const string ToMainMenu = "wait 2\nkey Space\nwait 3\n";
    const string ToFirstLevel = ToMainMenu + "click New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";

    const string WalkBack = "key BackQuote\nhold S 2\nkey BackQuote\n"; // the console closed, two seconds backwards
    static string Typed(params string[] commands) => "type /" + string.Join("\ntype /", commands) + "\n";
    static string Console(params string[] commands) => "key BackQuote\n" + Typed(commands);

    // What the runs left: their output and the state each word is judged by, read right after its run.
    public class Runs
    {
        public string play, finish, menu, menuNext;
        public string[] playShows, finishShows;
        public PlayerController player, finishPlayer;
        public int layer;
        public bool hudOn, weaponsOn, godMode, skipDecor;
        public int skipDecorStep;
        public double gameplayTime;
        public GameProgress profile, profileNext;
        public bool achieved, achievedNext;
        public JObject galaxy, galaxyNext;

        public Runs()
        {
            Cheats.godMode = Cheats.noclip = false;
            play = HostRun.Run(ToFirstLevel + "show\n" + Console("fps", "hud") + "show\n" + Typed("hud weapon", "player pos") + WalkBack
                + Typed("player pos", "wizclip") + WalkBack + Typed("player pos", "wizclip", "gameplaytime 125", "info treasure", "log hello there",
                "optimize decorcount", "optimize decorskip 1", "optimize decorskipstep 4",
                "give pigletons", "give seerorb", "give divinetouch", "give map", "give score", "give key", "give key gold", "give key all",
                "give weapon", "give weapon nosuch", "spawn creature", "spawn creature nosuch",
                "player pos", "player loot", "player move 3 4", "player pos", "player move 3", "profile move 2 5", "player pos",
                "wizgod", "player kill") + "show\nkey BackQuote\nwait 1\n", out _);
            playShows = play.Split("[scene] ");
            player = Level.Player1;
            layer = player.gameObject.layer;
            hudOn = Hud.instance.gameObject.activeSelf;
            weaponsOn = player.weapons.gameObject.activeSelf;
            godMode = Cheats.godMode;
            gameplayTime = Level.GameplayTime;
            skipDecor = Game.Defines.skipDecorOptimization;
            skipDecorStep = Game.Defines.skipDecorStep;
            Game.Defines.skipDecorOptimization = false; // the asset outlives the run here, not in the game
            Game.Defines.skipDecorStep = 2;
            Cheats.godMode = Cheats.noclip = false;

            finish = HostRun.Run(ToFirstLevel + Console("giveall", "player kill", "finishlevel") + "show\nkey BackQuote\nwait 4\nshow\n", out _);
            finishShows = finish.Split("[scene] ");
            finishPlayer = Level.Player1;

            menu = HostRun.Run(ToMainMenu + Console("profile unlockall", "profile forget spells", "profile forget upgrades",
                "achievement achieve outer-ward") + "show\nquit\n", out string dir);
            galaxy = Galaxy(dir);
            profile = SavedProfile(dir, out achieved);

            menuNext = HostRun.Run(ToMainMenu + Console("profile clear", "profile addtreasure 250", "profile learn spells", "profile learn upgrades",
                "profile unlock 1 1", "profile finishsecret 0 0", "profile setperfect 0 1", "profile unlock", "profile forget",
                "achievement reset", "achievement") + "show\nkey BackQuote\nclick New Game\nwait 1\nclick Select Level\nwait 1\nshow\nquit\n",
                out string nextDir, next => CopyFolder(dir, next));
            galaxyNext = Galaxy(nextDir);
            profileNext = SavedProfile(nextDir, out achievedNext);
        }

        // The profile as the next start reads it from profile.dat.
        static GameProgress SavedProfile(string dataDir, out bool outerWard)
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
            ProfileManager.Initialize();
            outerWard = ProfileManager.Achievements.IsAchieved("outer-ward");
            return ProfileManager.GameProgress;
        }

        static JObject Galaxy(string dataDir) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "galaxy.json")));

        static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) CopyFolder(d, Path.Combine(to, Path.GetFileName(d)));
        }
    }

    readonly Runs runs;
    public ConsoleWordTests(Runs runs) { this.runs = runs; }

    [Fact]
    public void RunsTypeEveryCommandWithoutAnException()
    {
        Assert.DoesNotContain("Exception", runs.play + runs.finish + runs.menu + runs.menuNext);
        Assert.DoesNotContain("Invalid command", runs.play + runs.finish + runs.menu);
    }

    [Fact]
    public void FpsShowsTheCounter()
    {
        Assert.DoesNotContain("[text] label: FPS:", runs.playShows[1]);
        Assert.Contains("FPS Counter: ON", runs.playShows[2]);
        Assert.Contains("[text] label: FPS:", runs.playShows[2]);
    }

    [Fact]
    public void HudHidesAndShowsTheHudThenTheWeaponView()
    {
        Assert.Contains("[text] labelHealth:", runs.playShows[1]);
        Assert.DoesNotContain("[text] labelHealth:", runs.playShows[2]); // /hud: off
        Assert.Contains("/hud weapon / HUD: ON", runs.playShows[3]);
        Assert.Contains("[text] labelHealth:", runs.playShows[3]);
        Assert.True(runs.hudOn);
        Assert.False(runs.weaponsOn); // the weapon view went with the second
    }

    [Fact]
    public void GameplaytimeSetsTheLevelsClock()
    {
        Assert.Contains("Gameplay time set to: 02:05", runs.playShows[3]);
        Assert.InRange(runs.gameplayTime, 125, 127); // the console paused it; a second of play after
    }

    [Fact]
    public void WizclipTwiceLeavesThePlayerOnTheLayerCreaturesLookFor()
    {
        // the wall behind the start stops the player at z -0.2; with noclip on it walks on through
        Assert.Contains("/player pos / Player position: (1.00, 0.05, -0.20) / /wizclip", runs.playShows[3]);
        var walked = Regex.Match(runs.playShows[3], @"/wizclip / Noclip: ON / /player pos / Player position: \(1\.00, 0\.05, (-[\d.]+)\) / /wizclip / Noclip: OFF");
        Assert.True(walked.Success);
        Assert.True(float.Parse(walked.Groups[1].Value, CultureInfo.InvariantCulture) < -1.5f);
        Assert.Equal(LayerMask.NameToLayer("Creature"), runs.layer);
        Assert.NotEqual(0, Game.Defines.layers.player & (1 << runs.layer));
    }

    [Fact]
    public void WizgodKeepsThePlayerAliveThroughAKill()
    {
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
        Assert.Equal(new[] { 1, 1, 2, 1, 1, 1 }, inventory.keys);
        Assert.Contains("/give weapon / Missing parameter - (what weapon?) / /give weapon nosuch / Invalid weapon - nosuch", log);
    }

    [Fact]
    public void SpawnCreature()
    {
        Assert.Contains("/spawn creature / Missing parameter - (what creature?) / /spawn creature nosuch / Invalid weapon - nosuch", runs.playShows[3]);
    }

    [Fact]
    public void PlayerPosLootMoveAndKill()
    {
        string log = runs.playShows[3];
        Assert.Contains("/player pos / Player position: (1.00, 0.05, 2.00)", log); // E1L1's start
        Assert.Contains("/player loot / 0/1(0%)", log);
        Assert.Contains("/player move 3 4 / /player pos / Player position: (3.00, 0.05, 4.00)", log);
        Assert.Contains("/player move 3 / Invalid position - Command format: ' /player move x y) '", log);
        Assert.Contains("Seppuku initiated", runs.finishShows[^2]);
        Assert.False(runs.finishPlayer.Alive); // without god mode
    }

    [Fact]
    public void GiveallGivesEveryWeaponConsumableAndSpell()
    {
        Assert.Contains("You get everything and more, Harry!", runs.finishShows[^2]);
        var inventory = runs.finishPlayer.Inventory;
        Assert.All(inventory.keys, k => Assert.Equal(1, k));
        Assert.All(Game.Defines.entitiesBank.weapons, w => Assert.True(inventory.HasWeapon(w.type), w.type + " unlocked"));
    }

    [Fact]
    public void FinishlevelEndsTheLevel()
    {
        Assert.Contains("Level finished!", runs.finishShows[^2]);
        Assert.Contains("[text] labelStatus: Level Complete", runs.finishShows[^1]);
    }

    [Fact]
    public void ProfileArgumentsReachProfileDat()
    {
        // first start: unlockall finishes every level of episode 1 and learns the spells, forget unlearns them and the upgrades
        var episode = runs.profile.GetEpisodeProfile(0);
        Assert.True(episode.LevelFinished(0) && episode.LevelFinished(1) && episode.LevelFinished(100));
        Assert.All(new[] { 0, 1, 2, 3 }, s => Assert.False(runs.profile.HasSpell(s)));
        Assert.False(runs.profile.HasUpgrade("mace-upgrade"));
        Assert.Contains("All spells forgotten! / /profile forget upgrades / All upgrades removed!", runs.menu);

        // next start: clear drops it all, then each argument adds its part
        episode = runs.profileNext.GetEpisodeProfile(0);
        Assert.False(episode.LevelFinished(100));
        Assert.Equal(250u, runs.profileNext.Treasure);
        Assert.Contains("[text] labelGold: 250", runs.menuNext); // the level book shows it
        Assert.All(new[] { 0, 1, 2, 3 }, s => Assert.True(runs.profileNext.HasSpell(s)));
        Assert.True(runs.profileNext.HasUpgrade("mace-upgrade") && runs.profileNext.HasUpgrade("striker-upgrade"));
        Assert.True(episode.LevelFinished(0)); // unlock 1 1: episode and level counted from one
        Assert.True(episode.GetProgress(0).secretFinished); // finishsecret 0 0: from zero
        Assert.Equal(60.0, episode.GetProgress(1).bestTime); // setperfect 0 1
        Assert.True(episode.GetProgress(1).allEnemies && episode.GetProgress(1).allSecrets && episode.GetProgress(1).allChests);
        Assert.Contains("/profile unlock / Invalid parameters - Command format: ' /profile unlock", runs.menuNext); // <episode> <level>, read as tags
        Assert.Contains("/profile forget / Invalid parameters - Command format: ' /profile forget", runs.menuNext);
        Assert.Contains("/profile move 2 5 / Player moved to X:2 Y:5 / /player pos / Player position: (2.00, 0.05, 5.00)", runs.playShows[3]);
    }

    [Fact]
    public void AchievementAchieveAndReset()
    {
        Assert.True(runs.achieved);
        Assert.NotNull(runs.galaxy["achievements"]["outer-ward"]);
        Assert.Contains("[PROFILE] Statistics & achievements cleared!", runs.menuNext);
        Assert.DoesNotContain("Invalid command - /achievement reset", runs.menuNext);
        Assert.Contains("Invalid command - /achievement", runs.menuNext); // no argument
        Assert.False(runs.achievedNext);
        Assert.Empty((JObject)runs.galaxyNext["achievements"]);
    }
}
