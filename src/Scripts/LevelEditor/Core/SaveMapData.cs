/*
 * Defines the serializable records that make up a saved map: tile lists per layer, plus lists of
 * decor, pickups, actors, enemies and containers held by SaveMapData. Each placed-object record
 * stores its position as a Vector3Raw of integers in hundredths of a unit. The position is
 * multiplied by 100 and truncated, and rotation and small parameters are narrowed to bytes. Check
 * restores empty lists after loading when some came back null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LevelEditorDefines
{
    /// <summary>
    /// Root record of a saved map. Creating its tiles array leaves all seven slots null until each
    /// layer is given its own list.
    /// </summary>
    [System.Serializable]
    public class SaveMapData {

        // for simplified save format
        public List<SaveWallData>[] tiles = new List<SaveWallData>[7]; //0 = background, 1 = floors, 2 = walls, 3 = covers, 4 = ceilings, 5 = tfloors, 6 = tceilings

        public List<SaveDecorData> decor = new List<SaveDecorData>();

        public List<SavePickupData> pickups = new List<SavePickupData>();

        public List<SaveActorData> actors = new List<SaveActorData>();

        public List<SaveEnemyData> enemies = new List<SaveEnemyData>();

        public List<SaveContainerData> containers = new List<SaveContainerData>();

        /// <summary>
        /// Covers decor, pickups, actors and enemies. Run it after deserializing so later code can
        /// add to or iterate these lists without null checks.
        /// </summary>
        public void Check() {
            if (this.decor == null)
            {
                this.decor = new List<SaveDecorData>();
            }
            if (this.pickups == null)
            {
                this.pickups = new List<SavePickupData>();
            }
            if (this.actors == null)
            {
                this.actors = new List<SaveActorData>();
            }
            if (this.enemies == null)
            {
                this.enemies = new List<SaveEnemyData>();
            }
        }

    }

    [System.Serializable]
    public class SaveDecorData {

        public Vector3Raw pos;

        public int tid; //type id
        public byte rot;
        public int uid; //unique id
        public byte p; //param

        public SaveDecorData(int decorTypeId, int uniqueId, int rotation, Vector3 position, int param) {
            // Casting to int truncates toward zero, so detail finer than a hundredth is lost: x =
            // 1.257 gives 125, and -0.505 gives -50.
            pos.x = (int)(position.x * 100f);
            pos.y = (int)(position.y * 100f);
            pos.z = (int)(position.z * 100f);
            tid = decorTypeId;
            // Rotation and param must fit in 0 to 255 to survive the byte cast unchanged.
            rot = (byte)rotation;
            uid = uniqueId;
            p = (byte)param;
        }

        internal void FromSaveString(string d) {
        }
    }

    [System.Serializable]
    public class SavePickupData {
        public Vector3Raw pos;

        public int tid;
        public int dif;

        public SavePickupData(int pickupTypeId, Vector3 position, int difficulty = 1) {
            pos.x = (int)(position.x * 100f);
            pos.y = (int)(position.y * 100f);
            pos.z = (int)(position.z * 100f);
            tid = pickupTypeId;
            dif = difficulty;
        }
    }

    [System.Serializable]
    public class SaveEnemyData
    {
        public Vector3Raw pos;

        public int tid; //type id
        public int dif;
        public byte rot;
        public int uid;

        public SaveEnemyData(int enemyTypeId, int rotation, Vector3 position, int id, int difficulty = 1) {
            pos.x = (int)(position.x * 100f);
            pos.y = (int)(position.y * 100f);
            pos.z = (int)(position.z * 100f);
            tid = enemyTypeId;
            dif = difficulty;
            rot = (byte)rotation;
            uid = id;
        }

    }

    [System.Serializable]
    public class SaveActorData {
        public Vector3Raw pos;

        public int tid;
        public byte rot;

        public int uid;
        public List<int> tgs; //tagret ids (for triggers)
        public int p1;
        public int p2;
        public int p3;
        public string val;
        public byte d; //difficulty

        public SaveActorData(int actorTypeId, int uniqueId, int rotation, Vector3 position, List<int> targets, int parameter1, int parameter2, int parameter3, string msg, Difficulty difficulty) {
            pos.x = (int)(position.x * 100f);
            pos.y = (int)(position.y * 100f);
            pos.z = (int)(position.z * 100f);
            tid = actorTypeId;
            rot = (byte)rotation;
            uid = uniqueId;
            // Keeps the caller's list reference, so later changes to that list show up in this
            // record.
            tgs = targets;
            p1 = parameter1;
            p2 = parameter2;
            p3 = parameter3;
            val = msg;
            // The Difficulty value is stored by its numeric value as a byte.
            d = (byte)difficulty;
        }
    }

    [System.Serializable]
    public class SaveContainerData {
        public int tid;
        /// <summary>
        /// Starts empty and is filled after construction. In this record, tid holds the target
        /// unique id given to the constructor.
        /// </summary>
        public List<int> cids = new List<int>(); //container ids

        public SaveContainerData(int targetUniqueId) {
            tid = targetUniqueId;
        }
    }

}
