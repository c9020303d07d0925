using System.Collections.Generic;
using InControl;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.MineCartSystem;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
    [Collection("Game Player")]
    public class MotorTests
    {
        static void Frames(int n) { EngineLoop.RunFrames(n); }

        static void Stick(PlayerScene s, InputControlType side, float value) { s.Pad.GetControl(side).SetValue(value); }

        // A ball level's player: its rolling motor is the one registered for the Default state (nothing in the game
        // sets the Rolling state), so the controller hands it the player from the start.
        [Fact]
        public void ABallPlayerRollsWithTheStickKeepsItsMomentumAndBrakesAgainstIt()
        {
            PlayerRollingMotor ball = null;
            using (var s = new PlayerScene(scene =>
            {
                var go = scene.Player.gameObject;
                PlayerScene.Set(go.GetComponent<PlayerDefaultMotor>(), "StatesForMotor", new List<PlayerControllerState>());
                ball = go.AddComponent<PlayerRollingMotor>();
                PlayerScene.Set(ball, "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.Default });
                ball.PlayerModelReference = go.GetComponent<PlayerVisualController>().VisualAnchor;
            }))
            {
                Assert.Same(ball, s.Player.ActiveMotor);
                Assert.Equal(ball.PlayerBallColliderRadius, s.Player.Collider.radius);
                Assert.Equal(Vector3.zero, s.Player.Collider.center);
                Assert.Equal(ball.PlayerBallScale, ball.PlayerModelReference.transform.localScale);

                var start = s.P.position;
                Stick(s, InputControlType.LeftStickRight, 1f);
                Frames(60);
                Stick(s, InputControlType.LeftStickRight, 0f);
                Assert.Equal(ball.MaximumSpeed, s.Player.Velocity.x, 2);
                Assert.True(s.P.position.x - start.x > 3f, "rolled: " + s.P.position);
                Frames(10);
                Assert.Equal(ball.MaximumSpeed, s.Player.Velocity.x, 2);

                // Braking uses Deceleration (15/s), not Acceleration (8/s): about 10 frames of 0.02 s take near 3 off, not 1.6.
                Stick(s, InputControlType.LeftStickLeft, 1f);
                Frames(10);
                Stick(s, InputControlType.LeftStickLeft, 0f);
                Assert.InRange(s.Player.Velocity.x, 2.5f, ball.MaximumSpeed - 2.5f);
            }
        }

        // Walking into a mine cart boards it: the cart's trigger asks the controller for the MineCart state, whose
        // motor seats the player, takes the cart under it and lends the player the cart's collider and ground tracker.
        // The cart runs the motor: it falls onto its track, rides it to the end and lets the player off.
        [Fact]
        public void WalkingIntoAMineCartSeatsThePlayerRidesTheTrackToItsEndAndLetsItOff()
        {
            MineCart cart = null;
            MineCartTrack track = null;
            using (var s = new PlayerScene(scene =>
            {
                var motor = scene.Player.gameObject.AddComponent<PlayerMineCartMotor>();
                motor.Speed = 10f;
                PlayerScene.Set(motor, "StatesForMotor", new List<PlayerControllerState> { PlayerControllerState.MineCart });
                var go = PlayerScene.Object("Cart", new Vector3(2f, 0f, 0f));
                var box = go.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1f, 200f, 1f);
                cart = go.AddComponent<MineCart>();
                cart.RiderAttachPoint = PlayerScene.Object("Seat", new Vector3(2f, 0.5f, 0f), go.transform).transform;
                var ground = PlayerScene.Object("CartGround", new Vector3(2f, 0f, 0f), go.transform);
                ground.AddComponent<CharacterController>(); // the tracker's rays size themselves on it
                cart.GroundCollider = ground.AddComponent<CapsuleCollider>();
                cart.GroundTracker = ground.AddComponent<GroundCollisionTracker>();
                go.SetActive(true);

                track = PlayerScene.Object("Track", new Vector3(6f, 0f, 0f)).AddComponent<MineCartTrack>();
                track.ExitCartWhenTrackEnds = true;
                var spline = track.gameObject.AddComponent<Spline>();
                foreach (var x in new[] { 2f, 6f, 10f })
                {
                    spline.AddSplineNode(PlayerScene.Object("Node", new Vector3(x, 0f, 0f), track.transform));
                }
                track.gameObject.SetActive(true);
            }))
            {
                var tracker = s.Player.GroundTracker;
                var body = s.Player.BodyCollider;
                Stick(s, InputControlType.LeftStickRight, 1f);
                GameBoot.RunUntil(() => cart.transform.parent == s.P, 100);
                Stick(s, InputControlType.LeftStickRight, 0f);
                Assert.Equal(PlayerControllerState.MineCart, s.Player.ControllerState);
                Assert.IsType<PlayerMineCartMotor>(s.Player.ActiveMotor);
                Assert.Equal(2f, s.P.position.x, 3);
                Assert.Equal(Vector3.zero, cart.transform.localPosition);
                Assert.True(cart.GroundCollider.gameObject.activeSelf);
                Assert.Same(cart.GroundCollider, s.Player.BodyCollider);
                Assert.Same(cart.GroundTracker, s.Player.GroundTracker);
                Assert.NotSame(tracker, s.Player.GroundTracker);

                // The cart falls onto the rail (the engine's trigger contact: the stand-in moves no body here) and rides it.
                Frames(2);
                Assert.True(s.P.position.y < 0.5f, "falling: " + s.P.position);
                track.SendMessage("OnTriggerEnter", cart.GroundCollider);
                Frames(20);
                Assert.Equal(PlayerControllerState.MineCart, s.Player.ControllerState);
                Assert.InRange(s.P.position.x, 4f, 9f);
                Assert.Equal(0f, s.P.position.y, 3);

                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Default, 100);
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);
                Assert.True(s.P.position.x > 9.5f, "at the end: " + s.P.position);
                Assert.True(s.Player.Velocity.y > 0f);
                Assert.Null(cart.transform.parent);
                Assert.False(cart.GroundCollider.gameObject.activeSelf);
                Assert.Same(tracker, s.Player.GroundTracker);
                Assert.Same(body, s.Player.BodyCollider);
                s.WaitForPlayer();
                Assert.True(s.Player.MovementEnabled && s.Player.Input.InputEnabled);
            }
        }
    }
}
