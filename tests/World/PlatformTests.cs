/*
 * Exercises the level's platforms one at a time in a stepped engine loop. Each test builds objects
 * inactive through Scene, sets their serialized fields, activates them, then runs EngineLoop a
 * fixed number of frames and checks position, rotation, visibility or the events raised. The frame
 * counts stand for time: 20 frames are 0.4 s, so each frame is 0.02 s. Pausing is done by adding a
 * time modifier of zero keyed to a PauseMenu object, and it ends when that object is destroyed.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Gameplay.Platforms;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using SuperLucky.Gameplay.Platforms;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so the constructor's reset runs before each
    /// test.
    /// </summary>
    public class PlatformTests
    {
        public PlatformTests()
        {
            // Resetting here keeps frames and timings counted by one test out of the next.
            EngineLoop.Reset();
        }

        /// <summary>
        /// The object stays inactive until the caller activates it, so any fields set in between
        /// are in place before Awake and OnEnable run.
        /// </summary>
        static T Platform<T>(string name, Vector3 position, Transform parent = null) where T : Component
        {
            var go = Scene.Object(name, parent, position);
            return go.AddComponent<T>();
        }

        // A ghost platform as the level holds it: its mesh, and its collider on the small-detail layer that the lights look for.
        static GhostLightReceiver GhostPlatform(Vector3 position)
        {
            var go = Scene.Object("GhostPlatform", null, position);
            go.layer = LayerMask.NameToLayer("DetailSmall");
            go.AddComponent<BoxCollider>();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("SuperLucky/Ghost"));
            var receiver = go.AddComponent<GhostLightReceiver>();
            // The collider follows the platform's visibility, which the first test checks through
            // isTrigger.
            Scene.Set(receiver, "_shouldToggleCollision", true);
            Scene.Activate(go);
            return receiver;
        }

        /// <summary>
        /// A light at the origin that widens when the named shared trigger arrives; its field is
        /// set before it is activated.
        /// </summary>
        static GhostLightSource GhostLight(string blastTrigger)
        {
            var light = Platform<GhostLightSource>("GhostLight", Vector3.zero);
            Scene.Set(light, "_listenForBlastTrigger", blastTrigger);
            Scene.Activate(light.gameObject);
            return light;
        }

        [Fact]
        public void GhostPlatformInTheLightWhenTheLevelOpensAppearsOnceThePlayerIsThere()
        {
            var platform = GhostPlatform(new Vector3(1f, 0f, 0f));
            GhostLight("local_lightning");
            EngineLoop.RunFrames(10); // the light finds the platform before the player is placed
            Scene.Player(new Vector3(0f, 0f, -5f));
            EngineLoop.RunFrames(60);
            // A visible platform has its renderer enabled and its collider solid rather than a
            // trigger.
            Assert.Equal(GhostLightReceiver.Visibility.Visible, platform.CurrentVisibility);
            Assert.True(platform.GetComponent<MeshRenderer>().enabled && !platform.GetComponent<BoxCollider>().isTrigger);
        }

        [Fact]
        public void LightningWidensTheGhostLightAndRevealsThePlatformsItNowReaches()
        {
            // Here the player exists before the platform and the light, unlike the first test.
            Scene.Player(new Vector3(0f, 0f, -5f));
            // Four units from the light, so outside the passive one-unit reach noted below.
            var platform = GhostPlatform(new Vector3(4f, 0f, 0f));
            var light = GhostLight("local_lightning");
            EngineLoop.RunFrames(400); // the passive light reaches one unit
            Assert.Equal(GhostLightReceiver.Visibility.Invisible, platform.CurrentVisibility);

            // The same trigger name the light was built to listen for.
            SharedTrigger.Send(light, "local_lightning");
            EngineLoop.RunFrames(60);
            Assert.Equal(GhostLightReceiver.Visibility.Visible, platform.CurrentVisibility);
            Assert.True(platform.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void MovingPlatformRestsAtEachEndThenEasesAcrossAndReportsEachStage()
        {
            var level = new GameObject("Level").transform;
            var start = Scene.Object("Start", level, Vector3.zero);
            var end = Scene.Object("End", level, new Vector3(10f, 0f, 0f));
            var platform = Platform<PlatformMoving>("Platform", Vector3.zero, level);
            platform.StartPoint = start;
            platform.EndPoint = end;
            platform.TranslationTime = 1f;
            platform.ForwardDelay = 0.5f;
            platform.BackwardDelay = 0.5f;
            platform.FallWarningDelay = 0.2f;
            platform.UpEffect = platform.DownEffect = platform.FallWarningEffect = platform.RumbleUpEffect = platform.RumbleDownEffect = "";
            var stages = new List<PlatformActionType>();
            // Records the ActionType of each PlatformActionEvent in the order they arrive.
            platform.Events.RegisterEventHandler<PlatformActionEvent>(e => stages.Add(e.ActionType));
            int warnings = 0;
            platform.Events.RegisterEventHandler<PlatformMovingFallWarningEvent>(e => warnings++);
            platform.gameObject.SetActive(true);

            // At 0.4 s the 0.5 s ForwardDelay has not passed, but the 0.2 s FallWarningDelay has,
            // so exactly one warning has fired.
            EngineLoop.RunFrames(20); // 0.4 s: resting at the start
            Assert.Equal(0f, platform.transform.position.x, 3);
            Assert.Equal(new[] { PlatformActionType.OnEndMovement, PlatformActionType.OnEndMovementTranslation, PlatformActionType.OnBeginRumble }, stages);
            Assert.Equal(1, warnings);

            // 55 frames is 1.1 s in total, about 0.6 s into the one-second crossing; the wide
            // range allows for the eased curve.
            EngineLoop.RunFrames(35); // about half way across, on the eased curve
            Assert.InRange(platform.transform.position.x, 3f, 7f);
            Assert.Contains(PlatformActionType.OnBeginMovement, stages);

            // 85 frames is 1.7 s, past the crossing's end at 1.5 s, so OnEndMovement has now been
            // raised twice.
            EngineLoop.RunFrames(30); // arrived and resting at the end
            Assert.Equal(10f, platform.transform.position.x, 3);
            Assert.Equal(2, stages.FindAll(s => s == PlatformActionType.OnEndMovement).Count);
        }

        [Fact]
        public void PlatformsStandStillWhileTheGameIsPausedAndResumeWhereTheyStopped()
        {
            var spinner = Platform<PlatformRotating>("Spinner", Vector3.zero);
            spinner.gameObject.AddComponent<Rigidbody>();
            Scene.Set(spinner, "_rotationPerSecond", 90f);
            spinner.gameObject.SetActive(true);
            // 50 steps of 0.02 s at 90 degrees per second come to 90 degrees.
            EngineLoop.RunFrames(51); // fifty physics steps after Start: a quarter turn
            Assert.Equal(90f, spinner.transform.eulerAngles.y, 1);

            var pauseMenu = new GameObject("PauseMenu");
            // With a time scale of zero the spinner holds at 90 degrees for all 50 frames.
            TimeController.AddModifier(pauseMenu, 0f, 0);
            EngineLoop.RunFrames(50);
            Assert.Equal(90f, spinner.transform.eulerAngles.y, 1);

            Object.Destroy(pauseMenu); // the pause ends with its menu, time runs again from the next frame on
            // Once time runs again it turns another quarter, from 90 to 180 degrees.
            EngineLoop.RunFrames(52);
            Assert.Equal(180f, spinner.transform.eulerAngles.y, 1);
        }
    
        [Fact]
        public void SinkingPlatformWaitsSinksRisesAgainAndHoldsStillWhileTheGameIsPaused()
        {
            var player = Scene.Player(new Vector3(0f, 1f, 0f));
            var platform = Platform<PlatformSinking>("Sinking", Vector3.zero);
            // The platform receives the landing events through its own LocalEvents.
            platform.gameObject.AddComponent<LocalEvents>();
            platform.gameObject.AddComponent<Rigidbody>();
            // One second to sink; the checks below show the drop is five units.
            Scene.Set(platform, "_sinkDuration", 1f);
            platform.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);

            platform.SendEvent(new PlayerCollisionEvent(player, null, Vector3.up)); // the player lands on it
            platform.SendEvent(new PlayerCollisionEvent(player, null, Vector3.up));
            // 95 frames is 1.9 s, still inside the two-second grace, so the platform has not
            // moved.
            EngineLoop.RunFrames(95); // two seconds' grace
            Assert.Equal(0f, platform.transform.position.y, 3);
            // 150 frames is 3.0 s: two seconds of grace plus the one-second sink to y -5.
            EngineLoop.RunFrames(55); // down it goes, five units in a second
            Assert.Equal(-5f, platform.transform.position.y, 2);

            var pauseMenu = new GameObject("PauseMenu");
            TimeController.AddModifier(pauseMenu, 0f, 0);
            // 8 s paused, longer than the five-second wait below, so a rise here would mean the
            // pause had no effect.
            EngineLoop.RunFrames(400);
            Assert.Equal(-5f, platform.transform.position.y, 2);
            Object.Destroy(pauseMenu);
            // 310 frames is 6.2 s: five seconds held down, then one second rising back to 0.
            EngineLoop.RunFrames(310); // five seconds down, then a second to rise
            Assert.Equal(0f, platform.transform.position.y, 2);
        }

        [Fact]
        public void FallingPlankTipsOverOnceIntoItsRestPose()
        {
            var plank = Scene.Object("Plank", null, new Vector3(0f, 4f, 0f));
            plank.AddComponent<LocalEvents>();
            var rest = Scene.Object("Rest", null, new Vector3(2f, 0f, 0f));
            // A rest pose of -90 degrees about z, which eulerAngles later reports as 270.
            rest.transform.rotation = Quaternion.Euler(0f, 0f, -90f);
            var falling = plank.AddComponent<FallingPlank>();
            falling.RestAnchor = rest.transform;
            falling.TransformToMove = plank.transform;
            falling.FallDuration = 1f;
            plank.SetActive(true);
            EngineLoop.RunFrames(1);

            falling.SendEvent(new DamageInteractionEvent(falling)); // knocked
            // 25 frames is 0.5 s of the 1 s FallDuration, so the plank is midway from (0,4) to
            // (2,0), at (1,2).
            EngineLoop.RunFrames(25); // half way by half time
            Assert.Equal(1f, plank.transform.position.x, 2);
            Assert.Equal(2f, plank.transform.position.y, 2);
            // By 1.1 s the fall is over and the plank sits exactly on the rest anchor's position
            // and rotation.
            EngineLoop.RunFrames(30);
            Assert.Equal(new Vector3(2f, 0f, 0f), plank.transform.position);
            Assert.Equal(270f, plank.transform.eulerAngles.z, 1);
        }
    
        [Fact]
        public void BobbingPlatformFollowsItsSineAboutWhereItWasPlaced()
        {
            // With isAdditive false the height swings about the placed y of 3 by BobHeight 2,
            // between 5 and 1.
            var bobbing = Platform<PlatformSineBobbing>("Bobbing", new Vector3(0f, 3f, 0f));
            bobbing.gameObject.AddComponent<Rigidbody>();
            bobbing.BobHeight = 2f;
            bobbing.Interval = Mathf.PI; // one bob every two seconds
            bobbing.isAdditive = false;
            // The older bobber, moved through its body as well.
            var sine = Platform<Playful.SuperLucky.Animators.SineBobber>("SineBobber", new Vector3(4f, 3f, 0f));
            sine.gameObject.AddComponent<Rigidbody>();
            sine.BobHeight = 2f;
            sine.Interval = Mathf.PI;
            sine.isAdditive = false;
            bobbing.gameObject.SetActive(true);
            sine.gameObject.SetActive(true);
            // 25 frames after the first is 0.5 s, a quarter of the two-second bob, which puts it
            // at the top, 3 + 2.
            EngineLoop.RunFrames(26); // a quarter bob: at the top
            Assert.Equal(5f, bobbing.transform.position.y, 1);
            Assert.Equal(5f, sine.transform.position.y, 1);
            // 50 more frames bring it to 1.5 s, three quarters of the bob, at the bottom, 3 - 2.
            EngineLoop.RunFrames(50); // the bottom
            Assert.Equal(1f, bobbing.transform.position.y, 1);
            Assert.Equal(1f, sine.transform.position.y, 1);
        }
    }
}
