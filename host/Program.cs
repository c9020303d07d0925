// The start: does the engine's part for the boot scene (a GameObject holding GameHook) and runs frames
// until the game asks to quit or the frame limit passes. The game's log goes to the console.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 3000;
        Type hookType = Type.GetType("GameHook, Game");
        if (hookType == null)
        {
            Console.WriteLine("GameHook is not in the build yet.");
            return 1;
        }
        var boot = new GameObject("GameHook");
        boot.AddComponent(hookType);
        int frame = 0;
        while (frame < maxFrames && !EngineLoop.QuitRequested)
        {
            EngineLoop.RunFrames(1);
            frame++;
        }
        Console.WriteLine(EngineLoop.QuitRequested ? "Quit after " + frame + " frames." : "Stopped after " + frame + " frames.");
        return 0;
    }
}
