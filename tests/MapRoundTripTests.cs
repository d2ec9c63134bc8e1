/*
 * Builds a small level out of editor objects in memory and saves it through LevelEditor's private
 * _SaveMap. It then reads the file back with LevelLoader's map-reading coroutine and checks the
 * header, tiles, decor, containers, pickups, actors and enemies field by field. Private members
 * are reached through the Field, Set, Get and Call reflection helpers. Game's static defines are
 * swapped for a fresh GameDefines during the test and put back in the finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LevelEditorDefines;
using TMPro;
using UnityEngine;
using Xunit;

// A map saved by the editor's own save path comes back unchanged through LevelLoader's reading path.
public class MapRoundTripTests
{
    /// <summary>
    /// DeclaredOnly limits each lookup to one type's own members, which is why Field walks the base
    /// types itself; Static lets it reach static fields such as Game's defines.
    /// </summary>
    const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Tries the type, then each base type in turn, and returns the first match; throws
    /// MissingFieldException when no type in the chain declares the name.
    /// </summary>
    static FieldInfo Field(Type t, string name)
    {
        for (; t != null; t = t.BaseType) { var f = t.GetField(name, All); if (f != null) return f; }
        throw new MissingFieldException(name);
    }
    /// <summary>
    /// Both use the object's runtime type, so a field inherited from a base class is still found
    /// through Field's walk.
    /// </summary>
    static void Set(object o, string name, object v) => Field(o.GetType(), name).SetValue(o, v);
    static object Get(object o, string name) => Field(o.GetType(), name).GetValue(o);
    /// <summary>
    /// Unlike Field, this searches only methods declared on the runtime type itself, never
    /// inherited ones.
    /// </summary>
    static object Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, All).Invoke(o, args);

    /// <summary>
    /// The active state is set before AddComponent, so with active false the component lands on an
    /// inactive object and, by Unity's rules, does not get Awake yet.
    /// </summary>
    static T Make<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(active);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
    /// <summary>
    /// The saved tid values (12, 4, 50, 30, 31) are expected to be these uids.
    /// </summary>
    static T Info<T>(int uid) where T : EntityInfo { var info = ScriptableObject.CreateInstance<T>(); info.uid = uid; return info; }
    /// <summary>
    /// A selector with a single value; the header checks expect that number back, e.g. Bar(3) for
    /// music gives musicId 3.
    /// </summary>
    static EditorSelectorBar Bar(int value) { var bar = Make<EditorSelectorBar>("bar", null, false); bar.AddValue("v" + value, value); return bar; }
    static TMP_InputField Input(string text) { var field = Make<TMP_InputField>("input", null, false); field.text = text; return field; }

    /// <summary>
    /// SetParent with false leaves the block at zero local offset, so it stands where the holder
    /// is, at (x, y, z), turned rot quarter turns about Y. The shade goes into the private
    /// shadeValue field.
    /// </summary>
    static void Block(List<GameWall> list, GameWall.Type type, int x, int y, int z, int rot, int shade, int side, int top)
    {
        var holder = new GameObject("holder").transform;
        holder.localPosition = new Vector3(x, y, z);
        holder.localRotation = Quaternion.Euler(0f, rot * 90f, 0f);
        var wall = Make<GameWall>("block", holder);
        wall.type = type;
        wall.SetTileId(side, top);
        Set(wall, "shadeValue", shade);
        list.Add(wall);
    }

    /// <summary>
    /// The shade is expected in parameter, and sides as six ids, the side id four times then the
    /// top id twice: side 9, top 7 gives 9, 9, 9, 9, 7, 7.
    /// </summary>
    static void AssertTile(SaveWallData t, GameWall.Type type, int shade, int x, int y, int z, int rot, int side, int top)
    {
        Assert.Equal(((int)type, shade, x, y, z, (byte)rot), (t.type, t.parameter, t.pos.x, t.pos.y, t.pos.z, t.rot));
        Assert.Equal(new[] { side, side, side, side, top, top }, t.sides);
    }

    [Fact]
    public void EditorSavedMapIsReadBackByTheLevelLoader()
    {
        PlayerLoopRunner.Reset();
        // A GUID-named temp folder becomes this run's persistent data path.
        string dir = Path.Combine(Path.GetTempPath(), "wiz-maprt-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        // Game.defines is static, so the old value is kept for the finally block; the replacement
        // gets only its light and Perlin noise textures.
        FieldInfo definesField = Field(typeof(Game), "defines");
        object oldDefines = definesField.GetValue(null);
        var defines = ScriptableObject.CreateInstance<GameDefines>();
        defines.lightTexture = new Texture2D(8, 8);
        defines.perlinNoiseTexture = new Texture2D(8, 8);
        definesField.SetValue(null, defines);
        // Mixes a pipe, asterisks, backslashes, a newline and a CR/LF pair; the first actor's text
        // must come back exactly as written.
        const string message = "Open|the *gate*\nback\\slash\r\n\\0 end";
        try
        {
            // The editor, its settings window and its UI, none awake.
            var editor = Make<LevelEditor>("editor", null, false);
            Set(editor, "instance", editor);
            editor.lineConnection = Make<EditorLineConnector>("line").gameObject;
            editor.nodeLineConnectors = new GameObject("lines").transform;
            editor.editorUI = Make<EditorUI>("ui", null, false);
            editor.editorUI.labelScreenMessage = Make<TextMeshProUGUI>("msg", new GameObject("panel").transform);
            var settings = editor.levelSettings = Make<EditorLevelSettings>("settings", null, false);
            Set(settings, "labelLevelName", Input("Round Trip"));
            Set(settings, "labelAuthor", Input("Tester"));
            Set(settings, "labelDescription", Input("A small map"));
            Set(settings, "labelParTime", Input("95"));
            Set(settings, "labelAmbient", Make<TextMeshProUGUI>("amb", null, false));
            Set(settings, "selectorMusic", Bar(3));
            Set(settings, "selectorSkybox", Bar(2));
            Set(settings, "selectorWeather", Bar(4));
            Set(settings, "selectorAmbientSound", Bar(6));
            Set(settings, "selectorLevelType", Bar(1));
            Set(settings, "selectorLevelSubType", Bar(1));
            var ambient = ScriptableObject.CreateInstance<AmbientData>();
            ambient.id = 5;
            // Selecting an ambient with id 5 is what makes the header's ambientId 5.
            settings.OnAmbientSelected(ambient);

            // Blocks on two layers.
            var layers = Enumerable.Range(0, 7).Select(i => new LevelEditor.LevelLayer { index = i }).ToList();
            // Only layers 3 and 4 of the seven get blocks, two each, matching the expected counts
            // 0, 0, 0, 2, 2, 0, 0.
            Block(layers[3].walls, GameWall.Type.wall, 4, 0, 5, 1, 2, 9, 7);
            Block(layers[3].floors, GameWall.Type.floorHalf, 4, 0, 6, 3, 0, 12, 12);
            Block(layers[4].water, GameWall.Type.water, 2, 1, 2, 0, 4, 20, 21);
            Block(layers[4].fences, GameWall.Type.fenceCorner, 3, 1, 2, 2, 1, 30, 31);

            // A decor holding a container, a pickup, two actors (the first targets the second and the enemy), an enemy.
            var decor = Make<EditorDecor>("decor");
            decor.info = Info<DecorInfo>(12);
            decor.SetUniqueId("D1");
            decor.maxRotationSteps = 8;
            decor.SetRotation(5);
            decor.SetParam(3);
            // Positions come back in hundredths: 1.25, 0.5 and -3.75 become 125, 50 and -375.
            decor.transform.position = new Vector3(1.25f, 0.5f, -3.75f);
            decor.container = decor.gameObject.AddComponent<Container>();
            // The container is expected listed under the decor's uid D1, with item ids 4 and 9 in
            // this order.
            decor.container.items = new List<PickupInfo> { Info<PickupInfo>(4), Info<PickupInfo>(9) };

            var pickup = Make<EditorPickup>("pickup");
            pickup.info = Info<PickupInfo>(4);
            pickup.SetUniqueId("P1");
            pickup.transform.position = new Vector3(2.5f, 0f, 2.5f);
            pickup.labelDifficulty = Make<TextMeshPro>("label", pickup.transform);
            pickup.SetDifficulty(Difficulty.Hard);

            var enemy = Make<EditorEnemy>("enemy");
            enemy.info = Info<CreatureInfo>(50);
            enemy.SetUniqueId("E1");
            enemy.maxRotationSteps = 8;
            enemy.SetRotation(7);
            enemy.transform.position = new Vector3(10.25f, 0.5f, -2f);
            enemy.parameterRange = new RangeInt(0, 2);
            enemy.SetParameter(2);
            enemy.labelDifficulty = Make<TextMeshPro>("label", enemy.transform);
            enemy.SetDifficulty(Difficulty.Medium);

            var target = Make<EditorActor>("target");
            target.info = Info<ActorInfo>(31);
            target.SetUniqueId("A2");
            target.transform.position = new Vector3(7f, 0f, 1f);

            var actor = Make<EditorActor>("actor");
            actor.info = Info<ActorInfo>(30);
            actor.SetUniqueId("A1");
            actor.maxRotationSteps = 4;
            actor.SetRotation(3);
            actor.transform.position = new Vector3(6.5f, 0f, 1.5f);
            actor.parameterRange = new RangeInt(0, 5);
            actor.SetParameter1(4);
            actor.SetParameter2(-7);
            actor.SetParameter3(12);
            Call(actor, "SetTextValue", message);
            actor.SetDifficulty(Difficulty.Nightmare);
            // Two SetTarget calls; the saved list is expected as A2, -100, E1, while the target
            // actor saves no list at all (tgs null).
            actor.SetTarget(target);
            actor.SetTarget(enemy);

            Set(editor, "levelLayers", layers);
            Set(editor, "listDecor", new List<EditorDecor> { decor });
            Set(editor, "listPickups", new List<EditorPickup> { pickup });
            // A1 is first here and is expected first among the loaded actors.
            Set(editor, "listActors", new List<EditorActor> { actor, target });
            Set(editor, "listEnemies", new List<EditorEnemy> { enemy });

            string path = Path.Combine(dir, "roundtrip.map");
            Assert.True((bool)Call(editor, "_SaveMap", path));
            Assert.Equal("Map succesfully saved!", editor.editorUI.labelScreenMessage.text);

            // The loader's reading step, run to its end.
            var loader = Make<LevelLoader>("loader", null, false);
            LocalNavMeshBuilder.Instance = Make<LocalNavMeshBuilder>("nav", null, false);
            // The header is static; clearing it means the checked header can only come from this
            // load.
            LevelLoader.header = null;
            var step = (IEnumerator)Call(loader, "LoadMap_Start", path, null);
            // The coroutine is run to its end on the spot with MoveNext, outside any scheduler, so
            // data and header are complete when read.
            while (step.MoveNext()) { }
            var data = (SmData)Get(loader, "data");
            MapHeader h = LevelLoader.header;

            Assert.Equal(("Round Trip", "A small map", "Tester"), (h.title, h.description, h.author));
            Assert.Equal((2, 3, 5, 4, 6, 95), (h.skyboxId, h.musicId, h.ambientId, h.weatherId, h.ambSnd, h.parTime));
            Assert.Equal(((byte)1, (byte)1, (byte)2), (h.levelType, h.levelSubType, h.mapFormat));

            Assert.Equal(new[] { 0, 0, 0, 2, 2, 0, 0 }, data.tiles.Select(l => l.Count));
            // Within a layer tiles come back floor before wall, and fence before water, not in the
            // order the blocks were added.
            AssertTile(data.tiles[3][0], GameWall.Type.floorHalf, 0, 4, 0, 6, 3, 12, 12);
            AssertTile(data.tiles[3][1], GameWall.Type.wall, 2, 4, 0, 5, 1, 9, 7);
            AssertTile(data.tiles[4][0], GameWall.Type.fenceCorner, 1, 3, 1, 2, 2, 30, 31);
            AssertTile(data.tiles[4][1], GameWall.Type.water, 4, 2, 1, 2, 0, 20, 21);

            var d = Assert.Single(data.decor);
            Assert.Equal((12, "D1", (byte)5, 125, 50, -375, (byte)3), (d.tid, d.uid, d.rot, d.pos.x, d.pos.y, d.pos.z, d.p));
            var c = Assert.Single(data.containers);
            Assert.Equal("D1", c.tid);
            Assert.Equal(new[] { 4, 9 }, c.cids);
            var l = Assert.Single(data.pickups);
            Assert.Equal((4, "P1", 250, 0, 250, 2), (l.tid, l.uid, l.pos.x, l.pos.y, l.pos.z, l.dif));

            Assert.Equal(2, data.actors.Count);
            var a = data.actors[0];
            Assert.Equal((30, "A1", (byte)3, 650, 0, 150), (a.tid, a.uid, a.rot, a.pos.x, a.pos.y, a.pos.z));
            Assert.Equal(new[] { "A2", "-100", "E1" }, a.tgs);
            Assert.Equal((4, -7, 12, message, (byte)Difficulty.Nightmare), (a.p1, a.p2, a.p3, a.val, a.d));
            var b = data.actors[1];
            Assert.Equal((31, "A2", (byte)0, 700, 0, 100), (b.tid, b.uid, b.rot, b.pos.x, b.pos.y, b.pos.z));
            Assert.Null(b.tgs);
            // An untouched actor is expected with rotation 0, zero parameters, an empty text and
            // difficulty 0.
            Assert.Equal((0, 0, 0, "", (byte)0), (b.p1, b.p2, b.p3, b.val, b.d));

            var e = Assert.Single(data.enemies);
            Assert.Equal((50, "E1", (byte)7, 1025, 50, -200), (e.tid, e.uid, e.rot, e.pos.x, e.pos.y, e.pos.z));
            Assert.Equal((1, 2), (e.dif, e.param));
        }
        finally
        {
            definesField.SetValue(null, oldDefines);
        }
    }
}
