/*
 * Saved list of pickup type ids held by one decoration, identified by that decoration's unique id
 * and written and read as one "c" record.
 */
using System.Collections.Generic;

namespace LevelEditorDefines
{
    [System.Serializable]
    public class SmContainer {
        public string tid; //unique id of the decor holding the items
        public List<int> cids = new List<int>(); //pickup type ids

        public SmContainer(string targetUniqueId) {
            tid = targetUniqueId;
        }

        // c|tid|cids|
        internal void ToSaveString(GameUtil.SaveHelper saveHelper) {
            saveHelper.AddString("c");
            saveHelper.AddString(SmData.Escape(tid));
            saveHelper.AddString(SmData.IntsToString(cids));
        }

        internal void FromSaveString(GameUtil.SaveHelper saveHelper) {
            tid = SmData.Unescape(SmData.GetField(saveHelper, 1));
            // An empty field reads back as a null list, while an empty list is written as "0" and
            // reads back empty.
            cids = SmData.IntsFromString(SmData.GetField(saveHelper, 2));
        }
    }
}
