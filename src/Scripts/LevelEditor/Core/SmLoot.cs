/*
 * Holds one pickup placed in a level and saves it as an "l" record: type, escaped uid, position in
 * hundredths and difficulty. FromSaveString reads these back by index, so it must keep the order
 * ToSaveString writes.
 */
using UnityEngine;

namespace LevelEditorDefines
{
    [System.Serializable]
    public class SmLoot {
        public Vector3Raw pos;

        public int tid;
        public string uid;
        public int dif;

        public SmLoot(int pickupTypeId, string uniqueId, Vector3 position, int difficulty = 1) {
            pos = Vector3Raw.FromDetail(position);
            tid = pickupTypeId;
            uid = uniqueId;
            dif = difficulty;
        }

        // l|tid|uid|x|y|z|dif|
        internal void ToSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.AddString("l");
            saveHelper.AddInt(tid);
            saveHelper.AddString(SmData.Escape(uid));
            saveHelper.AddInt(pos.x);
            saveHelper.AddInt(pos.y);
            saveHelper.AddInt(pos.z);
            saveHelper.AddInt(dif);
        }

        internal void FromSaveString(GameUtil.SaveHelper saveHelper) {
            // Field 0 is the "l" tag. Loot records have no rotation or parameter, so x sits at
            // index 3 here, where enemy records have it at 4.
            saveHelper.GetData_Int(1, ref tid);
            uid = SmData.Unescape(SmData.GetField(saveHelper, 2));
            saveHelper.GetData_Int(3, ref pos.x);
            saveHelper.GetData_Int(4, ref pos.y);
            saveHelper.GetData_Int(5, ref pos.z);
            saveHelper.GetData_Int(6, ref dif);
        }
    }
}
