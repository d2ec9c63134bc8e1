/*
 * Stores positions as integers. FromTile copies tile coordinates unchanged, FromDetail keeps
 * hundredths of a unit, and ToVector3Int and ToVector3Detail undo them in that order.
 */
using UnityEngine;

namespace LevelEditorDefines
{
    [System.Serializable]
    public struct Vector3Raw {

        public int x; // tile position for walls, position * 100 for objects
        public int y;
        public int z;

        public static Vector3Raw FromTile(Vector3Int tilePos) {
            Vector3Raw raw;
            raw.x = tilePos.x;
            raw.y = tilePos.y;
            raw.z = tilePos.z;
            return raw;
        }

        public static Vector3Raw FromDetail(Vector3 position) {
            Vector3Raw raw;
            // Rounds to the nearest hundredth: 1.234 becomes 123 and reads back as 1.23, so any
            // finer detail is lost.
            raw.x = Mathf.RoundToInt(position.x * 100f);
            raw.y = Mathf.RoundToInt(position.y * 100f);
            raw.z = Mathf.RoundToInt(position.z * 100f);
            return raw;
        }

        public Vector3 ToVector3Detail() {
            return new Vector3(x / 100f, y / 100f, z / 100f);
        }

        public Vector3Int ToVector3Int() {
            return new Vector3Int(x, y, z);
        }
    }
}
