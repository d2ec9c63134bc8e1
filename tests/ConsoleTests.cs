using System.Reflection;
using DeveloperConsole;
using TMPro;
using UnityEngine;
using Xunit;

public class ConsoleTests
{
    static DeveloperConsoleBehaviour MakeConsole(params string[] words)
    {
        PlayerLoopRunner.Reset();
        var go = new GameObject("Developer Console");
        go.SetActive(false);
        var console = go.AddComponent<DeveloperConsoleBehaviour>();
        var commands = new ConsoleCommand[words.Length];
        for (int i = 0; i < words.Length; i++)
            commands[i] = Resources.Load<ConsoleCommand>("DeveloperConsole/" + words[i]);
        void Set(string field, object value) =>
            typeof(DeveloperConsoleBehaviour).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(console, value);
        Set("prefix", "/");
        Set("commands", commands);
        Set("uiCanvas", new GameObject("Canvas"));
        Set("inputField", new GameObject("Input").AddComponent<TMP_InputField>());
        Set("textLog", new GameObject("Log").AddComponent<TextMeshProUGUI>());
        go.SetActive(true);
        return console;
    }

    [Fact]
    public void WizgodCommandTogglesGodMode()
    {
        var console = MakeConsole("wizgod");
        Cheats.godMode = false;

        console.ProcessCommand("/WIZGOD");

        Assert.True(Cheats.godMode);
        Assert.Contains("God Mode: ON", GetLog(console));
    }

    [Fact]
    public void UnknownWordOrMissingPrefixIsAnInvalidCommand()
    {
        var console = MakeConsole("wizgod");
        Cheats.godMode = false;

        console.ProcessCommand("wizgod");
        console.ProcessCommand("/nosuchword");

        Assert.False(Cheats.godMode);
        Assert.Contains("Invalid command - wizgod", GetLog(console));
        Assert.Contains("Invalid command - /nosuchword", GetLog(console));
    }

    static string GetLog(DeveloperConsoleBehaviour console) =>
        ((TextMeshProUGUI)typeof(DeveloperConsoleBehaviour).GetField("textLog", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(console)).text;
}
