using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class AdventureMeta
    {
        public string name = ""; //level name.
        public string path = ""; //the whole thing
        public string directoryName = ""; //only the end of the path.

        /// <summary>
        /// -1 means the adventure has no mod.io profile yet; UploadAdventure creates one when this
        /// is negative.
        /// </summary>
        public long modIO_ID = -1;

        public List<string> mapsFiles = new List<string>();     //files contained in the user content folder for this user content
        public List<string> mapsFilesUnused = new List<string>();     //files contained in the user content folder for this user content

        internal string author;
        internal string description;

        public byte iconIdx;
        public byte mapsCountAll;

        public Texture2D customTilesetTexture;
        public bool usingCustomTileset = false;

        /// <summary>
        /// Exact string match against both the assigned and the unassigned map lists.
        /// </summary>
        public bool ContainsMap(string name) {
            if (mapsFiles.Contains(name))
            {
                return true;
            }
            if (mapsFilesUnused.Contains(name))
            {
                return true;
            }
            return false;
        }
    }
}
