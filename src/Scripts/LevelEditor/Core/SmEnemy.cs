/*
 * Holds one enemy placed in a level and turns it into one save record and back. Position is kept
 * in hundredths through Vector3Raw.FromDetail. ToSaveString adds the "e" tag first, then the
 * fields, and FromSaveString reads them back by index, so the two methods must list the fields in
 * the same order.
 */
using UnityEngine;

namespace LevelEditorDefines
{
    [System.Serializable]
    public class SmEnemy
    {
        public Vector3Raw pos;

        public int tid; //type id
        public int dif;
        public byte rot;
        public string uid;
        public int param;

        public SmEnemy(int enemyTypeId, int rotation, Vector3 position, string id, int difficulty = 1) {
            pos = Vector3Raw.FromDetail(position);
            tid = enemyTypeId;
            dif = difficulty;
            // The cast to byte wraps any value outside 0 - 255, so a rotation of 270 is stored as
            // 14.
            rot = (byte)rotation;
            uid = id;
        }

        public void SetParameter(int parameter) {
            param = parameter;
        }

        // e|tid|uid|rot|x|y|z|dif|param|
        internal void ToSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.AddString("e");
            saveHelper.AddInt(tid);
            saveHelper.AddString(SmData.Escape(uid));
            saveHelper.AddByte(rot);
            saveHelper.AddInt(pos.x);
            saveHelper.AddInt(pos.y);
            saveHelper.AddInt(pos.z);
            saveHelper.AddInt(dif);
            saveHelper.AddInt(param);
        }

        internal void FromSaveString(GameUtil.SaveHelper saveHelper) {
            // Indexes start at 1 because field 0 holds the "e" tag, so moving a field in
            // ToSaveString means shifting these indexes too.
            saveHelper.GetData_Int(1, ref tid);
            // The uid goes through SmData.Unescape, matching the Escape in ToSaveString.
            uid = SmData.Unescape(SmData.GetField(saveHelper, 2));
            saveHelper.GetData_Byte(3, ref rot);
            saveHelper.GetData_Int(4, ref pos.x);
            saveHelper.GetData_Int(5, ref pos.y);
            saveHelper.GetData_Int(6, ref pos.z);
            saveHelper.GetData_Int(7, ref dif);
            saveHelper.GetData_Int(8, ref param);
        }

    }
}
