using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HostTests
{
    [Fact]
    public void BootsFromTheSplashScreenToTheMainMenu()
    {
        string dir = Path.Combine(Path.GetTempPath(), "wiz-host-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
        PlayerLoopRunner.Reset();

        var output = new StringWriter();
        int code = Program.Run(new StringReader("wait 2\nkey Space\nwait 3\nshow\nquit\n"), output);
        string text = output.ToString();

        Assert.Equal(0, code);
        foreach (var folder in new[] { "Saves", "Data", "Screenshots", "UserContent" })
            Assert.True(Directory.Exists(Path.Combine(dir, folder)), folder + " missing");
        Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);
        Assert.Contains("[scene] Main Menu", text);
        Assert.Contains(Application.version + " (Early Access)", text);
        Assert.DoesNotContain("Exception", text);
    }
}
