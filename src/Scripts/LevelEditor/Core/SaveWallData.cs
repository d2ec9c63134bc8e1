/*
 * Holds one wall tile of a saved map and writes or reads it as one "t" record line through
 * GameUtil.SaveHelper.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditorDefines
{
    [System.Serializable]
    public class SaveWallData {

        public Vector3Raw pos; // tile position

        public int type; // GameWall.Type
        public int parameter; // shade 0 - 4
        public List<int> sides; // tile of each of the 6 faces
        public byte rot; // quarter turns 0 - 3

        public SaveWallData(int type, int shade, Vector3Int tilePos, int[] sideTiles, byte rot) {
            pos = Vector3Raw.FromTile(tilePos);
            this.type = type;
            parameter = shade;
            // The side tiles are copied into a new list; a null array stays null and is written as
            // an empty field, which reads back as null.
            sides = sideTiles != null ? new List<int>(sideTiles) : null;
            this.rot = rot;
        }

        // t|layer|type|shade|x|y|z|rot|sides|
        internal void ToSaveString(GameUtil.SaveHelper saveHelper, int layer) {
            saveHelper.AddString("t");
            saveHelper.AddInt(layer);
            saveHelper.AddInt(type);
            saveHelper.AddInt(parameter);
            saveHelper.AddInt(pos.x);
            saveHelper.AddInt(pos.y);
            saveHelper.AddInt(pos.z);
            saveHelper.AddByte(rot);
            saveHelper.AddString(SmData.IntsToString(sides));
        }

        internal void FromSaveString(GameUtil.SaveHelper saveHelper) {
            // Reading starts at field 2: field 0 is the tag and field 1 the layer, which SmData
            // reads itself to choose the list the tile goes into.
            saveHelper.GetData_Int(2, ref type);
            saveHelper.GetData_Int(3, ref parameter);
            saveHelper.GetData_Int(4, ref pos.x);
            saveHelper.GetData_Int(5, ref pos.y);
            saveHelper.GetData_Int(6, ref pos.z);
            saveHelper.GetData_Byte(7, ref rot);
            sides = SmData.IntsFromString(SmData.GetField(saveHelper, 8));
        }
    }
}
