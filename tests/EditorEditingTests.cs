using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue 17, Level Editor editing: placed objects, blocks and textures, layers, the toolbar, links, context pages, the adventure's map order.
public class EditorEditingTests
{
    // A fresh start with the adventure "Quest" (its data folder prepared), main menu → Level Editor → Open, then the script.
    static string Edit(string script, out string dir, Action<string> prepare = null)
    {
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\nclick Open\nwait 1\n" + script, out dir, data =>
        {
            Directory.CreateDirectory(Path.Combine(data, "UserContent", "Quest"));
            File.WriteAllText(Path.Combine(data, "UserContent", "Quest", "adventure.def"), "Quest:Tester:0:-1\n \nA test adventure\n");
            prepare?.Invoke(data);
        });
        Assert.Equal("Level Editor", SceneManager.GetActiveScene().name);
        Assert.DoesNotContain("Exception", text);
        return text;
    }

    static string[] Map(string dir, string name = "first") => File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", name + ".map"));

    static IList Layers() => (IList)typeof(LevelEditor).GetField("levelLayers", BindingFlags.Instance | BindingFlags.NonPublic)
        .GetValue(UnityEngine.Object.FindObjectOfType<LevelEditor>());

    const string SaveFirst = "click Button Save\nwait 1\nclick Input File Name\ntype first\nclick Save\nwait 1\n";

    [Fact]
    public void APlacedObjectIsSelectedGivenADifficultyAndDeleted()
    {
        // A rat and a player start; in navigation (1) Space steps the difficulty of the rat under the pointer; the start is picked and deleted.
        string text = Edit("key Alpha7\nwait 0.5\nclick Rat\nmouse 1000 600\nkey Mouse0\nkey Alpha5\nwait 0.5\nclick Player Start\n" +
            "mouse 800 600\nkey Mouse0\nwait 0.5\nkey Alpha1\nwait 0.5\nmouse 1000 601\nwait 0.1\nshow\nkey Space\n" +
            "mouse 800 601\nwait 0.1\nkey Mouse0\nkey Delete\nwait 0.5\n" + SaveFirst, out string dir);

        Assert.DoesNotContain("[text] Label ID: -1", text.Substring(text.IndexOf("[scene]"))); // the rat under the pointer shows its id
        var map = Map(dir);
        Assert.Empty(map.Where(l => l.StartsWith("a|")));
        var rat = Assert.Single(map, l => l.StartsWith("e|3|")).Split('|');
        Assert.Equal(((int)Difficulty.Medium).ToString(), rat[7]); // placed as Easy, one step up
    }

    [Fact]
    public void TheToolbarValidatesHelpsSwitchesThemeCameraAndLayers()
    {
        // F1 to the free-roam camera and back; Validate and Help answer in the message box; two layers up, one down, a wall there.
        string text = Edit("key F1\nwait 0.2\nkey F1\nwait 0.2\nclick Button Validate\nwait 0.5\nshow\nkey Escape\nwait 0.5\n" +
            "click Button Help\nwait 0.5\nshow\nclick No\nwait 0.5\nclick Button Theme\nclick Button Clean Mode\n" +
            "click Layer Up\nclick Layer Up\nclick Layer Down\nkey Alpha2\nmouse 1100 700\nkey Mouse0\nwait 0.5\n" + SaveFirst, out string dir);

        Assert.Contains("[text] Label Title: Player start missing", text);
        Assert.Contains("[text] Label Title: Visit Level Editor Guides?", text);
        Assert.Equal(1, PlayerPrefs.GetInt("editortheme", 0));
        Assert.Equal(1, Shader.GetGlobalInt("_CleanRender"));
        Assert.Single(Map(dir), l => l.StartsWith("t|4|0|")); // a wall (type 0) on layer 4, one above the ground
    }

    [Fact]
    public void TheBlockBarPlacesFloorCeilingAndFence()
    {
        string text = Edit("key Alpha2\nwait 0.5\nclick Block floor\nmouse 1000 700\nkey Mouse0\nclick Block ceiling\nmouse 900 700\nkey Mouse0\n" +
            "click Block fence\nmouse 800 700\nkey Mouse0\nwait 0.5\n" + SaveFirst, out string dir);

        var types = Map(dir).Where(l => l.StartsWith("t|3|")).Select(l => (GameWall.Type)int.Parse(l.Split('|')[2])).OrderBy(t => t);
        Assert.Equal(new[] { GameWall.Type.fence, GameWall.Type.floor, GameWall.Type.ceiling }, types);
    }

    [Fact]
    public void AdventureSettingsKeepThePlayingOrderAndTheDescription()
    {
        // Three maps, two of them in play (b then a); saving the settings keeps that line and the description as they were.
        Edit("click Button Adventure\nwait 1\nclick Save Adventure\nwait 0.5\n", out string dir, data =>
        {
            foreach (var name in new[] { "a", "b", "c" }) File.WriteAllText(Path.Combine(data, "UserContent", "Quest", name + ".map"), "");
            File.WriteAllText(Path.Combine(data, "UserContent", "Quest", "adventure.def"), "Quest:Tester:0:-1\nb.map:a.map\nA test adventure\n");
        });

        Assert.Equal(new[] { "Quest:Tester:0:-1", "b.map:a.map", "A test adventure" }, File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "adventure.def")));
    }

    [Fact]
    public void ValidateWantsAnExitAndATriggerIsLinkedToItsTarget()
    {
        // Start only: Validate misses the exit. Two exits placed with parameter 1 (X before placing; the second gets it from the
        // pointer, and shows its second label) and a player trigger: Validate passes; X over the trigger steps its parameter;
        // the trigger picked, a right click on an exit links them.
        string text = Edit("key Alpha5\nwait 0.5\nclick Player Start\nmouse 800 600\nkey Mouse0\nclick Button Validate\nwait 0.5\nshow\n" +
            "key Escape\nwait 0.5\nclick Level End\nkey X\nmouse 1000 600\nkey Mouse0\nmouse 1200 600\nkey Mouse0\n" +
            "click Player Trigger\nmouse 900 500\nkey Mouse0\nwait 0.5\nkey Alpha1\nwait 0.5\nclick Button Validate\nwait 0.5\nshow\n" +
            "mouse 900 501\nwait 0.1\nkey X\nkey Mouse0\nmouse 1000 601\nwait 0.1\nkey Mouse1\nwait 0.3\n" + SaveFirst, out string dir);

        Assert.Contains("[text] Label Title: Level Exit missing", text);
        Assert.Contains("[text] Label Screen Message: No errors found, well done!", text);
        var exits = UnityEngine.Object.FindObjectsOfType<EditorActor>().Where(a => a.info.type == ActorType.levelEnd && a.transform.parent != null
            && a.transform.parent.name == "Decor").ToList();
        Assert.Equal(2, exits.Count);
        Assert.All(exits, e => Assert.True(e.transform.Find("Label 2").gameObject.activeSelf));
        var map = Map(dir);
        Assert.All(map.Where(l => l.StartsWith("a|18|")), l => Assert.Equal("1", l.Split('|')[8]));
        var trigger = Assert.Single(map, l => l.StartsWith("a|2|")).Split('|');
        Assert.Equal("1", trigger[8]);
        Assert.Matches(@"^2\*0[BC]\*-100$", trigger[7]); // tgs: the exit's id, then the end of the actor targets
    }
}
