using System;
using System.IO;
using System.Reflection;
using UnityEngine;

// Starts the program in-process, as a fresh start of the game would: new persistent data folder, empty engine,
// Game not yet initialized (one process runs one game in Unity, a test run starts it several times).
public static class HostRun
{
    /// <summary>
    /// The path reaches prepareDataDir before anything creates the folder, so a callback that
    /// writes files must create it first.
    /// </summary>
    public static string Run(string script, out string dataDir, Action<string> prepareDataDir = null)
    {
        // A new folder each run means no saves or prefs carry over unless a callback copies them
        // in.
        dataDir = Path.Combine(Path.GetTempPath(), "wiz-host-" + Guid.NewGuid().ToString("N"));
        prepareDataDir?.Invoke(dataDir);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataDir);
        PlayerLoopRunner.Reset();
        // If a field is renamed, GetField returns null and SetValue throws, so these names must
        // follow the game's fields.
        typeof(Game).GetField("initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        typeof(LiveData).GetField("adventureSelected", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(ProfileManager).GetField("gameProgress", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new GameProgress());
        typeof(GameProfile).GetField("active", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(PlayerController).GetField("persistantInventory", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Inventory());
        UserContentData.modsIoMeta.Clear(); // the adventures listed by the last start
        UserContentData.adventuresMeta = null;
        typeof(ProfileManager).GetField("stats", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new ProfileManager.Statistics());
        Cheats.godMode = Cheats.noclip = false; // the console's cheats last only as long as the game runs

        var output = new StringWriter();
        int code = Program.Run(new StringReader(script), output);
        // The exit code comes first, on its own line, and tests check for the "0\n" prefix.
        return code + "\n" + output;
    }
}
