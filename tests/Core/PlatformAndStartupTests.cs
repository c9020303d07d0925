/*
 * Runs startup components, the DelayedWork queue and the standalone lifecycle manager directly on
 * a reset frame loop, without booting the game. The tests check when delayed activation and random
 * choice happen after start, that queued work waits while DelayedWork is disabled, and that work
 * whose owner was destroyed is dropped. They also check that focus changes raise one suspend per
 * loss and one resume per return.
 */
using System;
using System.Collections.Generic;
using Playful.PlatformLifecycle;
using Playful.SuperLucky.Startup;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
    public class PlatformAndStartupTests
    {
        public PlatformAndStartupTests()
        {
            EngineLoop.Reset();
        }

        [Fact]
        public void StartupComponentsAndDelayedWorkRunFromTheFrameLoop()
        {
            var target = new GameObject("Target");
            target.SetActive(false);
            var activator = new GameObject("Activator").AddComponent<ActivateObjectAfterDelay>();
            activator.ToSetActive = target;
            // At 50 engine frames a second, 0.1 s is 5 frames: the target is still inactive after
            // 2 frames and active after 7.
            activator.DelayTime = 0.1f;

            var choice = new GameObject("Choice");
            choice.SetActive(false);
            var randomHost = new GameObject("Random");
            randomHost.SetActive(false);
            var random = randomHost.AddComponent<EnableRandomGameObject>();
            // _enableChoices is private, so the single choice is set by reflection while the host
            // is inactive, before its start can run.
            typeof(EnableRandomGameObject).GetField("_enableChoices", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(random, new List<GameObject> { choice });
            randomHost.SetActive(true);

            int work = 0;
            DelayedWork.AddSingle(new DelayedWorkAction(activator, () => work++));

            EngineLoop.RunFrames(2);
            Assert.False(target.activeSelf);
            Assert.True(choice.activeSelf);
            // random == null uses the engine's overloaded equality, which is true once the
            // component has been destroyed.
            Assert.True(random == null, "EnableRandomGameObject removes itself after its pick on start");
            Assert.Equal(1, work);

            EngineLoop.RunFrames(5);
            Assert.True(target.activeSelf);
        }

        [Fact]
        public void DelayedWorkWaitsWhileDisabledAndDropsWorkOfDestroyedObjects()
        {
            var owner = new GameObject("Owner").AddComponent<ActivateObjectAfterDelay>();
            var gone = new GameObject("Gone").AddComponent<ActivateObjectAfterDelay>();
            int ownerWork = 0, goneWork = 0;
            DelayedWork.AddRepeated(new DelayedWorkAction(owner, () => ownerWork++));
            DelayedWork.AddRepeated(new DelayedWorkAction(gone, () => goneWork++));
            // Destroy takes effect at the end of the frame; gone's work cannot run before then
            // because DelayedWork is disabled on the next line.
            UnityEngine.Object.Destroy(gone.gameObject);
            DelayedWork.SetEnabled(false);
            EngineLoop.RunFrames(3);
            Assert.Equal(0, ownerWork);

            DelayedWork.SetEnabled(true);
            EngineLoop.RunFrames(3);
            // Repeated work runs at least once per frame, so three frames give at least 3 runs,
            // while the destroyed owner's work never runs.
            Assert.True(ownerWork >= 3);
            Assert.Equal(0, goneWork);
        }

        [Fact]
        public void StandaloneLifecycleRaisesSuspendAndResumeOnFocusChangesOnly()
        {
            var lifecycle = new StandaloneLifecycleManager();
            int suspends = 0;
            var resumes = new List<ResumeEventArgs>();
            lifecycle.OnSuspend += (s, e) => suspends++;
            lifecycle.OnResume += (s, e) => resumes.Add(e);
            var focus = GameObject.Find("_FocusBehaviour");

            focus.SendMessage("OnApplicationFocus", true);
            // A focus gain while the game is not suspended raises nothing.
            Assert.Equal(0, suspends);
            focus.SendMessage("OnApplicationFocus", false);
            focus.SendMessage("OnApplicationFocus", false);
            // A second focus loss while already suspended is not counted again.
            Assert.Equal(1, suspends);
            Assert.True(lifecycle.IsSuspended());
            focus.SendMessage("OnApplicationFocus", true);
            Assert.Single(resumes);
            // The single resume reports how long the game was suspended, a non-negative number of
            // seconds.
            Assert.True(resumes[0].SecondsSuspended >= 0f);
            Assert.False(lifecycle.InBackground());
        }
    }
}
