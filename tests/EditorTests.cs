using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// Issue 7, "Level Editor": the editor's jobs played as a user does through the host's input script.
public class EditorTests
{
    // A fresh start of the game (its data folder holding the given adventures), boot to the main menu, then the script
    // after the menu's Level Editor button.
    static string RunInEditor(string script, out string dir, params string[] adventures)
    {
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\n" + script, out dir, data =>
        {
            foreach (var name in adventures)
            {
                Directory.CreateDirectory(Path.Combine(data, "UserContent", name));
                File.WriteAllText(Path.Combine(data, "UserContent", name, "adventure.def"), name + ":Tester:0:-1\n \nA test adventure\n");
            }
        });
        Assert.Equal("Level Editor", SceneManager.GetActiveScene().name);
        return text;
    }

    [Fact]
    public void EditorOpensOnTheAdventurePicker()
    {
        string text = RunInEditor("show\n", out _, "Quest");

        Assert.DoesNotContain("Exception", text);
        Assert.Contains("[text] Label: Create New Adventure", text);
        Assert.Contains("[text] labelName: Quest", text);
    }

    [Fact]
    public void CreatesANewAdventure()
    {
        string text = RunInEditor("click Create New Adventure\nclick Input Name\ntype My Quest\nclick Create\nwait 1\nshow\n", out string dir);

        string userContent = Path.Combine(dir, "UserContent");
        Assert.True(Directory.Exists(Path.Combine(userContent, "MyQuest")));
        Assert.Equal(new[] { "My Quest:Builder:0:-1", " ", " " }, File.ReadAllLines(Path.Combine(userContent, "MyQuest", "adventure.def")));
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void PlacesAWallSavesTheMapAndOpensItAgain()
    {
        string text = RunInEditor("click Open\nwait 1\nkey Alpha2\nmouse 1100 700\nkey Mouse0\nwait 0.5\nclick Button Save\nwait 1\n" +
            "click Input File Name\ntype first\nclick Save\nwait 1\nclick Button New\nwait 0.5\nclick Button Open\nwait 1\n" +
            "click first\nclick Load\nwait 1\nshow\n", out string dir, "Quest");

        Assert.DoesNotContain("Exception", text);
        string[] lines = File.ReadAllLines(Path.Combine(dir, "UserContent", "Quest", "first.map"));
        Assert.Equal("w", lines[0]);
        Assert.StartsWith("Unnamed||Builder|", lines[1]);
        var walls = lines.Where(l => l.StartsWith("t|3|")).ToList();
        Assert.Single(walls);
        var layers = (System.Collections.IList)typeof(LevelEditor).GetField("levelLayers", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(UnityEngine.Object.FindObjectOfType<LevelEditor>());
        var ground = (LevelEditor.LevelLayer)layers[3];
        Assert.Single(ground.walls);
    }
}
