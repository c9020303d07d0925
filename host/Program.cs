// The start: plays the engine's part. It builds what the boot scene holds (GameHook, and the component that
// loads the first level once the saves are read), then runs frames. Once the game has started, it asks the
// game to exit, as a player closing it would; the run ends when the game quits. The game's log goes to the
// console.
using System;
using Playful.SuperLucky.Startup;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 5000;
        var boot = new GameObject("GameHook");
        boot.AddComponent<GameHook>();
        boot.AddComponent<LoadNextLevelAfterInitialization>();
        boot.AddComponent<DoNotDestroyOnLoad>();

        int frame = 0;
        bool askedToExit = false;
        while (frame < maxFrames && !EngineLoop.QuitRequested)
        {
            EngineLoop.RunFrames(1);
            frame++;
            if (!askedToExit && GameHook.Instance != null && GameHook.Instance.IsStarted && !GameHook.Instance.TransitioningTolevel)
            {
                Console.WriteLine("Host: the game has started in scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "; asking it to exit.");
                GameHook.Instance.ShouldExit = true;
                askedToExit = true;
            }
        }
        Console.WriteLine(EngineLoop.QuitRequested ? "Host: the game quit after " + frame + " frames." : "Host: stopped after " + frame + " frames without quitting.");
        return EngineLoop.QuitRequested ? 0 : 1;
    }
}
