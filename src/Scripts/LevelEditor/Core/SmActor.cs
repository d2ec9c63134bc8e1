/*
 * Saved form of one placed actor: type, unique id, rotation, position, trigger targets, three
 * integer parameters, a text value and difficulty. It is written and read as one "a" record, and
 * the field indices in FromSaveString match the write order in ToSaveString.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditorDefines
{
    [System.Serializable]
    public class SmActor {
        public Vector3Raw pos;

        public int tid;
        public byte rot;

        public string uid;
        public List<string> tgs; //target ids (for triggers), "-100" separates actor targets from enemy targets
        public int p1;
        public int p2;
        public int p3;
        public string val;
        public byte d; //difficulty

        public SmActor(int actorTypeId, string uniqueId, int rotation, Vector3 position, List<string> targets, int parameter1, int parameter2, int parameter3, string msg, Difficulty difficulty) {
            pos = Vector3Raw.FromDetail(position);
            tid = actorTypeId;
            // Rotation and difficulty are cast to byte, so a rotation of 300 would be stored as
            // 44.
            rot = (byte)rotation;
            uid = uniqueId;
            // The targets list is kept by reference, not copied, so later changes to the caller's
            // list show up here.
            tgs = targets;
            p1 = parameter1;
            p2 = parameter2;
            p3 = parameter3;
            val = msg;
            d = (byte)difficulty;
        }

        // a|tid|uid|rot|x|y|z|tgs|p1|p2|p3|val|d|
        internal void ToSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.AddString("a");
            saveHelper.AddInt(tid);
            // uid and val are escaped so '|', '*', backslashes and line breaks inside them cannot
            // split fields; a null value is written as "\0" and reads back as null.
            saveHelper.AddString(SmData.Escape(uid));
            saveHelper.AddByte(rot);
            saveHelper.AddInt(pos.x);
            saveHelper.AddInt(pos.y);
            saveHelper.AddInt(pos.z);
            // A null target list is written as an empty field and read back as null.
            saveHelper.AddString(SmData.StringsToString(tgs));
            saveHelper.AddInt(p1);
            saveHelper.AddInt(p2);
            saveHelper.AddInt(p3);
            saveHelper.AddString(SmData.Escape(val));
            saveHelper.AddByte(d);
        }

        internal void FromSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.GetData_Int(1, ref tid);
            uid = SmData.Unescape(SmData.GetField(saveHelper, 2));
            saveHelper.GetData_Byte(3, ref rot);
            saveHelper.GetData_Int(4, ref pos.x);
            saveHelper.GetData_Int(5, ref pos.y);
            saveHelper.GetData_Int(6, ref pos.z);
            tgs = SmData.StringsFromString(SmData.GetField(saveHelper, 7));
            saveHelper.GetData_Int(8, ref p1);
            saveHelper.GetData_Int(9, ref p2);
            saveHelper.GetData_Int(10, ref p3);
            val = SmData.Unescape(SmData.GetField(saveHelper, 11));
            saveHelper.GetData_Byte(12, ref d);
        }
    }
}
