using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

// The program's start: does Unity's part for the game (scene table, frames, input script).
// Usage: dotnet run --project host [input-script]   (without a file the script is read from standard input)
public static class Program
{
    public const string FirstScene = "Splash Screen";

    public static int Main(string[] args)
    {
        if (args.Length > 0 && !File.Exists(args[0]))
        {
            Console.Error.WriteLine("Input script not found: " + args[0]);
            return 1;
        }
        using (var script = args.Length > 0 ? (TextReader)new StreamReader(args[0]) : Console.In)
            return Run(script, Console.Out);
    }

    // Starts the game as Unity does (first scene of the build) and plays the input script; Debug.Log and errors go to output.
    public static int Run(TextReader script, TextWriter output)
    {
        var oldOut = Console.Out;
        var oldErr = Console.Error;
        var writer = output == oldOut ? output : TextWriter.Synchronized(output);
        Console.SetOut(writer);
        Console.SetError(writer);
        try
        {
            Scenes.Register();
            SceneManager.LoadScene(FirstScene);
            PlayerLoopRunner.RunFrame();
            var player = new InputScript(writer);
            string line;
            while (!Application.QuitRequested && (line = script.ReadLine()) != null)
                if (!player.Execute(line)) break;
            return 0;
        }
        catch (Exception e)
        {
            writer.WriteLine("Exception: " + e);
            return 1;
        }
        finally
        {
            writer.Flush();
            Console.SetOut(oldOut);
            Console.SetError(oldErr);
        }
    }
}
