using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Level Editor editing: placed objects, blocks and textures, layers, the toolbar, links, context pages, the adventure's map order.
public class EditorEditingTests
{
    // A fresh start with the adventure "Quest" (its data folder prepared), main menu → Level Editor → Open, then the script.
    static string Edit(string script, out string dir, Action<string> prepare = null, string endScene = "Level Editor")
    {
        // The Quest folder and its adventure.def are written before prepare runs, so prepare can
        // add maps or overwrite the def.
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\nclick Open\nwait 1\n" + script, out dir, data =>
        {
            Directory.CreateDirectory(Path.Combine(data, "UserContent", "Quest"));
            // adventure.def holds a header line, the map list (here blank) and the description.
            File.WriteAllText(Path.Combine(data, "UserContent", "Quest", "adventure.def"), "Quest:Tester:0:-1\n \nA test adventure\n");
            prepare?.Invoke(data);
        });
        // Tests that test-play pass "Game" as the scene they end in.
        Assert.Equal(endScene, SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Exception", text);
        return text;
    }

    static string[] Map(string dir, string name = "first") => File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", name + ".map"));

    static IList Layers() => (IList)typeof(LevelEditor).GetField("levelLayers", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(UnityEngine.Object.FindObjectOfType<LevelEditor>());

    /// <summary>
    /// Saves as "first", the name Map reads by default.
    /// </summary>
    const string SaveFirst = "click Button Save\nwait 1\nclick Input File Name\ntype first\nclick Save\nwait 1\n";

    [Fact]
    public void APlacedObjectIsSelectedMovedRotatedGivenADifficultyAndDeleted()
    {
        // A rat and a player start; in navigation (1) Space steps the difficulty of the rat under the pointer, a drag moves it,
        // Shift+E turns it; the start is picked and deleted. An ogre and a skeleton archer get a difficulty step and a drag each;
        // saved as "first", then both are picked and deleted and the map saved as "second".
        string text = Edit("key Alpha7\nwait 0.5\nclick Rat\nmouse 1000 600\nkey Mouse0\nclick Ogre\nmouse 1000 450\nkey Mouse0\n" +
            "click Skeleton Archer\nmouse 800 450\nkey Mouse0\nkey Alpha5\nwait 0.5\nclick Player Start\n" +
            "mouse 800 600\nkey Mouse0\nwait 0.5\nkey Alpha1\nwait 0.5\nmouse 1000 601\nwait 0.1\nshow\nkey Space\n" +
            "down Mouse0\nmouse 1100 650\nmouse 1200 700\nwait 0.1\nup Mouse0\ndown LeftShift\nkey E\nup LeftShift\n" +
            "mouse 800 601\nwait 0.1\nkey Mouse0\nkey Delete\nwait 0.5\nmouse 1000 451\nwait 0.1\nkey Space\ndown Mouse0\n" +
            "mouse 1100 451\nmouse 1200 451\nwait 0.1\nup Mouse0\nmouse 800 451\nwait 0.1\nkey Space\ndown Mouse0\nmouse 700 451\n" +
            "mouse 600 451\nwait 0.1\nup Mouse0\n" + SaveFirst + "mouse 1200 452\nwait 0.1\nkey Mouse0\nkey Delete\nmouse 600 452\nwait 0.1\n" +
            "key Mouse0\nkey Delete\nwait 0.5\nclick Button Save As\nwait 1\nclick Input File Name\ntype second\nclick Save\nwait 1\n", out string dir);

        // Only the output from the first show on is checked.
        Assert.DoesNotContain("[text] Label ID: -1", text.Substring(text.IndexOf("[scene]"))); // the rat under the pointer shows its id
        var map = Map(dir);
        // the ogre placed at x -25 and dragged +x, the archer placed at x -150 and dragged -x; both one step up to Medium
        foreach (var (tid, x) in new[] { ("1", -25), ("6", -150) })
        {
            // x is in hundredths of a tile, so a change of 100 or more is at least one tile.
            var creature = Assert.Single(map, l => l.StartsWith("e|" + tid + "|")).Split('|');
            Assert.Equal(((int)Difficulty.Medium).ToString(), creature[7]);
            Assert.True(Math.Abs(int.Parse(creature[4]) - x) >= 100, "dragged along x: " + creature[4]);
        }
        // second.map was saved after the ogre and the archer were deleted.
        Assert.Single(Map(dir, "second"), l => l.StartsWith("e|")); // the rat alone left
        // The deleted player start leaves no actor line.
        Assert.Empty(map.Where(l => l.StartsWith("a|")));
        var rat = Assert.Single(map, l => l.StartsWith("e|3|")).Split('|'); // e|tid|uid|rot|x|y|z|dif|param
        Assert.Equal(((int)Difficulty.Medium).ToString(), rat[7]); // placed as Easy, one step up
        // Rotation 1 after one Shift+E turn.
        Assert.Equal("1", rat[3]);
        Assert.True(int.Parse(rat[4]) >= 200, "dragged two tiles along x: " + rat[4]);
    }

    [Fact]
    public void TheToolbarValidatesHelpsSwitchesThemeCameraAndLayers()
    {
        // F1 to the free-roam camera and back; Validate and Help answer in the message box; two layers up, one down, a wall
        // there, its tile marked (V) and moved to the pointer (Shift+P); Alt+Up shifts every layer up one, twice (the wall to the
        // top layer), Alt+Down down one, the top layer too; the second layer marker hides layer 5.
        string text = Edit("key F1\nwait 0.2\nkey F1\nwait 0.2\nclick Button Validate\nwait 0.5\nshow\nkey Escape\nwait 0.5\n" +
            "click Button Help\nwait 0.5\nshow\nclick No\nwait 0.5\nclick Button Theme\nclick Button Clean Mode\n" +
            "click Layer Up\nclick Layer Up\nclick Layer Down\nkey Alpha2\nmouse 1100 700\nkey Mouse0\nwait 0.5\n" +
            "down V\nkey Mouse0\nup V\nmouse 900 700\nwait 0.1\ndown LeftShift\nkey P\nup LeftShift\n" +
            "down LeftAlt\nkey UpArrow\nkey UpArrow\nkey DownArrow\nup LeftAlt\nclick Toggle#2\nwait 0.2\n" + SaveFirst, out string dir);

        Assert.Contains("[text] Label Title: Player start missing", text);
        Assert.Contains("[text] Label Title: Visit Level Editor Guides?", text);
        // The Theme button stores its choice in PlayerPrefs; Clean Mode sets the shader global.
        Assert.Equal(1, PlayerPrefs.GetInt("editortheme", 0));
        Assert.Equal(1, Shader.GetGlobalInt("_CleanRender"));
        var wall = Assert.Single(Map(dir), l => l.StartsWith("t|5|0|")).Split('|'); // a wall (type 0) placed on layer 4, shifted to 6 and back to 5
        Assert.Equal(("0", "1"), (wall[4], wall[6])); // moved from (2, 0)
        var layers = UnityEngine.Object.FindObjectOfType<LevelEditor>().transform.Find("- Layers -");
        // Toggle#2 hid layer 5 while layer 4 stays shown.
        Assert.False(layers.Find("- Layer 5 -/- Walls 5 -").gameObject.activeSelf);
        Assert.True(layers.Find("- Layer 4 -/- Walls 4 -").gameObject.activeSelf);
    }

    [Fact]
    public void BlocksArePaintedWithAChosenTileAndFencesFilledAndErasedInAnArea()
    {
        // Walls mode: a wall, a floor, a ceiling; V held over 4×4 tiles fills them with fences, Shift+V over the inner 2×2 erases those.
        // Texturing (3): the tenth tile of the browser; Shift+click paints the wall's four sides, a click the floor and the ceiling.
        string text = Edit("key Alpha2\nwait 0.5\nmouse 1100 700\nkey Mouse0\nclick Block floor\nmouse 1000 700\nkey Mouse0\n" +
            "click Block fence\nmouse 900 600\nwait 0.1\ndown V\nmouse 1100 600\nmouse 1300 600\nwait 0.1\nkey Mouse0\nup V\n" +
            "mouse 1000 600\nwait 0.1\ndown LeftShift\ndown V\nmouse 1200 600\nwait 0.1\nkey Mouse0\nup V\nup LeftShift\n" +
            "click Block ceiling\nmouse 900 700\nkey Mouse0\nwait 0.5\nkey Alpha3\nwait 0.5\nkey Tab\nwait 0.5\nclick Tile Selector(Clone)#10\n" +
            "key Tab\nwait 0.5\nmouse 1100 660\nwait 0.1\ndown LeftShift\nkey Mouse0\nup LeftShift\nmouse 1000 701\nwait 0.1\nkey Mouse0\n" +
            "mouse 900 750\nwait 0.1\nkey Mouse0\nwait 0.5\n" + SaveFirst, out string dir);

        var blocks = Map(dir).Where(l => l.StartsWith("t|3|")).Select(l => l.Split('|')).ToList(); // t|layer|type|param|x|y|z|rot|tiles
        string Tiles(GameWall.Type type) => Assert.Single(blocks, b => b[2] == ((int)type).ToString())[8];
        // The tenth tile of the browser is 9 counted from zero. The wall's four sides after the
        // leading 6 all read 9; the floor and the ceiling each have one 9.
        Assert.StartsWith("6*9*9*9*9*", Tiles(GameWall.Type.wall));
        Assert.StartsWith("6*9*", Tiles(GameWall.Type.floor));
        Assert.StartsWith("6*9*", Tiles(GameWall.Type.ceiling));
        // Each fence's (x, z): 16 filled, the inner 4 erased, 12 left.
        var fences = blocks.Where(b => b[2] == ((int)GameWall.Type.fence).ToString()).Select(b => (int.Parse(b[4]), int.Parse(b[6]))).ToList();
        Assert.Equal(12, fences.Count); // the 4×4 ring left
        Assert.DoesNotContain((1, 0), fences);
    }

    [Fact]
    public void TheMapOrderSetInTheAdventureSettingsIsTheOrderCustomAdventuresPlays()
    {
        // first, second in play and third unused; in the settings second moves up (its entry's menu: Up), saved; from the main
        // menu Custom Adventures plays second first. The description keeps its one line.
        string text = Edit("click Button Adventure\nwait 1\nclick second.map\nclick Up\nclick Save Adventure\nwait 0.5\nkey Escape\nwait 1\n" +
            "key Escape\nwait 1\nclick Yes\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\n" +
            "click Normal\nwait 8\nshow\n", out string dir, data =>
        {
            // Three copies of E1L1. second gets its own title, so the level that opens first can
            // be told apart.
            string quest = Path.Combine(data, "UserContent", "Quest"), map = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Maps", "E1L1.txt"));
            File.WriteAllText(Path.Combine(quest, "first.map"), map);
            File.WriteAllText(Path.Combine(quest, "second.map"), map.Replace("The Outer Ward|", "Second Hall|"));
            File.WriteAllText(Path.Combine(quest, "third.map"), map);
            // third.map is left out of the map list.
            File.WriteAllText(Path.Combine(quest, "adventure.def"), "Quest:Tester:0:-1\nfirst.map:second.map\nA test adventure\n");
        }, "Game");

        // Only the map order changes; the header and the one-line description stay as written.
        Assert.Equal(new[] { "Quest:Tester:0:-1", "second.map:first.map", "A test adventure" }, File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "adventure.def")));
        // The last show is taken after the adventure has started.
        Assert.Contains("[text] labelMessage: • Second Hall •", text.Split("[scene] ")[^1]);
    }

    [Fact]
    public void ValidateWantsAnExitAndATriggerIsLinkedToItsTarget()
    {
        // Start only: Validate misses the exit. Two exits (X before placing the first: parameter 1) and a player trigger added:
        // Validate passes. Navigation: Ctrl+C over the first exit and Ctrl+V over the second copy its parameter (the second label
        // shows); X over the trigger steps its parameter; the trigger picked, a right click on an exit links them.
        string text = Edit("key Alpha5\nwait 0.5\nclick Player Start\nmouse 800 600\nkey Mouse0\nclick Button Validate\nwait 0.5\nshow\n" +
            "key Escape\nwait 0.5\nclick Level End\nkey X\nmouse 1000 600\nkey Mouse0\nkey X\nmouse 1200 600\nkey Mouse0\n" +
            "click Player Trigger\nmouse 900 500\nkey Mouse0\nwait 0.5\nkey Alpha1\nwait 0.5\nclick Button Validate\nwait 0.5\nshow\n" +
            "mouse 1000 601\nwait 0.1\ndown LeftControl\nkey C\nmouse 1200 601\nwait 0.1\nkey V\nup LeftControl\n" +
            "mouse 900 501\nwait 0.1\nkey X\nkey Mouse0\nmouse 1000 601\nwait 0.1\nkey Mouse1\nwait 0.3\n" + SaveFirst, out string dir);

        Assert.Contains("[text] Label Title: Level Exit missing", text);
        Assert.Contains("[text] Label Screen Message: No errors found, well done!", text);
        var exits = UnityEngine.Object.FindObjectsOfType<EditorActor>().Where(a => a.info.type == ActorType.levelEnd && a.UniqueId != null).ToList();
        Assert.Equal(2, exits.Count);
        Assert.All(exits, e => Assert.True(e.transform.Find("Label 2").gameObject.activeSelf));
        var map = Map(dir);
        // Both exits carry parameter 1: the first from X before placing, the second copied with
        // Ctrl+C and Ctrl+V.
        Assert.All(map.Where(l => l.StartsWith("a|18|")), l => Assert.Equal("1", l.Split('|')[8]));
        var trigger = Assert.Single(map, l => l.StartsWith("a|2|")).Split('|');
        // X over the trigger stepped its parameter to 1.
        Assert.Equal("1", trigger[8]);
        Assert.Matches(@"^2\*0[BC]\*-100$", trigger[7]); // tgs: the exit's id, then the end of the actor targets
    }

    [Fact]
    public void CtrlTTestPlaysFromThePointer()
    {
        // the objects panel (5) lists every actor of the bank
        string text = Edit("key Alpha5\nwait 0.5\nshow\nclick Player Start\nmouse 800 600\nkey Mouse0\nwait 0.5\n" + SaveFirst +
            "mouse 1000 600\nwait 0.1\ndown LeftControl\nkey T\nup LeftControl\nwait 5\n", out _, endScene: "Game");

        var bank = Resources.Load<EntitiesBank>("Entities Bank");
        // Every available actor that is not dev-only is listed by its display name.
        Assert.All(bank.actors.Where(a => a.available && !a.devOnly), a => Assert.Contains("[text] labelName: " + a.DisplayName + "\n", text));

        var player = Level.GetPlayer(0).transform.position;
        // Precision 1 means equal to one decimal place; only x and z are compared.
        Assert.Equal(LiveData.editorTestPosition.x, player.x, 1);
        Assert.Equal(LiveData.editorTestPosition.z, player.z, 1);
        // Ctrl+T set a position other than Vector3.down.
        Assert.NotEqual(Vector3.down, LiveData.editorTestPosition);
    }

    [Fact]
    public void TheContextPagesSetAMessageAnAmbientACombinationAndLootThatTheMapKeeps()
    {
        // A message, an ambient trigger, a combination and two switches; in navigation Tab over each opens its page: the message
        // typed, the ambient Fog with its sound off, the combination (linked to both switches) solved by the second switch; a
        // chest (decor, 4) gets a health potion and gold coins on its loot page.
        Edit("key Alpha5\nwait 0.5\nclick Message\nmouse 1000 600\nkey Mouse0\nclick Ambient Trigger\nmouse 1200 600\nkey Mouse0\n" +
            "click Combination\nmouse 800 600\nkey Mouse0\nclick Trigger Switch\nmouse 800 500\nkey Mouse0\nmouse 900 500\nkey Mouse0\nwait 0.5\n" +
            "key Alpha1\nwait 0.5\nmouse 1000 601\nwait 0.1\nkey Tab\nwait 0.5\nclick Input Message\ntype Hello there\nclick Save Message\nwait 0.5\n" +
            "mouse 1200 601\nwait 0.1\nkey Tab\nwait 0.5\nclick Toggle Ambient Sound\nclick Fog\nkey Escape\nwait 0.5\n" +
            "mouse 800 601\nwait 0.1\nkey Mouse0\nmouse 800 501\nwait 0.1\nkey Mouse1\nmouse 900 501\nwait 0.1\nkey Mouse1\n" +
            "mouse 700 700\nwait 0.1\nkey Mouse0\nmouse 800 601\nwait 0.1\nkey Tab\nwait 0.5\nclick Toggle Switch 2\nclick Save Combination\nwait 0.5\n" +
            "key Alpha4\nwait 0.5\nclick Chest\nmouse 1000 800\nkey Mouse0\nkey Alpha1\nwait 0.5\nmouse 1000 801\nwait 0.1\nkey Tab\nwait 0.5\n" +
            "click Health Potion\nclick Gold Coins\nkey Escape\nwait 0.5\n" + SaveFirst, out string dir);

        var map = Map(dir); // a|tid|uid|rot|x|y|z|tgs|p1|p2|p3|val|d
        Assert.Equal("Hello there", Assert.Single(map, l => l.StartsWith("a|37|")).Split('|')[11]);
        Assert.Equal("3>1>0", Assert.Single(map, l => l.StartsWith("a|74|")).Split('|')[11]); // ambient 3 (Fog) > weather on > sound off
        // One character per switch; only the second, the one turned on the page, is 1.
        Assert.Equal("01000000", Assert.Single(map, l => l.StartsWith("a|41|")).Split('|')[11]);
        string chest = Assert.Single(map, l => l.StartsWith("d|3|")).Split('|')[2];
        Assert.Equal($"c|{chest}|2*1*2|", Assert.Single(map, l => l.StartsWith("c|"))); // the chest's id, two items: pickups 1 and 2
    }

    [Fact]
    public void ASwitchLinkedToADoorInTheEditorOpensItInTestPlay()
    {
        // A floor with the player start at (0, -3) facing +z; a door, and a switch turned to face the start (Shift+E twice)
        // two tiles ahead; the switch picked, a right click on the door links them; saved, test-played, pulled from the tile before.
        string text = Edit("click Button Open\nwait 1\nclick room\nclick Load\nwait 1\nkey Alpha5\nwait 0.5\nclick Door\nmouse 1150 750\nkey Mouse0\n" +
            "click Trigger Switch\ndown LeftShift\nkey E\nkey E\nup LeftShift\nmouse 815 675\nkey Mouse0\nwait 0.5\nkey Alpha1\nwait 0.5\n" +
            "mouse 815 676\nwait 0.1\nkey Mouse0\nmouse 1150 751\nwait 0.1\nkey Mouse1\nwait 0.3\nclick Button Save\nwait 1\nclick Button Test\nwait 5\n" +
            "key BackQuote\ntype /player move 0 -2\nkey BackQuote\nwait 0.5\nshow\nkey E\nwait 2\n", out string dir, data =>
        {
            // An 11×11 floor with no walls; the start at z -300 is tile -3.
            var map = new System.Text.StringBuilder("w\nTest Room|x|Tester|0|1|0|0|0|180|0|0|2|\n");
            for (int x = -5; x <= 5; x++)
                for (int z = -5; z <= 5; z++) map.Append($"t|3|3|0|{x}|0|{z}|0||\n");
            File.WriteAllText(Path.Combine(data, "UserContent", "Quest", "room.map"), map + "a|1|start|0|0|0|-300||0|0|0||0|\n");
        }, "Game");

        var map = Map(dir, "room");
        string door = Assert.Single(map, l => l.StartsWith("a|19|")).Split('|')[2];
        // The switch's targets link it to the door in the same 2*id*-100 form as a trigger's.
        Assert.Equal("2*" + door + "*-100", Assert.Single(map, l => l.StartsWith("a|26|")).Split('|')[7]);
        Assert.Contains("[text] labelActionName: Pull", text.Split("[scene] ")[^1]);
        // state is private and is read by reflection. Two seconds after E, the door may still be
        // opening.
        var state = typeof(Door).GetField("state", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<Door>());
        Assert.Contains(state.ToString(), new[] { "opening", "opened" });
    }
}
