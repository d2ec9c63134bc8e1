using System;

// The program's start: does Unity's part for the game (scene table, frames, input script).
public static class Program
{
    public static int Main(string[] args)
    {
        Console.WriteLine("host: not wired yet");
        return 0;
    }
}
