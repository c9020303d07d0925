using System;
using System.Collections.Generic;
using System.Linq;
using Playful.SuperLucky.Startup;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestCollectionOrderer("Tests.GameCollectionsLast", "Tests")]

namespace Tests
{
    /// <summary>
    /// Starts the game once for the whole test run, as the host does: the boot scene's objects, then
    /// frames until GameHook reports the game started. The game keeps its own statics, so it is
    /// started only once; the tests that use it are in the "Game" collections, which run last.
    /// </summary>
    public static class GameBoot
    {
        public static readonly List<string> Log = new List<string>();
        static bool _booted;

        public static void Ensure()
        {
            if (_booted)
            {
                return;
            }
            _booted = true;
            EngineLoop.Reset();
            Application.logMessageReceived += (text, stack, type) => Log.Add(text);
            // A fresh install: no saves left by an earlier run (the game keeps them under Application.dataPath).
            string saves = System.IO.Path.Combine(Application.dataPath, "SavesDir");
            if (System.IO.Directory.Exists(saves)) System.IO.Directory.Delete(saves, true);
            var boot = new GameObject("GameHook");
            boot.AddComponent<GameHook>();
            boot.AddComponent<LoadNextLevelAfterInitialization>();
            boot.AddComponent<DoNotDestroyOnLoad>();
            RunUntil(() => GameHook.Instance.IsStarted && !GameHook.Instance.TransitioningTolevel, 3000);
        }

        /// <summary>
        /// Runs frames until the condition holds; fails after the given number of frames.
        /// </summary>
        public static void RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                EngineLoop.RunFrames(1);
            }
            if (!condition())
            {
                throw new TimeoutException("Condition not reached in " + maxFrames + " frames");
            }
        }
    }

    /// <summary>
    /// Runs the test collections named "Game..." after all others, in name order and "Game Exit" last,
    /// so that tests which reset the engine never run after the game has started or ended.
    /// </summary>
    public class GameCollectionsLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.StartsWith("Game") ? 1 : 0).ThenBy(c => c.DisplayName == "Game Exit").ThenBy(c => c.DisplayName);
        }
    }
}
