using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

// Issue 15, world actors and decor: maps written here into an installed adventure and played from Custom Adventures.
public class WorldActorTests
{
    const string ToLevel = "wait 2\nkey Space\nwait 3\nclick Custom Adventures\nclick Play Adventure\nwait 0.5\nclick Level Entry(Clone)\nclick Normal\nwait 7\n";

    // A 9×9 floor walled round at ±5 (tiles), the player start at the centre facing +z, then the given records.
    static string Room(params string[] records)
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
    static string Play(string map, string script, out string dir)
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

    // One record of each placeable actor type (uid, type), as the editor would save it.
    static readonly string[] EveryActor = { "a|2|pt|0|100|0|100||0|0|0||0|", "a|3|let|0|200|0|100||0|0|0||0|", "a|18|exit|2|0|0|500||0|0|0||0|" };

    [Fact]
    public void AMapHoldingEveryActorOpensInTheEditor()
    {
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nclick Level Editor\nwait 3\nclick Open\nwait 1\nclick Button Open\nwait 1\nclick every\nclick Load\nwait 1\n",
            out _, data =>
            {
                string adventure = Path.Combine(data, "UserContent", "Quest");
                Directory.CreateDirectory(adventure);
                File.WriteAllText(Path.Combine(adventure, "adventure.def"), "Quest:Tester:0:-1\n \nA test adventure\n");
                File.WriteAllText(Path.Combine(adventure, "every.map"), "w\nEvery|x|Tester|0|1|0|0|0|180|0|0|2|\n" + string.Join("\n", EveryActor) + "\n");
            });

        Assert.DoesNotContain("Exception", text);
        Assert.Equal(EveryActor.Length, UnityEngine.Object.FindObjectsOfType<EditorActor>().Length);
    }
}
