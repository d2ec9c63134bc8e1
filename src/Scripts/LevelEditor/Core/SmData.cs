/*
 * Serializes a whole map body to and from the line-per-record text format. WriteToFile normalizes
 * null lists with Check, then writes tiles layer by layer, followed by decorations, containers,
 * pickups, actors and enemies, reusing one SaveHelper that is cleared per line.
 * GenerateFromFileStream discards the current contents and rebuilds every list from the lines
 * starting at firstLine, handing each line to the reader of its tag's record type. The static
 * helpers escape strings and encode lists so that field and list separators never appear inside a
 * value.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace LevelEditorDefines
{
    // Map body with string unique ids (mapFormat > 0). In a text map (first line "w", second line the MapHeader)
    // every following line holds one record: its tag, then its fields, each followed by '|' (GameUtil.SaveHelper):
    //   t|layer|type|shade|x|y|z|rot|sides|             wall tile (tile position, layer 0 - 6)
    //   d|tid|uid|rot|x|y|z|p|                         decoration (position * 100)
    //   c|decorUid|cids|                               container contents
    //   l|tid|uid|x|y|z|dif|                           pickup
    //   a|tid|uid|rot|x|y|z|tgs|p1|p2|p3|val|d|        actor
    //   e|tid|uid|rot|x|y|z|dif|param|                 enemy
    // Lists are "count*item*item" (empty field = null list); in strings '\' '|' '*' and line breaks are escaped, "\0" = null.
    [System.Serializable]
    public class SmData {

        public List<SaveWallData>[] tiles = new List<SaveWallData>[Defines.LAYERS]; //0 = background, 1 = floors, 2 = walls, 3 = covers, 4 = ceilings, 5 = tfloors, 6 = tceilings

        public List<SmDecor> decor = new List<SmDecor>();

        public List<SmLoot> pickups = new List<SmLoot>();

        public List<SmActor> actors = new List<SmActor>();

        public List<SmEnemy> enemies = new List<SmEnemy>();

        public List<SmContainer> containers = new List<SmContainer>();

        /// <summary>
        /// Replaces any null list with an empty one and fills missing layer lists, so the writing
        /// and parsing code can iterate without null checks; an existing tiles array keeps its
        /// length even if it differs from Defines.LAYERS.
        /// </summary>
        public void Check() {
            if (this.tiles == null)
            {
                this.tiles = new List<SaveWallData>[Defines.LAYERS];
            }
            for (int i = 0; i < this.tiles.Length; i++)
            {
                if (this.tiles[i] == null)
                {
                    this.tiles[i] = new List<SaveWallData>();
                }
            }
            if (this.decor == null)
            {
                this.decor = new List<SmDecor>();
            }
            if (this.pickups == null)
            {
                this.pickups = new List<SmLoot>();
            }
            if (this.actors == null)
            {
                this.actors = new List<SmActor>();
            }
            if (this.enemies == null)
            {
                this.enemies = new List<SmEnemy>();
            }
            if (this.containers == null)
            {
                this.containers = new List<SmContainer>();
            }
        }

        public void WriteToFile(StreamWriter writer) {
            GameUtil.SaveHelper saveHelper = new GameUtil.SaveHelper();
            // Needed before the loops: a null layer or list would throw while iterating.
            Check();

            // The layer index is written into each tile line because a tile carries no layer of
            // its own.
            for (int layer = 0; layer < tiles.Length; layer++) {
                foreach (SaveWallData tile in tiles[layer]) {
                    saveHelper.Clear();
                    tile.ToSaveString(saveHelper, layer);
                    writer.WriteLine(saveHelper.Value);
                }
            }

            // Decoration lines come before container lines, but reading does not rely on that
            // order: each line is parsed on its own.
            foreach (SmDecor item in decor) {
                saveHelper.Clear();
                item.ToSaveString(saveHelper);
                writer.WriteLine(saveHelper.Value);
            }

            foreach (SmContainer item in containers) {
                saveHelper.Clear();
                item.ToSaveString(saveHelper);
                writer.WriteLine(saveHelper.Value);
            }

            foreach (SmLoot item in pickups) {
                saveHelper.Clear();
                item.ToSaveString(saveHelper);
                writer.WriteLine(saveHelper.Value);
            }

            foreach (SmActor item in actors) {
                saveHelper.Clear();
                item.ToSaveString(saveHelper);
                writer.WriteLine(saveHelper.Value);
            }

            foreach (SmEnemy item in enemies) {
                saveHelper.Clear();
                item.ToSaveString(saveHelper);
                writer.WriteLine(saveHelper.Value);
            }
        }

        public void GenerateFromFileStream(string[] lines, int firstLine) {
            GameUtil.SaveHelper saveHelper = new GameUtil.SaveHelper();

            // A fresh tiles array holds nulls until Check fills each layer with an empty list.
            tiles = new List<SaveWallData>[Defines.LAYERS];
            decor = new List<SmDecor>();
            pickups = new List<SmLoot>();
            actors = new List<SmActor>();
            enemies = new List<SmEnemy>();
            containers = new List<SmContainer>();
            Check();

            for (int i = firstLine; i < lines.Length; i++) {
                // Removes a '\r' that CRLF text leaves at line end, which would otherwise stick to
                // the last field, and skips blank lines.
                string line = lines[i].TrimEnd('\r');
                if (line.Length == 0) {
                    continue;
                }

                saveHelper.Clear();
                saveHelper.PrepareDataFromString(line);

                // Lines with any other tag are ignored.
                switch (saveHelper.data[0]) {
                    case "t":
                        // A layer left unset stays -1, so the line is dropped instead of indexing
                        // outside the array.
                        int layer = -1;
                        saveHelper.GetData_Int(1, ref layer);
                        if (layer >= 0 && layer < tiles.Length) {
                            // The constructed values are replaced by the fields FromSaveString
                            // reads from the line.
                            SaveWallData tile = new SaveWallData(0, 0, Vector3Int.zero, null, 0);
                            tile.FromSaveString(saveHelper);
                            tiles[layer].Add(tile);
                        }
                        break;
                    case "d":
                        SmDecor decorItem = new SmDecor(0, null, 0, Vector3.zero, 0);
                        decorItem.FromSaveString(saveHelper);
                        decor.Add(decorItem);
                        break;
                    case "c":
                        SmContainer container = new SmContainer(null);
                        container.FromSaveString(saveHelper);
                        containers.Add(container);
                        break;
                    case "l":
                        SmLoot loot = new SmLoot(0, null, Vector3.zero, 0);
                        loot.FromSaveString(saveHelper);
                        pickups.Add(loot);
                        break;
                    case "a":
                        SmActor actor = new SmActor(0, null, 0, Vector3.zero, null, 0, 0, 0, null, 0);
                        actor.FromSaveString(saveHelper);
                        actors.Add(actor);
                        break;
                    case "e":
                        SmEnemy enemy = new SmEnemy(0, 0, Vector3.zero, null, 0);
                        enemy.FromSaveString(saveHelper);
                        enemies.Add(enemy);
                        break;
                }
            }
        }

        #region Field Encoding
        /// <summary>
        /// A field the helper leaves unset stays empty, which the list decoders treat as a null
        /// list.
        /// </summary>
        internal static string GetField(GameUtil.SaveHelper saveHelper, int idx) {
            string value = "";
            saveHelper.GetData_String(idx, ref value);
            return value;
        }

        /// <summary>
        /// Every backslash is doubled, so the two characters \0 never come from a real string and
        /// can mark null. Example: "a|b*c" becomes "a\pb\sc".
        /// </summary>
        internal static string Escape(string value) {
            if (value == null) {
                return "\\0";
            }

            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '\\': sb.Append("\\\\"); break;
                    case '|': sb.Append("\\p"); break;
                    case '*': sb.Append("\\s"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        internal static string Unescape(string value) {
            // Only the exact marker means null; the three characters \\0 unescape to the text \0.
            if (value == "\\0") {
                return null;
            }

            StringBuilder sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++) {
                char c = value[i];
                // A backslash before any other character keeps that character, so \\ gives \; a
                // backslash as the last character is kept as it is.
                if (c == '\\' && i + 1 < value.Length) {
                    c = value[++i];
                    switch (c) {
                        case 'p': c = '|'; break;
                        case 's': c = '*'; break;
                        case 'n': c = '\n'; break;
                        case 'r': c = '\r'; break;
                    }
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        internal static string StringsToString(List<string> values) {
            if (values == null) {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            // The count comes first, then each item after a '*': ["a", null] gives "2*a*\0" and an
            // empty list gives "0".
            sb.Append(values.Count);
            foreach (string value in values) {
                sb.Append('*').Append(Escape(value));
            }
            return sb.ToString();
        }

        internal static List<string> StringsFromString(string value) {
            // Empty means a null list, matching what StringsToString writes for null.
            if (string.IsNullOrEmpty(value)) {
                return null;
            }

            // Splitting on '*' is sound because Escape turns every '*' inside an item into \s.
            string[] parts = value.Split('*');
            int count = 0;
            // An unparsable count leaves 0 and yields an empty list; the loop also stops when
            // fewer items than the count are present, and extra items are ignored.
            int.TryParse(parts[0], out count);
            List<string> values = new List<string>(count);
            for (int i = 1; i <= count && i < parts.Length; i++) {
                values.Add(Unescape(parts[i]));
            }
            return values;
        }

        internal static string IntsToString(List<int> values) {
            if (values == null) {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(values.Count);
            foreach (int value in values) {
                sb.Append('*').Append(value);
            }
            return sb.ToString();
        }

        internal static List<int> IntsFromString(string value) {
            // Reuses the string decoder; items that are not integers become 0.
            List<string> parts = StringsFromString(value);
            if (parts == null) {
                return null;
            }

            List<int> values = new List<int>(parts.Count);
            foreach (string part in parts) {
                int v = 0;
                int.TryParse(part, out v);
                values.Add(v);
            }
            return values;
        }
        #endregion
    }
}
