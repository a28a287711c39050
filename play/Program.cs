// The start: loads the start screen, then runs the lines typed on standard input (GUIDE.md "The start").
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Commands.Start();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            Commands.Run(line);
            if (Application.QuitRequested)
            {
                break;
            }
        }
        // The end of input quits the game as closing the window would (threads the game left running end with it).
        Application.Quit();
        EngineLoop.Reset();
        Environment.Exit(0);
    }
}
