using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests
{
    [Fact]
    public void BootsFromTheSplashScreenToTheMainMenu()
    {
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nshow\nquit\n", out string dir);

        Assert.StartsWith("0\n", text);
        foreach (var folder in new[] { "Saves", "Data", "Screenshots", "UserContent" })
            Assert.True(Directory.Exists(Path.Combine(dir, folder)), folder + " missing");
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Assert.Contains("[scene] Main Menu", text);
        Assert.Contains(Application.version + " (Early Access)", text);
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void SplashScreenSoundPlaysOnTheGeneralChannel()
    {
        string text = HostRun.Run("wait 1.5\n", out _); // the splash plays its ember sound after 1 s

        Assert.DoesNotContain("Exception", text);
        AudioSource general = GameState.currentState.audioSoundSource;
        Assert.True(general.isPlaying);
        Assert.False(GameState.currentState.audioUiSource.isPlaying);
    }
}
