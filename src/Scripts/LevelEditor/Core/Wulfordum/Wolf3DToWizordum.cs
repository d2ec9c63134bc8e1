/*
 * Loads Wolfenstein 3D maps into per-level cell grids. LoadGameMaps must run first: it finds
 * MAPHEAD beside the given GAMEMAPS file and keeps the GAMEMAPS bytes, the RLEW tag and the level
 * headers in static fields that later calls share. GetLevelHeaders lists the levels found.
 * GetLevelData unpacks one level's wall and object planes through ReadPlane, then maps each cell's
 * codes through WizordumUtilData.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Wulfordum
{
    // Reads Wolfenstein 3D maps: MAPHEAD (RLEW tag, 100 map offsets) beside GAMEMAPS (per map a header with
    // 3 plane offsets and lengths, width, height and name; each plane Carmack- then RLEW-compressed).
    public static class Wolf3DToWizordum {

        public class LevelHeader {
            public int index;
            public string name;
            public int width;
            public int height;
            /// <summary>
            /// Three planes are described, but GetLevelData only reads planes 0 and 1.
            /// </summary>
            public int[] planeStart = new int[3];
            public int[] planeLength = new int[3];
        }

        public struct CellData {
            public WallData wall;
            public EntityData entity;

            public struct WallData {
                public int ID; // wall code 1 - 89, 0 = none
                public DoorType DoorType;
            }

            public struct EntityData {
                public int ID; // object code
                public WizordumEntity EntityType;
                public float Rotation; // degrees
            }
        }

        const byte NEAR_TAG = 0xA7;
        const byte FAR_TAG = 0xA8;

        /// <summary>
        /// Shared by all methods. Each LoadGameMaps call clears and replaces it, so a level index
        /// from an earlier load refers to the new files afterwards.
        /// </summary>
        static byte[] gameMaps;
        static ushort rlewTag;
        static List<LevelHeader> levels = new List<LevelHeader>();

        public static bool LoadGameMaps(string path) {
            levels.Clear();
            gameMaps = null;
            try {
                string dir = Path.GetDirectoryName(Path.GetFullPath(path));
                // The header file must have the same extension as the maps file, so GAMEMAPS.WL6
                // looks for MAPHEAD.WL6, in any letter case.
                string mapHeadPath = FindFile(dir, "MAPHEAD" + Path.GetExtension(path));
                if (mapHeadPath == null || !File.Exists(path)) {
                    return false;
                }

                byte[] mapHead = File.ReadAllBytes(mapHeadPath);
                gameMaps = File.ReadAllBytes(path);
                // MAPHEAD begins with the two-byte RLEW tag, followed by four-byte level offsets
                // from byte 2 on.
                rlewTag = BitConverter.ToUInt16(mapHead, 0);

                // The length check ends the loop early on a short MAPHEAD. Reading all 100 offsets
                // needs 2 + 99 * 4 + 4 = 402 bytes.
                for (int i = 0; i < 100 && 2 + i * 4 + 4 <= mapHead.Length; i++) {
                    int offset = BitConverter.ToInt32(mapHead, 2 + i * 4);
                    // An offset of 0 or less marks an empty slot. 38 is the header size read
                    // below: 12 bytes of plane starts, 6 of plane lengths, 4 of width and height
                    // and 16 of name.
                    if (offset <= 0 || offset + 38 > gameMaps.Length) {
                        continue;
                    }

                    LevelHeader header = new LevelHeader();
                    header.index = i;
                    for (int p = 0; p < 3; p++) {
                        header.planeStart[p] = BitConverter.ToInt32(gameMaps, offset + p * 4);
                        header.planeLength[p] = BitConverter.ToUInt16(gameMaps, offset + 12 + p * 2);
                    }
                    header.width = BitConverter.ToUInt16(gameMaps, offset + 18);
                    header.height = BitConverter.ToUInt16(gameMaps, offset + 20);
                    // The name is the part before the first NUL byte of its 16-byte field.
                    header.name = System.Text.Encoding.ASCII.GetString(gameMaps, offset + 22, 16).Split('\0')[0];
                    levels.Add(header);
                }
            } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException) {
                return false;
            }

            // A readable file with no valid level offsets also gives false.
            return levels.Count > 0;
        }

        public static LevelHeader[] GetLevelHeaders() {
            return levels.ToArray();
        }

        public static CellData[,] GetLevelData(int index) {
            // Looks a level up by its MAPHEAD slot number, not its position in the list, because
            // empty slots are skipped. An unknown index gives null.
            LevelHeader header = levels.Find(l => l.index == index);
            if (header == null) {
                return null;
            }

            ushort[] walls = ReadPlane(header, 0);
            ushort[] objects = ReadPlane(header, 1);
            // The grid is indexed [x, y], while plane data is stored row by row, so cell (x, y) is
            // word y * width + x.
            CellData[,] grid = new CellData[header.width, header.height];

            for (int y = 0; y < header.height; y++) {
                for (int x = 0; x < header.width; x++) {
                    ref CellData cell = ref grid[x, y];
                    int wallCode = walls[y * header.width + x];
                    int objectCode = objects[y * header.width + x];

                    // Codes from FIRST_DOOR up are doors or floor areas and get wall ID 0. For
                    // example, 92 gives ID 0 with DoorType Gold, and 106 gives ID 0 with DoorType
                    // None.
                    cell.wall.ID = wallCode < WizordumUtilData.FIRST_DOOR ? wallCode : 0;
                    cell.wall.DoorType = WizordumUtilData.GetDoorType(wallCode);
                    cell.entity.ID = objectCode;
                    // The rotation is written straight into the grid cell through the out
                    // argument, because cell is a ref to the array element.
                    cell.entity.EntityType = WizordumUtilData.GetEntity(objectCode, out cell.entity.Rotation);
                }
            }

            return grid;
        }

        static ushort[] ReadPlane(LevelHeader header, int plane) {
            // Only the plane's byte range is read. The first word gives the Carmack-expanded size
            // in bytes, so halving it gives the word count.
            int pos = header.planeStart[plane];
            int end = pos + header.planeLength[plane];

            // Carmack: near (0xA7) and far (0xA8) pointers copy earlier words; count 0 escapes a literal tag byte
            ushort[] carmack = new ushort[BitConverter.ToUInt16(gameMaps, pos) / 2];
            pos += 2;
            int o = 0;
            while (o < carmack.Length && pos + 1 < end) {
                ushort word = BitConverter.ToUInt16(gameMaps, pos);
                pos += 2;
                // The low byte is the copy count and the high byte the tag. For example, 0xA703 is
                // a near pointer copying 3 words.
                int count = word & 0xFF;
                int tag = word >> 8;
                if (tag != NEAR_TAG && tag != FAR_TAG) {
                    carmack[o++] = word;
                } else if (count == 0) {
                    // With count 0 the next byte completes a literal word whose high byte equals
                    // the tag, so data words starting with 0xA7 or 0xA8 survive.
                    carmack[o++] = (ushort)((tag << 8) | gameMaps[pos++]);
                } else {
                    int from;
                    if (tag == NEAR_TAG) {
                        // A near pointer's next byte is a distance back in words from the current
                        // output position.
                        from = o - gameMaps[pos++];
                    } else {
                        // A far pointer's next word is an absolute word offset from the start of
                        // the output.
                        from = BitConverter.ToUInt16(gameMaps, pos);
                        pos += 2;
                    }
                    // Words are copied one at a time so overlapping runs repeat. With from = o - 1
                    // and count 3, the last word is written three more times.
                    for (int i = 0; i < count && o < carmack.Length; i++) {
                        carmack[o++] = carmack[from + i];
                    }
                }
            }

            // RLEW: the tag is followed by a count and the repeated word; the first word is the expanded size in bytes
            ushort[] data = new ushort[header.width * header.height];
            // Starts at 1 to skip the RLEW expanded-size word at carmack[0].
            int r = 1;
            o = 0;
            while (o < data.Length && r < carmack.Length) {
                ushort word = carmack[r++];
                // A tag followed by 5 and 0x0001 expands to five words of 1. A tag in the last two
                // words is copied as plain data.
                if (word == rlewTag && r + 1 < carmack.Length) {
                    int count = carmack[r++];
                    ushort value = carmack[r++];
                    for (int i = 0; i < count && o < data.Length; i++) {
                        data[o++] = value;
                    }
                } else {
                    data[o++] = word;
                }
            }

            // If the input runs out early, the remaining cells stay 0, which means no wall and no
            // object.
            return data;
        }

        /// <summary>
        /// Compares file names ignoring case, because the game files may be stored in upper or
        /// lower case.
        /// </summary>
        static string FindFile(string dir, string name) {
            foreach (string file in Directory.GetFiles(dir)) {
                if (string.Equals(Path.GetFileName(file), name, StringComparison.OrdinalIgnoreCase)) {
                    return file;
                }
            }
            return null;
        }
    }
}
