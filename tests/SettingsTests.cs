/*
 * Checks that settings are stored per persistent-data folder: values saved under one folder come
 * back when loading from it, while an unused folder yields defaults. The assembly attribute turns
 * off parallel runs for the whole test assembly, which these tests need because they share
 * process-wide environment variables and static game state.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SettingsTests
{
    [Fact]
    public void SettingsAreKeptThroughPlayerPrefs()
    {
        string dir = Path.Combine(Path.GetTempPath(), "wiz-settings-" + Guid.NewGuid().ToString("N"));
        string other = dir + "-other";
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);

        GameSettings.SetFOV(0.8f);
        GameSettings.SetInvertMouseY(true);
        GameSettings.SetGoreAmount(1);
        GameSettings.SaveSettings();

        // Another profile folder holds the defaults...
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", other);
        GameSettings.LoadSettings();
        Assert.Equal(0.375f, GameSettings.Fov);
        Assert.False(GameSettings.InvertMouseY);

        // ...and the first one gives back what was saved to its file.
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        GameSettings.LoadSettings();
        Assert.Equal(0.8f, GameSettings.Fov);
        Assert.True(GameSettings.InvertMouseY);
        Assert.Equal(1, GameSettings.GoreAmount);
    }
}
