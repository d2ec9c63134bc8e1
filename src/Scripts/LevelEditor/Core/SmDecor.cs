/*
 * Saved form of one placed decoration, written and read as one "d" record. FromSaveString reads
 * fields 1 to 7 in the order ToSaveString writes them, with field 0 being the tag.
 */
using UnityEngine;

namespace LevelEditorDefines
{
    [System.Serializable]
    public class SmDecor {

        public Vector3Raw pos;

        public int tid; //type id
        public byte rot;
        public string uid; //unique id
        public byte p; //param

        public SmDecor(int decorTypeId, string uniqueId, int rotation, Vector3 position, int param) {
            pos = Vector3Raw.FromDetail(position);
            tid = decorTypeId;
            rot = (byte)rotation;
            uid = uniqueId;
            // Rotation and param are cast to byte, so for example a param of 257 is stored as 1.
            p = (byte)param;
        }

        // d|tid|uid|rot|x|y|z|p|
        internal void ToSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.AddString("d");
            saveHelper.AddInt(tid);
            // The unique id is escaped, so a null id is written as "\0" and reads back as null.
            saveHelper.AddString(SmData.Escape(uid));
            saveHelper.AddByte(rot);
            saveHelper.AddInt(pos.x);
            saveHelper.AddInt(pos.y);
            saveHelper.AddInt(pos.z);
            saveHelper.AddByte(p);
        }

        internal void FromSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.GetData_Int(1, ref tid);
            uid = SmData.Unescape(SmData.GetField(saveHelper, 2));
            saveHelper.GetData_Byte(3, ref rot);
            saveHelper.GetData_Int(4, ref pos.x);
            saveHelper.GetData_Int(5, ref pos.y);
            saveHelper.GetData_Int(6, ref pos.z);
            saveHelper.GetData_Byte(7, ref p);
        }
    }
}
