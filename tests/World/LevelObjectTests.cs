using Playful.Assets.SuperLucky.Gameplay.Interactables;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class LevelObjectTests
    {
        public LevelObjectTests()
        {
            EngineLoop.Reset();
        }

        static FlipSwitchPlatform FlipPlatform(bool startBackwards)
        {
            var go = Scene.Object("Flip");
            go.AddComponent<Animator>();
            var platform = Scene.Set(go.AddComponent<FlipSwitchPlatform>(), "StartBackwards", startBackwards);
            return Scene.Set(platform, "_sendTrigger", "");
        }

        [Fact]
        public void FlipSwitchPuzzleShowsTheRewardAndSendsItsTriggerOnlyOnceEveryFacingMatches()
        {
            var a = FlipPlatform(true);
            var b = FlipPlatform(false);
            var reward = Scene.Object("Reward");
            var manager = Scene.Object("Manager").AddComponent<FlipSwitchManager>();
            Scene.Set(manager, "SwitchPlatforms", new[] { a, b });
            Scene.Set(manager, "Solution", new[] { true, true });
            Scene.Set(manager, "PuzzleReward", reward);
            Scene.Set(manager, "_sendTrigger", "flip_solved");
            int solved = 0;
            var listener = new GameObject("Listener").AddComponent<MonoBehaviourProbe>();
            SharedTrigger.Listen(listener, () => solved++, "flip_solved");
            foreach (var go in new[] { a.gameObject, b.gameObject, reward, manager.gameObject }) go.SetActive(true);

            EngineLoop.RunFrames(2);
            Assert.False(reward.activeSelf);
            Assert.Equal(0, solved);

            a.ChangeFacing();
            EngineLoop.RunFrames(1);
            Assert.True(reward.activeSelf);
            Assert.True(solved > 0);
            Assert.False(a.GetComponent<Animator>().enabled);

            b.ChangeFacing();
            Assert.False(b.GetFacing());
        }
    }

    // A plain behaviour that owns listeners in tests.
    public class MonoBehaviourProbe : MonoBehaviour
    {
    }
}
