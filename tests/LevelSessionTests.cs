using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// A level session: settings from the pause menu, E1L2's exit, the minimap, death and its menu, a map's ambient and weather.
public class LevelSessionTests
{
    const string ToFirstLevel = "wait 2\nkey Space\nwait 3\nclick New Game\nwait 1\nclick Select Level\nwait 1\nclick Normal\nclick Start\nwait 3\n"
        + "key Return\nkey Return\nwait 8\n";
    /// <summary>
    /// The steps that take a run from E1L1's start into E1L2.
    /// </summary>
    const string ToSecondLevel = ToFirstLevel + "hold W 3\nwait 8\nkey Mouse0\nwait 3\nkey Escape\nwait 1\nclick Yes\nwait 8\n";

    [Fact]
    public void SettingsFromThePauseMenuKeepTheGameThenSaveAndFinishOpenTheShop()
    {
        string text = HostRun.Run(ToFirstLevel + "key Escape\nwait 1\nclick Load Game\nwait 0.5\nkey Escape\nwait 0.5\nclick Save Game\nwait 0.5\nkey Escape\nwait 0.5\n"
            + "show\nclick Settings\nwait 1\nkey LeftArrow\nshow\nclick Back\nwait 1\n" // Escape in a browser: back to the buttons
            + "click Save Game\nwait 1\nclick Save Slot 1\nwait 1\nhold W 3\nwait 8\nkey Mouse0\nwait 3\nshow\n", out string dir);
        string[] shows = text.Split("[scene] ");

        // The last three shows are the pause menu, the settings, and the scene after the level is
        // finished.
        Assert.Contains("[text] Label: Resume", shows[^3]); // the pause menu's buttons, after Escape in the Load and Save browsers
        Assert.Contains("[text] Label: Weapon Bobbing", shows[^2]); // the settings' rows, key bindings hidden
        Assert.DoesNotContain("Label Description: Move Forward", shows[^2]);
        Assert.Contains("[text] Label Value: 0.9", shows[^2]);
        Assert.DoesNotContain("click: nothing", text);
        Assert.Equal(0.9f, GameSettings.WeaponBobbingFactor, 3);
        // The save from Slot 1 has 11 lines, so a change in what a save holds changes this count.
        Assert.Equal(11, File.ReadAllLines(Path.Combine(dir, "Saves", "game0.sav")).Length);
        // Finishing the level after saving must lead to the Shop, and this show must begin with
        // it.
        Assert.StartsWith("Shop", shows[^1]);
        Assert.Equal("Shop", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void WalkingIntoTheSecondLevelsExitWinsTheEpisodeAndRecordsBothLevels()
    {
        // the exit lies past the rat, which bars the way and bites back (god mode) and moves at random: walk on and swing until the
        // won screen, whose Fire continues to the main menu
        string fight = "key BackQuote\ntype /wizgod\nkey BackQuote\n" + string.Concat(System.Linq.Enumerable.Repeat("hold W 0.3\nkey Mouse0\nwait 0.4\n", 30));
        // The fight is 30 rounds of 0.3 s walking and 0.4 s waiting, about 21 s of play, before
        // the final 5 s wait.
        string text = HostRun.Run(ToSecondLevel + fight + "wait 5\nshow\n", out string dir);
        string[] shows = text.Split("[scene] ");
        // The persistent path is pointed at the run's folder before Initialize, so the profile is
        // read back from what the run saved.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        ProfileManager.Initialize();
        var episode = ProfileManager.GameProgress.GetEpisodeProfile(0);

        Assert.StartsWith("Main Menu", shows[^1]);
        Assert.True(episode.LevelFinished(0) && episode.LevelFinished(1));
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void TabOpensTheMinimapWithTheExploredTilesPageUpSwitchesLayersAndTabClosesIt()
    {
        string text = HostRun.Run(ToFirstLevel + "show\nkey Tab\nwait 1\nshow\nkey PageUp\nwait 0.2\n", out _);
        var minimap = UnityEngine.Object.FindObjectOfType<Minimap>();
        var upperFog = (Texture2D)minimap.minimapFogImage.texture;
        // A second run checks the Tab that closes. The first run's fog texture was already taken
        // into upperFog.
        string closed = HostRun.Run(ToFirstLevel + "key Tab\nwait 1\nkey Tab\nwait 1\nshow\n", out _);
        minimap = UnityEngine.Object.FindObjectOfType<Minimap>();
        var fog = (Texture2D)minimap.minimapFogImage.texture;
        var map = (Texture2D)minimap.minimapImage.texture;
        string[] shows = text.Split("[scene] ");

        // Before Tab there is no enemy count. The opened minimap shows it.
        Assert.DoesNotContain("labelEnemies", shows[^2]);
        Assert.Contains("[text] labelEnemies: Enemies: 0/0", shows[^1]);
        Assert.DoesNotContain("labelEnemies", closed.Split("[scene] ")[^1]);
        // Tiles are 4×4 pixels, tile (0, 0) at (256, 256): the start (1, 2) and the floor ahead are explored, the far corner is not.
        Assert.Equal(0f, fog.GetPixel(4 * 65 + 1, 4 * 66 + 1).a);
        // Tile (1, 2) is pixel (4·65+1, 4·66+1) = (261, 265); the +1 lands inside the 4×4 block.
        // This line checks tile (1, 5), pixel (261, 277).
        Assert.Equal(0f, fog.GetPixel(4 * 65 + 1, 4 * 69 + 1).a);
        // Pixel (40, 40) lies in tile (-54, -54), far outside the room.
        Assert.Equal(Color.black, fog.GetPixel(4 * 10, 4 * 10));
        // Without the +1 this is the tile's corner pixel, (252, 264).
        Assert.Equal(Color.white, map.GetPixel(4 * 63, 4 * 66)); // the wall at (-1, 2)
        Assert.NotSame(fog, upperFog); // PageUp: the layer above, where nothing is explored
        Assert.Equal(Color.black, upperFog.GetPixel(4 * 65 + 1, 4 * 66 + 1));
        Assert.DoesNotContain("Exception", text + closed);
    }

    [Fact]
    public void AfterDeathAnyKeyShowsTheDeathMenuAndContinueLoadsTheLastSave()
    {
        // The player walks back, saves, then walks back again, so the death happens away from the
        // saved spot. The final position check therefore shows the load took place.
        string text = HostRun.Run(ToFirstLevel + "hold S 0.5\nkey Escape\nwait 1\nclick Save Game\nwait 1\nclick Save Slot 1\nwait 1\n"
            + "hold S 0.5\nkey BackQuote\ntype /player kill\nkey BackQuote\nwait 3\nshow\nkey Space\nwait 1\nclick Load Game\nwait 0.5\nkey Escape\nwait 0.5\nshow\n"
            + "click Continue From Last Save\nwait 6\n", out string dir); // Escape in the Load browser: back to the death menu
        string[] shows = text.Split("[scene] ");
        var v = File.ReadAllLines(Path.Combine(dir, "Saves", "game0.sav"))[5].Split('=')[0].Split(':'); // the position, in hundredths
        var saved = new Vector3(int.Parse(v[0]), int.Parse(v[1]), int.Parse(v[2])) / 100f;

        // The show right after death, before any key is pressed, has no death menu yet.
        Assert.DoesNotContain("Continue From Last Save", shows[^2]);
        Assert.Contains("[text] Label: Continue From Last Save", shows[^1]);
        Assert.DoesNotContain("Label: Resume", shows[^1]);
        Assert.True(Level.Player1.Alive);
        // 0.05 is five hundredths, while the save stores positions in steps of one hundredth.
        Assert.True(Vector3.Distance(Level.Player1.transform.position, saved) < 0.05f, "back at the save: " + saved + " vs " + Level.Player1.transform.position);
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void AMapsHeaderAmbientWeatherAndAmbientSoundPlayAndTheSaveRecordsThem()
    {
        // header: skybox 0, music 2, ambient 1 (Cellar), weather 5 (snow), ambient sound 2; a 5×5 floor walled round
        var map = new System.Text.StringBuilder("w\nSnow Cellar|x|Tester|0|2|1|5|2|180|0|0|2|\n");
        // 7 × 7 = 49 tiles. The 24 with |x| or |z| equal to 3 take 0 in the third field, and the 5
        // × 5 inside take 3.
        for (int x = -3; x <= 3; x++)
            for (int z = -3; z <= 3; z++) map.Append($"t|3|{(Math.Abs(x) == 3 || Math.Abs(z) == 3 ? 0 : 3)}|0|{x}|0|{z}|0||\n");
        map.Append("a|1|start|0|0|0|0||0|0|0||0|\n");
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Normal\nwait 7\n"
            + "key Escape\nwait 1\nclick Save Game\nwait 1\nclick Save Slot 1\nwait 1\n", out string dir, data =>
            {
                string mod = Path.Combine(data, "modio", "installed", "1");
                Directory.CreateDirectory(mod);
                File.WriteAllText(Path.Combine(mod, "adventure.def"), "Weather:Tester:0:1\nroom.map\nA test room.\n");
                File.WriteAllText(Path.Combine(mod, "room.map"), map.ToString());
            });
        var ambientSource = GameState.currentState.audioAmbientSource;

        Assert.Equal("Snow Cellar", LevelLoader.header.title);
        Assert.Equal("Cellar", AmbientData.Current.displayName);
        Assert.Equal(12f, RenderSettings.fogEndDistance);
        Assert.Equal(WeatherType.snow, WeatherManager.Current);
        Assert.True(UnityEngine.Object.FindObjectOfType<WeatherManager>().snowParticles.gameObject.activeSelf);
        Assert.Same(Game.Sounds.GetAmbientSound(2).clip, ambientSource.clip);
        Assert.True(ambientSource.isPlaying && ambientSource.loop);
        Assert.Equal("1:0:0:5", File.ReadAllLines(Path.Combine(dir, "Saves", "game0.sav"))[2]); // ambient 1, sound and weather on, snow
        Assert.DoesNotContain("Exception", text);
    }
}
