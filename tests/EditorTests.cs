/*
 * Drives the game from a fresh start through the host's input script (boot, Space, main menu,
 * Level Editor) and then checks three things: the texts printed by each "show" step, the files the
 * editor writes under the run's data folder, and the live editor objects read by reflection. Play
 * prepares that data folder before the run: the optional prepare callback, then an adventure
 * folder with its adventure.def. The scripts are built from shared fragments such as WallAndStart
 * and SaveFirst. CopyDir lets a later run start with the user content an earlier run wrote.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The Level Editor: the editor's jobs played as a user does through the host's input script.
public class EditorTests
{
    // A fresh start of the game (its data folder holding the given adventures), boot to the main menu, then the script
    // after the menu's Level Editor button.
    static string RunInEditor(string script, out string dir, params string[] adventures) => Play(script, out dir, adventures.FirstOrDefault());

    // The same with one adventure (or none) and the scene the script ends in (Level Editor unless given).
    static string Play(string script, out string dir, string adventure, string endScene = "Level Editor", Action<string> prepare = null)
    {
        // The script given by the caller begins only once the Level Editor button has been clicked
        // and three seconds have passed.
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\n" + script, out dir, data =>
        {
            // prepare runs before the adventure folder is written, so it can fill UserContent with
            // anything the adventure must sit beside.
            prepare?.Invoke(data);
            // With no adventure, the data folder holds only what prepare put there, and the picker
            // lists only that.
            if (adventure == null) return;
            Directory.CreateDirectory(Path.Combine(data, "UserContent", adventure));
            // The def has three lines: name:Tester:0:-1, a line of one space where the map list
            // goes, and the description.
            File.WriteAllText(Path.Combine(data, "UserContent", adventure, "adventure.def"), adventure + ":Tester:0:-1\n \nA test adventure\n");
        });
        // A script that leaves the editor, through Test or by exiting, must pass the scene it ends
        // in, such as "Game" or "Main Menu", or this check fails.
        Assert.Equal(endScene, SceneManager.GetActiveScene().name);
        return text;
    }

    static void CopyDir(string from, string to)
    {
        // Directories are created first so that each File.Copy below has its target folder;
        // Replace maps a path under from to the same relative path under to.
        foreach (var d in Directory.GetDirectories(from, "*", SearchOption.AllDirectories)) Directory.CreateDirectory(d.Replace(from, to));
        // File.Copy here does not overwrite, so the target tree must not already hold these files.
        foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories)) File.Copy(f, f.Replace(from, to));
    }

    /// <summary>
    /// Reads the private levelLayers list of the scene's LevelEditor. It returns the whole list, so
    /// a caller picks the layer by indexing the result, as Layer(3)[3].
    /// </summary>
    static IList Layer(int index) => (IList)typeof(LevelEditor).GetField("levelLayers", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(UnityEngine.Object.FindObjectOfType<LevelEditor>());

    // Open the adventure, place a wall (mode 2) and the player start (objects, mode 5), save as "first".
    const string WallAndStart = "click Open\nwait 1\nkey Alpha2\nmouse 1100 700\nkey Mouse0\nwait 0.5\n" +
        "key Alpha5\nwait 0.5\nclick Player Start\nmouse 1000 600\nkey Mouse0\nwait 0.5\n";
    /// <summary>
    /// The Save dialog names the map, so it lands at UserContent/&lt;adventure&gt;/first.map.
    /// </summary>
    const string SaveFirst = "click Button Save\nwait 1\nclick Input File Name\ntype first\nclick Save\nwait 1\n";

    [Fact]
    public void EditorOpensOnTheAdventurePicker()
    {
        // The picker shows its create button and one labelName entry for each adventure folder
        // found at start.
        string text = RunInEditor("show\n", out _, "Quest");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label: Create New Adventure", text);
        Assert.Contains("[text] labelName: Quest", text);
    }

    [Fact]
    public void CreatesANewAdventureThatIsOpenedAndListedOnTheNextStart()
    {
        string text = RunInEditor("click Create New Adventure\nclick Input Name\ntype My Quest\nclick Create\nwait 1\nshow\n", out string dir);

        string userContent = Path.Combine(dir, "UserContent");
        // The folder name drops the space ("MyQuest") while the def keeps "My Quest"; a new
        // adventure has the author Builder and two one-space lines.
        Assert.Equal(new[] { "My Quest:Builder:0:-1", " ", " " }, File.ReadAllLines(Path.Combine(userContent, "MyQuest", "adventure.def")));
        Assert.DoesNotContain("Exception", text);
        Assert.Equal("My Quest", LiveData.AdventureSelected.name);
        Assert.False(UnityEngine.Object.FindObjectOfType<EditorAdventureSelect>(true).gameObject.activeSelf); // picker closed, editor open
        Assert.Contains("[text] Label Level Name: Unnamed", text);

        // A second fresh run with no adventure of its own: the listing can only come from the def
        // that the first run saved.
        string next = Play("show\n", out _, null, prepare: data => CopyDir(userContent, Path.Combine(data, "UserContent")));
        Assert.Contains("[text] labelName: My Quest", next);
        Assert.DoesNotContain("Exception", next);
    }

    [Fact]
    public void PlacesAWallSavesTheMapAndOpensItAgain()
    {
        // A wall, a floor, a ceiling and a fence (the ceilings hidden again when the fence is chosen); opened, saved as "second".
        string text = RunInEditor("click Open\nwait 1\nkey Alpha2\nmouse 1100 700\nkey Mouse0\nclick Block floor\nmouse 1000 700\nkey Mouse0\n" +
            "click Block ceiling\nmouse 900 700\nkey Mouse0\nclick Block fence\nmouse 800 700\nkey Mouse0\nwait 0.5\nclick Button Save\nwait 1\n" +
            "click Input File Name\ntype first\nclick Save\nwait 1\nclick Button New\nwait 0.5\nclick Button Open\nwait 1\n" +
            "click first\nclick Load\nwait 1\nshow\nclick Button Save As\nwait 1\nclick Input File Name\ntype second\nclick Save\nwait 1\n", out string dir, "Quest");

        Assert.DoesNotContain("Exception", text);
        string[] lines = File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "first.map"));
        // The map starts with a "w" line, and the header on the next line opens with the title, an
        // empty field and the author.
        Assert.Equal("w", lines[0]);
        Assert.StartsWith("Unnamed||Builder|", lines[1]);
        // Block lines read t|layer|type|..., so t|3|0| is a wall on layer 3; the four blocks
        // placed make four t|3| lines.
        var walls = lines.Where(l => l.StartsWith("t|3|0|")).ToList();
        Assert.Single(walls);
        Assert.Equal(4, lines.Count(l => l.StartsWith("t|3|")));
        var layers = (System.Collections.IList)typeof(LevelEditor).GetField("levelLayers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<LevelEditor>());
        // Index 3 of levelLayers is the layer the map stores as 3; the fence counts in walls, so
        // walls and ceilings hold one each.
        var ground = (LevelEditor.LevelLayer)layers[3];
        Assert.Single(ground.walls);
        Assert.Single(ground.ceilings);
        // Saving the reopened map under a new name must give the same lines, which proves the load
        // and save round trip.
        Assert.Equal(lines, File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "second.map")));
    }

    [Fact]
    public void PlacesAPlayerStartAPickupAndAnEnemyFromTheObjectPanel()
    {
        string text = RunInEditor(WallAndStart + "key Alpha6\nwait 0.5\nclick Health Potion\nmouse 900 600\nkey Mouse0\nwait 0.5\n" +
            "key Alpha7\nwait 0.5\nclick Rat\nmouse 800 650\nkey Mouse0\nwait 0.5\n" + SaveFirst, out string dir, "Quest");

        Assert.DoesNotContain("Exception", text);
        string[] lines = File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "first.map"));
        Assert.Single(lines, l => l.StartsWith("a|1|")); // the player start (actor uid 1)
        Assert.Single(lines, l => l.StartsWith("l|1|")); // the health potion (pickup uid 1)
        Assert.Single(lines, l => l.StartsWith("e|3|")); // the rat (creature uid 3)
    }

    [Fact]
    public void TestPlaysTheMapAtThePlacedStartAndGoesBackToTheEditor()
    {
        // Test leaves the editor, so the run ends in the Game scene.
        string game = Play(WallAndStart + SaveFirst + "click Button Test\nwait 5\nshow\n", out string dir, "Quest", "Game");

        Assert.DoesNotContain("Exception", game);
        var start = File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "first.map")).Single(l => l.StartsWith("a|1|")).Split('|');
        var player = Level.GetPlayer(0).transform.position;
        // The map stores coordinates in hundredths of a metre: x 100 puts the player at 1.00,
        // checked to two decimals.
        Assert.Equal(int.Parse(start[4]) / 100f, player.x, 2);
        Assert.Equal(int.Parse(start[6]) / 100f, player.z, 2);

        // with a ceiling too (placed after the start, in walls mode with the ceiling chosen)
        string back = RunInEditor(WallAndStart + "key Alpha2\nwait 0.5\nclick Block ceiling\nmouse 900 700\nkey Mouse0\nwait 0.5\n" + SaveFirst +
            "click Button Test\nwait 5\nkey Escape\nwait 1\nclick Back To Level Editor\nwait 3\nshow\n", out _, "Quest");
        Assert.DoesNotContain("Exception", back);
        // The editor reloads this file name on its way back from test play.
        Assert.Equal("first", LiveData.LevelFileNameToLoad);
        Assert.Single(((LevelEditor.LevelLayer)Layer(3)[3]).walls); // the editor reopened with the map
        Assert.Single(((LevelEditor.LevelLayer)Layer(3)[3]).ceilings);
        // The inactive picker shows that the editor went straight to the map and did not ask again
        // for an adventure.
        Assert.False(UnityEngine.Object.FindObjectOfType<EditorAdventureSelect>(true).gameObject.activeSelf);
    }

    [Fact]
    public void LevelSettingsTitleIsSavedInTheMapHeader()
    {
        // with the level's ambient chosen there (Select Ambient opens the ambient list: Fog), saved, then the map opened again
        string text = RunInEditor("click Open\nwait 1\nclick Button Settings\nwait 1\nclick Input LevelName\ntype Dark Hall\n" +
            "click Select Ambient\nwait 0.5\nclick Fog\nkey Escape\nwait 1\n" + SaveFirst +
            "click Button New\nwait 0.5\nclick Button Open\nwait 1\nclick first\nclick Load\nwait 1\nshow\n", out string dir, "Quest");

        Assert.DoesNotContain("Exception", text);
        // The header is the second line of the map, split on '|'.
        string[] header = File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "first.map"))[1].Split('|');
        Assert.Equal(("Dark Hall", "Builder", "3"), (header[0], header[2], header[5])); // title, author, ambient 3 (Fog)
        Assert.Contains("[text] Label Level Name: Dark Hall", text);
        // EditorLevelSettings is looked up including inactive objects, because the settings window
        // is closed by now.
        Assert.Equal(3, UnityEngine.Object.FindObjectOfType<EditorLevelSettings>(true).AmbientId); // read back
    }

    [Fact]
    public void EscapeAsksAndGoesBackToTheMainMenu()
    {
        // Choosing Yes on the exit question loads the Main Menu scene, which is the scene this run
        // is checked against.
        string text = Play("click Open\nwait 1\nkey Escape\nwait 1\nshow\nclick Yes\nwait 3\n", out _, "Quest", "Main Menu");

        Assert.Contains("[text] Label Message: Do you really want to exit level editor?", text);
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void AdventureSettingsUploadTheAdventureToModIo()
    {
        string text = RunInEditor("click Open\nwait 1\nkey Alpha2\nmouse 1100 700\nkey Mouse0\nwait 0.5\n" + SaveFirst +
            "click Button Adventure\nwait 1\nclick Upload\nwait 1\nshow\nclick OK\nclick first.map\nclick Add\nclick Upload\nwait 1\nshow\nclick OK\nkey Escape\nwait 1\n",
            out string dir, "Quest");

        Assert.DoesNotContain("Exception", text);
        // Splitting on "[scene] " gives one chunk per show step, so [^2] is the first upload
        // attempt and [^1] the second.
        string[] shows = text.Split("[scene] ");
        Assert.Contains("[text] Label Title: No Maps Assigned", shows[^2]); // no map in play: nothing uploaded
        Assert.DoesNotContain("successfully uploaded", shows[^2]);
        Assert.Contains("[text] Label Success: Adventure 'Quest' successfully uploaded", shows[^1]);
        // The upload copies the adventure's files into one new folder under modio/uploads.
        string upload = Assert.Single(Directory.GetDirectories(Path.Combine(dir, "modio", "uploads")));
        Assert.True(File.Exists(Path.Combine(upload, "first.map")));
        Assert.True(File.Exists(Path.Combine(upload, "adventure.def")));
        // After the upload, the last field of the def holds the upload folder's name, while the
        // name and the author from the prepared def stay as they were.
        Assert.Equal("Quest:Tester:0:" + Path.GetFileName(upload), File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "adventure.def"))[0]);
        Assert.False(UnityEngine.Object.FindObjectOfType<MapEditor.EditorAdventureEditor>(true).Visible); // Escape closed the window
    }
}
