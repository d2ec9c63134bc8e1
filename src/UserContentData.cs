/*
 * Builds and keeps adventure metadata for user content folders: local ones in adventuresMeta,
 * rebuilt by RefreshMetaData, and mod.io ones in modsIoMeta, added one path at a time. GetMeta
 * reads a folder's adventure.def, whose first line is name:author:icon with an optional mod id,
 * second line the ordered map list, and the rest the description. Maps named there that exist on
 * disk go to mapsFiles, and the remaining .map files go to mapsFilesUnused. RefreshMaps rebuilds
 * the unused list when the .map count changes, and the lookups scan either list by directory name.
 */
using System.Collections.Generic;
using System.IO;

public static class UserContentData
{
    /// <summary>
    /// Stays null until RefreshMetaData runs, so GetMeta with addToTheMainList and
    /// GetModLocal_FromDirectoryNamme need that call first.
    /// </summary>
    public static List<MapEditor.AdventureMeta> adventuresMeta = null;
    public static List<MapEditor.AdventureMeta> modsIoMeta = new List<MapEditor.AdventureMeta>();

    public static void RefreshMetaData()
    {
         adventuresMeta = new List<MapEditor.AdventureMeta>();
        foreach (DirectoryInfo directory in  new DirectoryInfo(GamePaths.PathUserContent).GetDirectories())
        {
             GetMeta(directory);
        }
    }

    public static MapEditor.AdventureMeta GetMeta(DirectoryInfo directory, bool addToTheMainList=true)
    {
        FileInfo[] fileInfo_def = directory.GetFiles("*.def");
        FileInfo[] fileInfo_map = directory.GetFiles("*.map");
        MapEditor.AdventureMeta meta;
        // A folder with no .def files, or none named exactly adventure.def, yields null and adds
        // nothing.
        if (fileInfo_def.Length == 0)
            return null;

        FileInfo def = null;
        for (int i = 0; i < fileInfo_def.Length; i++)
        {
            if (fileInfo_def[i].Name == "adventure.def")
            {
                def = fileInfo_def[i];
                break;
            }
        }

        if (def == null)
            return null;
        
        StreamReader reader = new StreamReader(def.FullName);
        if (reader == null)
            return null;

        meta = new MapEditor.AdventureMeta();
        // Every .map file starts out unused; the map line below moves the listed ones into
        // mapsFiles.
        for (int m = 0; m < fileInfo_map.Length; m++)
            meta.mapsFilesUnused.Add(fileInfo_map[m].Name);

        // "Name:Author:3:12345" gives icon 3 and mod id 12345. Fewer than three fields throws on
        // text[2], and byte.Parse throws for icons above 255.
        string[] text = reader.ReadLine().Split(":");
        meta.name = text[0];
        meta.author = text[1];
        meta.iconIdx = byte.Parse(text[2]);
        if (text.Length > 3)
            meta.modIO_ID = long.Parse(text[3]);
        
        // The cast to byte means more than 255 maps would wrap around.
        meta.mapsCountAll = (byte) fileInfo_map.Length;
        meta.path = directory.FullName;
        meta.directoryName = directory.Name;

        string mapText = reader.ReadLine();

        // -- parse the maps 
        if (!string.IsNullOrEmpty(mapText))
        {
            text = mapText.Split(":");
            for (int i = 0; i < text.Length; i++)
            {
                // Names on the line with no matching file are dropped, the line's order is kept,
                // and a name listed twice is added twice.
                for (int m = 0; m < fileInfo_map.Length; m++)
                    if (text[i] == fileInfo_map[m].Name)
                    {
                        meta.mapsFiles.Add(text[i]);
                        meta.mapsFilesUnused.Remove(text[i]);
                        break;
                    }
            }
        }

        // Everything after the second line is appended to the new meta's description.
        meta.description += reader.ReadToEnd();

        reader.Close();
        
        if(addToTheMainList)
            adventuresMeta.Add(meta);
        
        return meta;
    }

    internal static void ClearModsIoMeta()
    {
        modsIoMeta.Clear();
    }

    internal static bool RefreshMaps(MapEditor.AdventureMeta meta)
    {
        FileInfo[] fileInfo_map = new DirectoryInfo(meta.path).GetFiles("*.map");

        // A change is detected by file count alone. On a change, mapsFilesUnused and mapsCountAll
        // are rebuilt from the files not in mapsFiles, and mapsFiles itself is kept as is.
        if (fileInfo_map.Length == meta.mapsCountAll)
            return false;
        
        meta.mapsFilesUnused.Clear();
        for (int m = 0; m < fileInfo_map.Length; m++)
        {
            bool exist = false;
            for (int i = 0; i < meta.mapsFiles.Count; i++)
            {
                if (meta.mapsFiles[i] == fileInfo_map[m].Name)
                {
                    exist = true;
                    break;
                }
            }

            if (!exist)
            {
                meta.mapsFilesUnused.Add(fileInfo_map[m].Name);
            }
        }

        meta.mapsCountAll = (byte) fileInfo_map.Length;
        
        return true;
    }

    internal static void AddModIoMeta(string path)
    {
        DirectoryInfo directory = new DirectoryInfo(path);

        // A path already in modsIoMeta is skipped, so repeated calls add no duplicates.
        if (modsIoMeta.Exists(x => x.path == path))
            return;

        MapEditor.AdventureMeta m = GetMeta(directory, false);
        if (m != null)
        {
            // With no listed maps but some files on disk, the first file is moved into mapsFiles
            // so that list is not left empty.
            if (m.mapsFiles.Count == 0 && m.mapsFilesUnused.Count > 0)
            {
                m.mapsFiles.Add(m.mapsFilesUnused[0]);
                m.mapsFilesUnused.RemoveAt( 0);
            }
            modsIoMeta.Add(m);
        }
    }

    /// <summary>
    /// Returns the first mod.io entry with that directory name, or null when there is none.
    /// </summary>
    internal static MapEditor.AdventureMeta GetModIoMod_FromDirectoryNamme(string directoryName)
    {
        foreach (MapEditor.AdventureMeta adventureModsIo in modsIoMeta)
        {
            if (adventureModsIo.directoryName == directoryName)
                return adventureModsIo;
        }

        return null;
    }

    /// <summary>
    /// Returns the first local entry with that directory name, or null when there is none.
    /// </summary>
    internal static MapEditor.AdventureMeta GetModLocal_FromDirectoryNamme(string directoryName)
    {
        foreach (MapEditor.AdventureMeta meta in adventuresMeta)
        {
            if (meta.directoryName == directoryName)
                return meta;
        }
        
        return null;   
    }
}
