/*
 * Exercises five level objects: a flip-switch puzzle, an item dispenser, carried lanterns, a
 * turning maze cube and a physics impulse. Each test builds inactive objects with Scene.Object and
 * writes their serialized private fields by name with Scene.Set. It then activates them, advances
 * the engine with EngineLoop.RunFrames and checks the resulting scene state. SharedTrigger carries
 * named triggers between objects, and a probe behaviour owns the test's listeners.
 */
using System.Collections.Generic;
using Playful.Assets.SuperLucky.Gameplay.Interactables;
using Playful.Events;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class LevelObjectTests
    {
        public LevelObjectTests()
        {
            // xUnit builds a new instance for each test, so the loop is reset before every test
            // and no frames or objects carry over.
            EngineLoop.Reset();
        }

        /// <summary>
        /// Builds a platform that stays inactive so the caller can wire it up first. It gets an
        /// Animator because the puzzle test checks that animator once the puzzle is solved.
        /// </summary>
        static FlipSwitchPlatform FlipPlatform(bool startBackwards)
        {
            var go = Scene.Object("Flip");
            go.AddComponent<Animator>();
            // Scene.Set returns its target, so field writes can be chained.
            var platform = Scene.Set(go.AddComponent<FlipSwitchPlatform>(), "StartBackwards", startBackwards);
            return Scene.Set(platform, "_sendTrigger", "");
        }

        [Fact]
        public void FlipSwitchPuzzleShowsTheRewardAndSendsItsTriggerOnlyOnceEveryFacingMatches()
        {
            // Against the solution { true, true }, b already matches while a does not until it is
            // flipped.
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
            // Counts every send of the manager's trigger; the probe object owns the subscription.
            SharedTrigger.Listen(listener, () => solved++, "flip_solved");
            foreach (var go in new[] { a.gameObject, b.gameObject, reward, manager.gameObject }) go.SetActive(true);

            // With a still unmatched, two frames pass without showing the reward or sending the
            // trigger.
            EngineLoop.RunFrames(2);
            Assert.False(reward.activeSelf);
            Assert.Equal(0, solved);

            a.ChangeFacing();
            EngineLoop.RunFrames(1);
            Assert.True(reward.activeSelf);
            Assert.True(solved > 0);
            // The solved puzzle turns off the animator of the platform just flipped.
            Assert.False(a.GetComponent<Animator>().enabled);
            EngineLoop.RunFrames(3); // it stays solved: the trigger went out once
            Assert.Equal(1, solved);

            // Flipping b after the solve still changes its facing from true to false.
            b.ChangeFacing();
            Assert.False(b.GetFacing());
        }
    
        [Fact]
        public void ItemDispenserRefillsATakenSpotAfterItsDelayAndClearsItsItemsWhenTurnedOff()
        {
            var prefab = new GameObject("Bomb"); // kept out of the scene's way, as a prefab
            prefab.SetActive(false);
            var dispenser = Scene.Object("Dispenser").AddComponent<ItemDispenser>();
            var first = Scene.Object("Spot0", dispenser.transform, new Vector3(0f, 0f, 0f));
            var spot = Scene.Object("Spot1", dispenser.transform, new Vector3(3f, 0f, 0f));
            foreach (var go in new[] { first, spot }) go.SetActive(true);
            Scene.Set(dispenser, "_itemPrefab", prefab);
            // Two spawn points, but only the second is expected to receive an item.
            Scene.Set(dispenser, "_spawnPoints", new List<Transform> { first.transform, spot.transform });
            dispenser.DispenseDelay = 2f;
            dispenser.gameObject.SetActive(true);
            EngineLoop.RunFrames(2);
            Assert.Equal(0, first.transform.childCount); // the first spot never dispenses
            Assert.Equal(1, spot.transform.childCount);
            var item = spot.transform.GetChild(0);
            // The dispensed item is placed at its spot's world position.
            Assert.Equal(new Vector3(3f, 0f, 0f), item.position);

            item.SetParent(null); // carried off
            // Ninety frames after the item is taken, the spot is still empty and short of the
            // two-second DispenseDelay.
            EngineLoop.RunFrames(90);
            Assert.Equal(0, spot.transform.childCount);
            EngineLoop.RunFrames(20); // two seconds on, a new one
            Assert.Equal(1, spot.transform.childCount);
            // The refill is a new instance, not the old item returned.
            Assert.NotSame(item, spot.transform.GetChild(0));

            // Switching the dispenser off removes what it has dispensed from the spots.
            dispenser.Active = false;
            EngineLoop.RunFrames(2);
            Assert.Equal(0, spot.transform.childCount);
        }
    
        [Fact]
        public void TakingOneLanternPutsOutTheOthersAndLosingItTakesThemAllAway()
        {
            var lanterns = new Lantern[3];
            for (int i = 0; i < 3; i++)
            {
                var go = Scene.Object("Lantern" + i, null, new Vector3(4f * i, 0f, 0f));
                // Each lantern has its own LocalEvents, as pickups in Scene.Trinket do, so the
                // pickup event sent to it has somewhere to go.
                go.AddComponent<LocalEvents>();
                var glass = Scene.Object("Glass", go.transform).AddComponent<MeshRenderer>();
                // A glass renderer with a real material gives each lantern something to fade.
                glass.sharedMaterial = new Material(Shader.Find("Standard"));
                glass.gameObject.SetActive(true);
                lanterns[i] = go.AddComponent<Lantern>();
                go.SetActive(true);
            }
            EngineLoop.RunFrames(1);

            // Picking up lantern 0 is expected to fade the other two and then deactivate them.
            lanterns[0].SendEvent(new PickupInteractionEvent(lanterns[0]));
            EngineLoop.RunFrames(60); // the others fade out, then go dark
            Assert.True(lanterns[0].gameObject.activeSelf);
            Assert.False(lanterns[1].gameObject.activeSelf || lanterns[2].gameObject.activeSelf);

            Object.Destroy(lanterns[0].gameObject); // the carried lantern is lost
            EngineLoop.RunFrames(2);
            // Unity's overloaded equality makes destroyed objects compare equal to null, so this
            // checks all three lanterns were destroyed.
            Assert.All(lanterns, l => Assert.True(l == null));
        }

        [Fact]
        public void MazeCubeFreezesWhatRidesOnItAndLocksItsLaddersWhileItTurns()
        {
            var cube = Scene.Object("Cube");
            var animator = cube.AddComponent<Animator>();
            var crate = Scene.Object("Crate", cube.transform).AddComponent<Rigidbody>();
            var ladder = Scene.Object("Ladder", cube.transform).AddComponent<ClimbingPole>();
            // The cube's Clockwise setting is expected to reach its animator parameter of the same
            // name.
            Scene.Set(cube.AddComponent<MazeGiantCubeSwitch>(), "Clockwise", false);
            foreach (var go in new[] { crate.gameObject, ladder.gameObject, cube }) go.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.False(animator.GetBool("Clockwise"));

            cube.SendMessage("AnimEvent"); // the turn animation starts
            // While turning, child bodies have their position frozen and child ladders are
            // disabled.
            Assert.Equal(RigidbodyConstraints.FreezePosition, crate.constraints);
            Assert.False(ladder.enabled);
            cube.SendMessage("AnimEvent"); // and stops
            Assert.Equal(RigidbodyConstraints.None, crate.constraints);
            Assert.True(ladder.enabled);
        }

        // A body that only reacts to its trigger stays still at start; with FireOnEnable it is pushed forward.
        [Fact]
        public void PhysicsImpulsePushesForwardAtStartOnlyWhenToldAndUpOnItsTrigger()
        {
            var still = Scene.Object("Debris").AddComponent<Rigidbody>();
            Scene.Set(still.gameObject.AddComponent<PhysicsImpulse>(), "ImpulseTrigger", "burst");
            var thrown = Scene.Object("Thrown").AddComponent<Rigidbody>();
            // This body has no named trigger and fires on enable instead.
            Scene.Set(Scene.Set(thrown.gameObject.AddComponent<PhysicsImpulse>(), "ImpulseTrigger", ""), "FireOnEnable", true);
            still.gameObject.SetActive(true);
            thrown.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Equal(Vector3.zero, still.velocity);
            // Enabling pushes the body along its forward axis at 7.
            Assert.Equal(new Vector3(0, 0, 7), thrown.velocity);

            SharedTrigger.Send("burst", still.gameObject);
            // The trigger pushes the body straight up at the same magnitude, within the send
            // itself, before any frame runs.
            Assert.Equal(new Vector3(0, 7, 0), still.velocity);
        }
    }

    // A plain behaviour that owns listeners in tests.
    public class MonoBehaviourProbe : MonoBehaviour
    {
    }
}
