/*
 * Checks the boot from the splash to the main menu and the game's sound, each on a fresh HostRun.
 * The music test runs a short script only to start the game, then calls MusicPlayer itself and
 * moves time on with PlayerLoopRunner.RunSeconds.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests
{
    [Fact]
    public void BootsFromTheSplashScreenToTheMainMenu()
    {
        // quit ends the script after the show.
        string text = HostRun.Run("wait 2\nkey Space\nwait 3\nshow\nquit\n", out string dir);

        Assert.StartsWith("0\n", text);
        // Made in the run's new data folder when the game starts.
        foreach (var folder in new[] { "Saves", "Data", "Screenshots", "UserContent" })
            Assert.True(Directory.Exists(Path.Combine(dir, folder)), folder + " missing");
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Assert.Contains("[scene] Main Menu", text);
        Assert.Contains(Application.version + " (Early Access)", text);
        Assert.DoesNotContain("Exception", text);
    }

    [Fact]
    public void SplashScreenGoesOnToTheMainMenuAfterItsAnimation()
    {
        string text = HostRun.Run("wait 5\nshow\n", out _); // no key: the animation's OnApogee event ends the splash

        Assert.Contains("[scene] Main Menu", text);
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

    [Fact]
    public void MusicPlaysItsIntroThenLoopsAndRestoresASavedTrackTime()
    {
        HostRun.Run("wait 0.1\n", out _);

        MusicPlayer.PlayMusic(1);
        Assert.True(MusicPlayer.IntroPlaying);
        PlayerLoopRunner.RunSeconds(1.25f); // the 1 s intro, then the loop
        Assert.False(MusicPlayer.IntroPlaying);
        // 1.25 s less the 1 s intro leaves about 0.25 s into the loop, checked within 0.1 s either
        // way.
        Assert.InRange(MusicPlayer.CurrentTrackTime(), 0.15f, 0.35f);

        MusicPlayer.PlayMusic(2);
        MusicPlayer.SetCurrentTrackTime(0.5f); // a save game's music line skips the intro
        Assert.False(MusicPlayer.IntroPlaying);
        // Read straight back after the set, with no time run: 0.5 within 0.01.
        Assert.InRange(MusicPlayer.CurrentTrackTime(), 0.49f, 0.51f);
    }
}
