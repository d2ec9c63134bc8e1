using UnityEngine;

/// <summary>
/// Every path ends with '/', so file and folder names can be appended directly.
/// </summary>
public static class GamePaths
{
    public static readonly string screenshotName = "screenshot";

    public static readonly string profileFileName = "profile.dat";

    public static readonly string customLevelDataFileName = "customlevels.dat";

    /// Saves
    public static string PathSaves => Application.persistentDataPath + "/Saves/";

    /// User data
    /// Path to a location where user data is stored (profile, achievements,...)
    public static string PathUserData => Application.persistentDataPath + "/Data/";

    /// Screenshots
    /// Path to a location where screenshots are saved
    public static string PathScreenshots => Application.persistentDataPath + "/Screenshots/";

    /// Local content
    /// Path to a folder that contains data that is shipped with the game
    public static string PathLocalContent => Application.streamingAssetsPath + "/";

    /// Studio content
    /// Path to a location where studio content is available
    public static string PathStudioContent => Application.streamingAssetsPath + "/Levels/";

    /// User-created content
    /// Path to a location where user content is available & saved
    public static string PathUserContent => Application.persistentDataPath + "/UserContent/";

    /// <summary>
    ///  Path to a location where user content for maps is saved
    /// </summary>
    public static string PathUserContentMaps => PathUserContent + "Maps/";

    /// Prepacked levels (custom)
    /// Path to a folder that contains custom, read only prepacked custom levels
    public static string PathPrepackedLevels => Application.streamingAssetsPath + "/Custom Levels/";

    /// <summary>
    /// Creates any missing folder. PathUserContentMaps and PathPrepackedLevels are not created
    /// here.
    /// </summary>
    public static void ValidateDirectories()
    {
        DirectoryValidate(PathSaves);
        DirectoryValidate(PathUserData);
        DirectoryValidate(PathScreenshots);
        DirectoryValidate(PathLocalContent);
        DirectoryValidate(PathStudioContent);
        DirectoryValidate(PathUserContent);
    }

    /// <summary>
    /// Any PathType not listed below, including values added later, falls back to PathLocalContent.
    /// </summary>
    public static string GetPath(PathType type)
    {
        switch (type)
        {
            case PathType.saves:
                return PathSaves;

            case PathType.userData:
                return PathUserData;

            case PathType.localContent:
                return PathLocalContent;

            case PathType.screenshots:
                return PathScreenshots;

            case PathType.studioContent:
                return PathStudioContent;

            case PathType.userContent:
                return PathUserContent;

            case PathType.userContentMaps:
                return PathUserContentMaps;
        }

        return PathLocalContent;
    }

    /// <summary>
    /// Directory.CreateDirectory also builds missing parent folders. The Exists check only keeps
    /// the log from firing for folders already present.
    /// </summary>
    static void DirectoryValidate(string path)
    {
        if(!System.IO.Directory.Exists(path))
        {
            Debug.Log("(!) Directory created: " + path);
            System.IO.Directory.CreateDirectory(path);
        }
    }
}
