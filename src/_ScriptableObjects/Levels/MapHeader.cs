/*
 * Keeps a map's header settings and converts them to and from one string through the shared
 * GameUtil.saveHelper. ToSaveString adds the twelve fields in a fixed order, and FromSaveString
 * reads them back by position. Both orders must stay in step whenever a field is added or moved.
 */
using UnityEngine;

namespace LevelEditorDefines {
    [System.Serializable]
    public class MapHeader {
        public string title = "Undefined";
        public string description;
        public string author = "Uknown";

        public int skyboxId; // -1 = 'inherit'
        public int musicId = -1;  // -1 = 'inherit
        public int ambientId; // -1 = 'inherit
        public int weatherId; // -1 = 'inherit
        public int ambSnd; // -1 = 'inherit
        public int parTime = 120; // needed for speedrun timer mode to work

        public byte levelType; // 0 = level, 1 = secret level
        public byte levelSubType; // 0 = normal, if subtype is 2, this is a hub level
        public byte mapFormat; // 0 = grid size 14x14, otherwise grid is 32x32

        public string ToSaveString() {
            GameUtil.SaveHelper saveHelper = GameUtil.saveHelper;
            // The helper is shared, so it is cleared first, and its Value must be taken before
            // another header uses it.
            saveHelper.Clear();
            saveHelper.AddString(title);
            saveHelper.AddString(description);
            saveHelper.AddString(author);
            saveHelper.AddInt(skyboxId);
            saveHelper.AddInt(musicId);
            saveHelper.AddInt(ambientId);
            saveHelper.AddInt(weatherId);
            saveHelper.AddInt(ambSnd);
            saveHelper.AddInt(parTime);
            saveHelper.AddByte(levelType);
            saveHelper.AddByte(levelSubType);
            saveHelper.AddByte(mapFormat);
            return saveHelper.Value;
        }

        internal void FromSaveString(string headerString) {
            GameUtil.SaveHelper saveHelper = GameUtil.saveHelper;
            saveHelper.Clear();
            saveHelper.PrepareDataFromString(headerString);
            // Indices match the add order above: for example, index 8 is parTime, the ninth value
            // written.
            saveHelper.GetData_String(0, ref title);
            saveHelper.GetData_String(1, ref description);
            saveHelper.GetData_String(2, ref author);
            saveHelper.GetData_Int(3, ref skyboxId);
            saveHelper.GetData_Int(4, ref musicId);
            saveHelper.GetData_Int(5, ref ambientId);
            saveHelper.GetData_Int(6, ref weatherId);
            saveHelper.GetData_Int(7, ref ambSnd);
            saveHelper.GetData_Int(8, ref parTime);
            saveHelper.GetData_Byte(9, ref levelType);
            saveHelper.GetData_Byte(10, ref levelSubType);
            saveHelper.GetData_Byte(11, ref mapFormat);

        }
    }
}
