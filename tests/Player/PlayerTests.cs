/*
 * Tests drive the player through a real level load. Each test builds a PlayerScene: its
 * constructor attaches a pad and loads the level, and the scene's objects are rebuilt on every
 * load. A test may pass an action that adds more motors or objects before the player activates.
 * The tests then set pad controls, advance engine frames, and assert on position, controller
 * state, active motor and health. Button taps always follow the same order: set the value to 1,
 * run a couple of frames, set it back to 0. Disposing each scene returns to the title and clears
 * checkpoints, so every test starts from the level's opening.
 */
using System.Collections.Generic;
using InControl;
using Playful.Events;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel. These tests share one booted
    /// game, the InputManager and the static checkpoint state, so they have to run one after
    /// another.
    /// </summary>
    [Collection("Game Player")]
    public class PlayerTests
    {
        static void Frames(int n) { EngineLoop.RunFrames(n); }

        /// <summary>
        /// Sends one point of damage whose source is the player's own transform. The tests below
        /// show that a Default hit landing during a hit freeze is refused, while a BottomlessPit
        /// hit still counts.
        /// </summary>
        static void Hurt(PlayerController player, DamageType type = DamageType.Default)
        {
            player.SendEvent(new DamageInteractionEvent(player.transform, type, 1));
        }

        [Fact]
        public void TheStickWalksThePlayerAndJumpAndBurrowSwitchItsStateAndMotorAndARunningDiveLandsInASlide()
        {
            // The extra action runs inside Build before the player object is activated, so these
            // added motors wake up together with the ones Build adds.
            using (var s = new PlayerScene(scene =>
            {
                var slide = scene.Player.gameObject.AddComponent<PlayerSlideMotor>();
                // StatesForMotor ties the motor to a controller state; the assertions below expect
                // ActiveMotor to follow ControllerState through these lists.
                PlayerScene.Set(slide, "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Sliding });
                PlayerScene.Set(slide, "_slideParticleSystems", new List<ParticleSystem>());
                // A ParticleSystem on a child object named SmokeTrailAttach, parented to the
                // player's transform.
                PlayerScene.Object("SmokeTrailAttach", Vector3.zero, scene.P).AddComponent<ParticleSystem>();
                PlayerScene.Set(scene.Player.gameObject.AddComponent<PlayerBurrowMotor>(), "StatesForMotor",
                    new List<PlayerControllerState> { PlayerControllerState.Burrowing });
            }))
            {
                // From the level's start the player stands on its floor: 8 s on, it has neither sunk nor fallen below the
                // level's DeathY and lost a heart.
                for (int i = 0; i < 400; i++) { Frames(1); Assert.Equal(0f, s.P.position.y, 3); }
                // Nothing has hurt the player yet, so it still has the 3 hearts Build gives it.
                Assert.Equal(3, s.Player.Health.CurrentHealth);
                var start = s.P.position;
                // A full push right for 30 frames must carry the player more than 2 units along +x
                // and keep z at 0 to two places. The stick stays held from here until the slide.
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                Frames(30);
                Assert.True(s.P.position.x - start.x > 2f, "walked right: " + s.P.position);
                Assert.Equal(0f, s.P.position.z, 2);
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);

                // A two-frame tap of Action1 is a jump. After it the player is in the air with a
                // Normal jump, and it is higher 5 frames later.
                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                Assert.Equal(PlayerMoveState.InAir, s.Player.MoveState);
                Assert.Equal(PlayerJumpType.Normal, s.Player.JumpType);
                float y = s.P.position.y;
                Frames(5);
                Assert.True(s.P.position.y > y, "rising");

                // Over a pit, burrow dives: the controller's state change hands the player to the dive motor; landing, still
                // running, slides, and the slide ends.
                s.Floor.SetActive(false);
                // The burrow press waits until the player is descending over the open pit, for at
                // most 100 frames. Diving must then start within 30 frames of pressing the right
                // trigger.
                GameBoot.RunUntil(() => s.Player.Velocity.y < 0f, 100);
                s.Pad.GetControl(InputControlType.RightTrigger).SetValue(1f);
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Diving, 30);
                s.Pad.GetControl(InputControlType.RightTrigger).SetValue(0f);
                Assert.IsType<PlayerDiveMotor>(s.Player.ActiveMotor);
                // While the floor is off, 30 more frames pass and the dive still holds.
                Frames(30);
                Assert.Equal(PlayerControllerState.Diving, s.Player.ControllerState);
                // The floor returns while the stick is still held right, so the player lands
                // running. The test expects Sliding with the slide motor, not Default.
                s.Floor.SetActive(true);
                GameBoot.RunUntil(() => s.Player.ControllerState != PlayerControllerState.Diving, 300);
                Assert.Equal(PlayerControllerState.Sliding, s.Player.ControllerState);
                Assert.IsType<PlayerSlideMotor>(s.Player.ActiveMotor);
                Frames(5);
                Assert.Equal(PlayerControllerState.Sliding, s.Player.ControllerState);
                // Releasing the stick lets the slide end. The player is back in Default with the
                // default motor within 300 frames.
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Default, 300);
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);

                // Once it stands again, on muddy ground the burrow button takes the player under it: the burrow motor's
                // casts find the mud ahead and below.
                s.WaitForPlayer();
                // The muddy modifier is added to the live floor after the player stands again. The
                // floor's earlier burrow press over the pit had given a dive instead.
                s.Floor.AddComponent<SurfaceModifier>().Type = SurfaceType.Muddy;
                s.Pad.GetControl(InputControlType.RightTrigger).SetValue(1f);
                // The press must switch the state to Burrowing within 10 frames.
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Burrowing, 10);
                s.Pad.GetControl(InputControlType.RightTrigger).SetValue(0f);
                Assert.IsType<PlayerBurrowMotor>(s.Player.ActiveMotor);
            }
        }

        // The camera's tracking target follows the player, below it in a jump; its sphere is a trigger, which the game's
        // queries (the double jump's ray, the ground trace) miss, as the project's physics settings have them.
        [Fact]
        public void ADoubleJumpLandsOnTheFloorAndWalkingIntoAPoleGrabsItTheStickClimbsItAndJumpLeavesIt()
        {
            // The extra action captures the pole, so the test can check that the player's
            // ActivePole is this very component. The trigger box is 200 tall and centred at x = 3.
            // Its anchors, 100 below and 100 above, bound the climbable span.
            ClimbingPole pole = null;
            using (var s = new PlayerScene(scene =>
            {
                var go = PlayerScene.Object("Pole", new Vector3(3f, 0f, 0f));
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1f, 200f, 1f);
                pole = go.AddComponent<ClimbingPole>();
                pole.StartAnchor = PlayerScene.Object("Bottom", new Vector3(3f, -100f, 0f), go.transform).transform;
                pole.EndAnchor = PlayerScene.Object("Top", new Vector3(3f, 100f, 0f), go.transform).transform;
                go.SetActive(true);
            }))
            {
                // More than MinHeightToDoubleJump over the floor, jump again: the double jump's ray down finds the floor, not the
                // player's own body or the camera's target under it.
                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                // The second tap waits until the player is half a unit above
                // MinHeightToDoubleJump, so the height check cannot fail by a small margin.
                GameBoot.RunUntil(() => s.P.position.y > s.Player.MinHeightToDoubleJump + 0.5f, 100);
                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                Assert.Equal(PlayerJumpType.Double, s.Player.JumpType);
                Assert.True(s.Player.DoubleJumpUsed);
                // It comes down on its floor where it jumped, and stays there.
                GameBoot.RunUntil(() => s.Player.MoveState == PlayerMoveState.Grounded, 200);
                Frames(50);
                Assert.Equal(PlayerMoveState.Grounded, s.Player.MoveState);
                Assert.Equal(0f, s.P.position.y, 3);
                // No stick input was given, so after the double jump the player lands where it
                // started, at x = 0 and y = 0.
                Assert.Equal(0f, s.P.position.x, 2);

                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                // Walking right toward the pole at x = 3 must grab it within 60 frames. Releasing
                // the stick right after the grab must not let go of the pole.
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Climbing, 60);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                Assert.Same(pole, s.Player.ActivePole);
                Assert.IsType<PlayerPoleClimbingMotor>(s.Player.ActiveMotor);
                Frames(5);
                float y = s.P.position.y;
                // Twenty frames of stick-up raise the player more than one unit. x stays at the
                // pole's 3, so climbing moves only along the pole's axis.
                s.Pad.GetControl(InputControlType.LeftStickUp).SetValue(1f);
                Frames(20);
                s.Pad.GetControl(InputControlType.LeftStickUp).SetValue(0f);
                Assert.True(s.P.position.y > y + 1f, "climbed: " + s.P.position);
                Assert.Equal(3f, s.P.position.x, 2);

                // Jumping off the pole clears ActivePole and returns control to the default motor,
                // with the jump type ClimbUp.
                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                Assert.Equal(PlayerControllerState.Default, s.Player.ControllerState);
                Assert.Null(s.Player.ActivePole);
                Assert.Equal(PlayerJumpType.ClimbUp, s.Player.JumpType);
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);
            }
        }

        // A player running at a climbable wall is stopped at its face; jumping, it falls against it with the stick still pushing
        // into it and grabs it: the wall motor traces the wall and holds the player its offset (0.45) off the face.
        [Fact]
        public void RunningAtAClimbableWallStopsThePlayerFallingAgainstItGrabsItAndJumpLeavesIt()
        {
            using (var s = new PlayerScene(scene =>
            {
                var wall = PlayerScene.Object("Wall", new Vector3(3f, 0f, 0f)); // its face at x = 2.5
                wall.AddComponent<BoxCollider>().size = new Vector3(1f, 20f, 4f);
                wall.AddComponent<SurfaceModifier>().IsWalkingWall = true;
                wall.SetActive(true);
                scene.Player.Collider.radius = 0.4f; // the capsule fits within the wall motor's hold off the face
                PlayerScene.Set(scene.Player.gameObject.AddComponent<PlayerWallClimbingMotor>(), "StatesForMotor",
                    new List<PlayerControllerState> { PlayerControllerState.OnWalkingWall });
            }))
            {
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                Frames(60);
                // Grounded and stopped at the face, so the stick is still pushing and the jump
                // below starts from against the wall.
                Assert.Equal(2.1f, s.P.position.x, 2); // its side (0.4 off its centre) at the face
                Assert.Equal(PlayerMoveState.Grounded, s.Player.MoveState);

                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                GameBoot.RunUntil(() => s.Player.Velocity.y < 0f, 100);
                // Once the player is falling, the grab must happen within 10 frames while the
                // stick pushes into the wall.
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.OnWalkingWall, 10);
                // The stick is released after the grab; 20 frames later the player must still be
                // holding the wall.
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                Frames(20);
                Assert.Equal(PlayerControllerState.OnWalkingWall, s.Player.ControllerState);
                Assert.IsType<PlayerWallClimbingMotor>(s.Player.ActiveMotor);
                // The face at x = 2.5 minus the hold of 0.45 puts the player's centre at 2.05.
                // That is 0.05 nearer the wall than when it stood on the ground, at 2.5 − 0.4 =
                // 2.1.
                Assert.Equal(2.05f, s.P.position.x, 3);

                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                Assert.Equal(PlayerControllerState.Default, s.Player.ControllerState);
                // A jump off the wall drops the wall state and is typed ClimbingWall.
                Assert.Equal(PlayerJumpType.ClimbingWall, s.Player.JumpType);
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);
            }
        }

        [Fact]
        public void APerchPointPullsThePlayerOntoItAndJumpLeavesIt()
        {
            using (var s = new PlayerScene())
            {
                // Unlike the extras, the perch is added to the running scene. It is built
                // inactive, two units right of the player with a 100-tall trigger box, and
                // switched on only once its components are in place.
                var perch = PlayerScene.Object("Perch", s.P.position + new Vector3(2f, 0f, 0f));
                var box = perch.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1f, 100f, 1f);
                perch.AddComponent<PlayerPerchPoint>();
                perch.SetActive(true);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Perching, 60);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                Assert.IsType<PlayerPerchingMotor>(s.Player.ActiveMotor);
                // Perching first hands control to the perching motor, then pulls the player to
                // within 0.1 of the perch's own position in at most 100 frames.
                GameBoot.RunUntil(() => Vector3.Distance(s.P.position, perch.transform.position) < 0.1f, 100);

                s.Pad.Action1.SetValue(1f);
                Frames(2);
                s.Pad.Action1.SetValue(0f);
                Assert.Equal(PlayerControllerState.Default, s.Player.ControllerState);
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);
                // Jumping off the perch leaves the player moving upward with the default motor.
                Assert.True(s.Player.Velocity.y > 0f);
            }
        }

        [Fact]
        public void ALockedPlayerIgnoresTheStick()
        {
            using (var s = new PlayerScene())
            {
                // The GameObject serves as the lock's owner. Removing the lock with that same
                // owner is what frees the input.
                var lockOwner = new GameObject("Lock");
                s.Player.AddInputLock(lockOwner);
                var start = s.P.position;
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                Frames(20);
                // During 20 locked frames with the stick held, x must not move beyond three
                // decimal places.
                Assert.Equal(start.x, s.P.position.x, 3);
                s.Player.RemoveInputLock(lockOwner);
                // The stick is still held when the lock is removed, so the next 20 frames must
                // carry the player more than a unit right.
                Frames(20);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                Assert.True(s.P.position.x > start.x + 1f);
            }
        }

        // A level with a checkpoint flag at x = 3 that the player walks through.
        static PlayerScene CheckpointLevel(System.Action<PlayerScene> extra = null)
        {
            // The extra action captures the checkpoint so the walk below can wait on its Triggered
            // flag. The flag sits under a Checkpoints parent, and the caller's extra runs after
            // the flag is built.
            CheckpointTrigger checkpoint = null;
            var s = new PlayerScene(scene =>
            {
                var flag = PlayerScene.Object("Checkpoint01", new Vector3(3f, 0f, 0f), new GameObject("Checkpoints").transform);
                var box = flag.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1f, 100f, 1f);
                checkpoint = flag.AddComponent<CheckpointTrigger>();
                flag.SetActive(true);
                extra?.Invoke(scene);
            });
            // The player walks right until the flag at x = 3 triggers, within 100 frames. The
            // manager must then hold the flag's position and this level's name.
            s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
            GameBoot.RunUntil(() => checkpoint.Triggered, 100);
            s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
            Assert.Equal(new Vector3(3f, 0f, 0f), CheckpointManager.CheckpointPosition);
            Assert.Equal(PlayerScene.Level, CheckpointManager.CheckpointScene);
            // The caller owns the returned scene and must dispose it.
            Frames(20);
            return s;
        }

        static void ReloadedAtTheCheckpoint(PlayerScene s)
        {
            // Build ran once when the scene was created, so Builds == 2 means the first reload has
            // finished. A later reload is awaited inline with Builds == 3.
            GameBoot.RunUntil(() => s.Builds == 2, 1000);
            s.WaitForPlayer();
            // The reloaded player stands at the flag's x = 3 and has all 3 hearts back.
            Assert.Equal(3f, s.P.position.x, 3);
            Assert.Equal(0f, s.P.position.z, 3);
            Assert.Equal(3, s.Player.Health.CurrentHealth);
        }

        [Fact]
        public void DamageTakesHeartsAndTheLastOneKillsShowsTheDeathScreenAndRespawnsAtTheLastCheckpoint()
        {
            using (var s = CheckpointLevel())
            {

                // The first hit takes a heart at once, from 3 to 2.
                Hurt(s.Player);
                Assert.Equal(2, s.Player.Health.CurrentHealth);
                // Sixty frames pass between hits so that each one lands. The freeze test below
                // shows that hits are refused while the player is frozen.
                Frames(60);
                Hurt(s.Player);
                Frames(60);
                Assert.Equal(1, s.Player.Health.CurrentHealth);
                // Lives are read before the last heart goes, so the check below can expect exactly
                // one life taken by this death.
                var lives = SuperLuckyRecordManager.Instance.ProfileStats.TotalLives;
                int livesBefore = lives.GetIntValue();
                var dying = s.Player;
                Hurt(dying);
                Assert.Equal(PlayerControllerState.Dead, dying.ControllerState);
                Assert.True(dying.IsDead);
                // A dead player refuses a requested state change: SetDesiredControllerState
                // returns false.
                Assert.False(dying.SetDesiredControllerState(PlayerControllerState.Diving));
                Assert.Equal(livesBefore - 1, lives.GetIntValue());

                // With lives on, the death shows the death screen; then the level goes on: it reloads, the new player
                // starts at the checkpoint with full health, and the screen is gone.
                GameBoot.RunUntil(() => GameHook.Instance.DeathScreen != null && GameHook.Instance.DeathScreen.gameObject.activeSelf, 500);
                ReloadedAtTheCheckpoint(s);
                // The reload builds a new PlayerController; the dying one is kept only for this
                // comparison.
                Assert.NotSame(dying, s.Player);
                Assert.False(GameHook.Instance.DeathScreen.gameObject.activeSelf);
            }
        }

        [Fact]
        public void AHitFreezesThePlayerAndHitsDuringTheFreezeAreRefusedButAPitStillHurts()
        {
            using (var s = new PlayerScene())
            {
                // A hit freezes movement. A second Default hit during the freeze leaves health at
                // 2, but a BottomlessPit hit still lands and takes it to 1.
                Hurt(s.Player);
                Assert.Equal(2, s.Player.Health.CurrentHealth);
                Assert.False(s.Player.MovementEnabled);
                Hurt(s.Player);
                Assert.Equal(2, s.Player.Health.CurrentHealth);
                Hurt(s.Player, DamageType.BottomlessPit);
                Assert.Equal(1, s.Player.Health.CurrentHealth);
                GameBoot.RunUntil(() => s.Player.MovementEnabled, 100);

                // A hit bigger than the hearts left takes the last one and kills.
                GameBoot.RunUntil(() => !s.Player.Health.Invulnerable, 200);
                s.Player.SendEvent(new DamageInteractionEvent(s.Player.transform, DamageType.Default, 2));
                Assert.Equal(0, s.Player.Health.CurrentHealth);
                Assert.True(s.Player.IsDead);
            }
        }

        [Fact]
        public void FallingBelowTheLevelCostsAHeartAndWarpsBackToTheCheckpointButKillsOnTheLastHeart()
        {
            using (var s = CheckpointLevel(scene => PlayerScene.Set(scene.Player.gameObject.AddComponent<PlayerBurrowMotor>(), "StatesForMotor",
                new List<PlayerControllerState> { PlayerControllerState.Burrowing })))
            {
                // DeathY is set 3 units below the standing player, and the floor is switched off
                // so the player falls past it. The floor comes back before the respawn sequence
                // ends, so the warped player lands at the flag's (3, 0, 0) with one heart fewer,
                // 2.
                var settings = GameConfiguration.Instance.ActiveLevelSettings;
                settings.DeathY = s.P.position.y - 3f;
                s.Floor.SetActive(false);
                GameBoot.RunUntil(() => s.Player.IsDoingFallRespawnSequence, 200);
                s.Floor.SetActive(true);
                GameBoot.RunUntil(() => !s.Player.IsDoingFallRespawnSequence, 200);
                Assert.Equal(new Vector3(3f, 0f, 0f), s.P.position);
                Assert.Equal(2, s.Player.Health.CurrentHealth);
                s.WaitForPlayer();

                // Down to 1 heart, the same fall kills the player instead of warping it back.
                Hurt(s.Player);
                Assert.Equal(1, s.Player.Health.CurrentHealth);
                settings.DeathY = s.P.position.y - 3f;
                s.Floor.SetActive(false);
                GameBoot.RunUntil(() => s.Player.MoveState == PlayerMoveState.InAir, 100);
                var calls = new List<string>(); // a celebration that waits for the falling player to land
                TrinketRewardManager.DoCelebration(() => calls.Add("begin"), () => calls.Add("complete"));
                GameBoot.RunUntil(() => s.Player.IsDead, 200);
                Assert.False(s.Player.IsDoingFallRespawnSequence);
                // One frame after the death, both celebration callbacks have run, in order.
                Frames(1);
                Assert.Equal(new[] { "begin", "complete" }, calls); // the death still releases its callers
                ReloadedAtTheCheckpoint(s);

                // After a fall respawn, a death from hits is no fall: once the screen is back, the dying player hops up.
                settings = GameConfiguration.Instance.ActiveLevelSettings;
                settings.DeathY = s.P.position.y - 3f;
                s.Floor.SetActive(false);
                GameBoot.RunUntil(() => s.Player.IsDoingFallRespawnSequence, 200);
                s.Floor.SetActive(true);
                GameBoot.RunUntil(() => !s.Player.IsDoingFallRespawnSequence, 200);
                s.WaitForPlayer();
                Hurt(s.Player);
                // The fall respawn is waited out and one heart is taken. The killing hit then
                // waits until movement is back and the screen has no partial fade.
                GameBoot.RunUntil(() => s.Player.MovementEnabled && !GlobalFadeController.IsPartiallyFadedOut, 300);
                var dying = s.Player;
                Hurt(dying);
                Assert.True(dying.IsDead);
                // The player died from hits, not a fall, so its velocity has to turn upward. After
                // that the level reloads a second time, which makes Builds equal 3.
                GameBoot.RunUntil(() => dying.Velocity.y > 0f, 300);
                GameBoot.RunUntil(() => s.Builds == 3, 1000);
                s.WaitForPlayer();
            }
        }
    }
}
