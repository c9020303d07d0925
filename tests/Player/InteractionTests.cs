/*
 * Drives the player through its dealings with other objects: each test builds a PlayerScene, adds
 * objects beside the player, holds pad controls for a few frames and steps the engine loop before
 * checking the player's state or what the objects received. Objects come from PlayerScene.Object
 * and are switched on with SetActive(true) only after their components and fields are set. A pad
 * control stays at the value a test gives it, so each press is set back to zero before the next
 * one can count as new. GameBoot.RunUntil waits on a condition for at most the given number of
 * frames.
 */
using System.Collections.Generic;
using InControl;
using Playful.Events;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Player;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, so these tests take turns with the
    /// others that drive the running game's player and pad.
    /// </summary>
    [Collection("Game Player")]
    public class InteractionTests
    {
        /// <summary>
        /// The setup callback gives the player a PickupController; the costume test builds its own
        /// scene with a different callback instead.
        /// </summary>
        static PlayerScene Scene()
        {
            return new PlayerScene(s => s.Player.gameObject.AddComponent<PickupController>());
        }

        // A solid object beside the player, holding the events that reach it.
        static GameObject Thing(string name, Vector3 position, float height, List<string> got)
        {
            // Returned inactive; the caller switches it on once the test has placed it.
            var go = PlayerScene.Object(name, position);
            go.AddComponent<BoxCollider>().size = new Vector3(1f, height, 1f);
            // Kinematic, so physics never moves it while the player hits or swipes it.
            go.AddComponent<Rigidbody>().isKinematic = true;
            var events = go.AddComponent<LocalEvents>().Events;
            // Each event appends a tag, so one swipe or contact may add the same tag more than
            // once; the asserts therefore use Contains or Empty, never a count.
            events.RegisterEventHandler<SwipeInteractionEvent>(e => got.Add("swipe"));
            events.RegisterEventHandler<CollisionInteractionEvent>(e => got.Add("collision"));
            return go;
        }

        [Fact]
        public void TheTailSwipeAndTheBodyReachTheObjectsTheyHit()
        {
            using (var s = Scene())
            {
                var swiped = new List<string>();
                // One unit to the right and one up, a one-unit box.
                var barrel = Thing("Barrel", s.P.position + new Vector3(1f, 1f, 0f), 1f, swiped);
                barrel.SetActive(true);
                // A lamp at the player's head height (1.7 to 2.3 over its feet) is within the swipe's extra height.
                var lamp = new List<string>();
                // Placed on the opposite side of the player from the barrel, so one swipe must
                // reach both.
                var lampObject = Thing("Lamp", s.P.position + new Vector3(-1.5f, 2f, 0f), 0.6f, lamp);
                lampObject.SetActive(true);
                // Action3 held for three frames starts the tail swipe; the state is still
                // TailSwipe after release.
                s.Pad.Action3.SetValue(1f);
                EngineLoop.RunFrames(3);
                s.Pad.Action3.SetValue(0f);
                Assert.Equal(PlayerActionState.TailSwipe, s.Player.ActionState);
                Assert.Contains("swipe", swiped);
                Assert.Contains("swipe", lamp);
                // Destroy only takes effect at the end of a frame; the 30 frames also let the
                // swipe run before the wall part begins.
                Object.Destroy(barrel);
                Object.Destroy(lampObject);
                EngineLoop.RunFrames(30);

                // Walking into a wall sends it the collision; a swipe far away reaches nothing.
                var bumped = new List<string>();
                // A hundred units tall, so the player walking right meets it and cannot pass over
                // it.
                var wall = Thing("Wall", s.P.position + new Vector3(2f, 0f, 0f), 100f, bumped);
                wall.SetActive(true);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                // Waits at most 60 frames for the body's collision to reach the wall.
                GameBoot.RunUntil(() => bumped.Contains("collision"), 60);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                // The wall keeps its handlers but sits 22 units away; clearing the list makes only
                // events after this point count.
                wall.transform.position += new Vector3(20f, 0f, 0f);
                bumped.Clear();
                EngineLoop.RunFrames(30);
                s.Pad.Action3.SetValue(1f);
                EngineLoop.RunFrames(3);
                s.Pad.Action3.SetValue(0f);
                // Empty shows that neither a swipe nor a collision event reached the far wall.
                Assert.Empty(bumped);
            }
        }

        [Fact]
        public void ABouncePadUnderThePlayerLaunchesIt()
        {
            using (var s = Scene())
            {
                // Centred on the player, a 2 by 0.5 by 2 box under its feet.
                var pad = PlayerScene.Object("BouncePad", s.P.position);
                pad.AddComponent<BoxCollider>().size = new Vector3(2f, 0.5f, 2f);
                pad.AddComponent<BounceInteractionSource>();
                pad.SetActive(true);
                // Two frames are enough for the pad to set the bounce jump type, the in-air state
                // and an upward velocity.
                EngineLoop.RunFrames(2);
                Assert.Equal(PlayerJumpType.PlatformBounce, s.Player.JumpType);
                Assert.Equal(PlayerMoveState.InAir, s.Player.MoveState);
                Assert.True(s.Player.Velocity.y > 0f);
            }
        }

        [Fact]
        public void ATeleportBlockLaunchesThePlayerTheWayItsTargetFaces()
        {
            using (var s = Scene())
            {
                // Three units up and twenty ahead along z; its rotation picks the launch
                // direction.
                var target = PlayerScene.Object("Target", s.P.position + new Vector3(0f, 3f, 20f));
                target.transform.rotation = Quaternion.Euler(0f, 90f, 0f); // facing +x, as its gizmo shows
                var block = PlayerScene.Object("TeleportBlock", s.P.position + new Vector3(0f, 0f, -10f));
                var collider = block.AddComponent<BoxCollider>();
                block.AddComponent<LocalEvents>();
                var teleport = block.AddComponent<TeleportBlock>();
                // Private serialized fields, set by name as an asset would hold them.
                PlayerScene.Set(teleport, "_target", target.transform);
                PlayerScene.Set(teleport, "_instantlyWarp", true);
                target.SetActive(true);
                block.SetActive(true);
                EngineLoop.RunFrames(2);

                teleport.SendEvent(new PlayerCollisionEvent(s.Player, collider, Vector3.up)); // the player lands on it
                EngineLoop.RunFrames(15);
                // More than one unit past the target along +x means the player moved off the way
                // the target faces, not merely onto it.
                Assert.True(s.P.position.x - target.transform.position.x > 1f, "launched to " + s.P.position);
                // Compared to one decimal place: a z of 20.04 against a target z of 20.0 still
                // passes.
                Assert.Equal(target.transform.position.z, s.P.position.z, 1);
            }
        }

        [Fact]
        public void TheContextButtonShowsNearACarryableAndInteractPicksItUpAndSetsItDown()
        {
            using (var s = Scene())
            {
                // Turning CanBePickedUpOnCollision off means only the context interaction can pick
                // this crate up, unlike the ball below.
                var crate = PlayerScene.Object("Crate", s.P.position + new Vector3(1f, 0f, 0f));
                crate.AddComponent<BoxCollider>();
                crate.AddComponent<Rigidbody>();
                crate.AddComponent<Carryable>().CanBePickedUpOnCollision = false;
                var context = crate.AddComponent<ContextInteractor>();
                context.InteractionType = ContextInteractor.ContextInteractionType.Pickup;
                // The button and its mesh and particle anchors are children of the crate, each
                // made with a zero position.
                var button = PlayerScene.Object("ContextButton", Vector3.zero, crate.transform).AddComponent<ContextButton>();
                button.MeshAnchor = PlayerScene.Object("Mesh", Vector3.zero, button.transform);
                button.MeshAnchor.AddComponent<ScaleTo>();
                button.ParticleEffectAnchor = PlayerScene.Object("Particles", Vector3.zero, button.transform);
                button.gameObject.AddComponent<ContextButtonSwitcher>();
                button.gameObject.SetActive(true);
                crate.SetActive(true);

                // Waits at most 120 frames for the player's presence to make the interaction
                // valid.
                GameBoot.RunUntil(() => context.IsValid, 120);
                Assert.Null(s.Player.PickedUpObject);
                // Action4 is the interact button; two held frames pick the crate up.
                s.Pad.Action4.SetValue(1f);
                EngineLoop.RunFrames(2);
                s.Pad.Action4.SetValue(0f);
                Assert.Same(crate.transform, s.Player.PickedUpObject);
                // Once carried, the crate no longer offers the context interaction.
                Assert.False(context.IsValid);

                // Interact again, on the ground, sets it down in front of the player.
                EngineLoop.RunFrames(30);
                s.Pad.Action4.SetValue(1f);
                EngineLoop.RunFrames(2);
                s.Pad.Action4.SetValue(0f);
                // Setting down may take several frames, so the test waits for the carry to end
                // before checking the crate's parent.
                GameBoot.RunUntil(() => s.Player.PickedUpObject == null, 30);
                Assert.Null(crate.transform.parent);
                // Dot with the player's forward: a crate one unit straight ahead gives 1, one
                // directly beside gives 0, so above 0.4 means in front.
                Assert.True(Vector3.Dot(crate.transform.position - s.P.position, s.P.forward) > 0.4f, "in front: " + crate.transform.position);
            }
        }

        [Fact]
        public void WalkingIntoACarryableThatAllowsItPicksItUp()
        {
            using (var s = Scene())
            {
                var ball = PlayerScene.Object("Ball", s.P.position + new Vector3(2f, 0.5f, 0f));
                ball.AddComponent<BoxCollider>();
                ball.AddComponent<Rigidbody>();
                // Left at its default, so walking into it is allowed to pick it up.
                ball.AddComponent<Carryable>();
                ball.SetActive(true);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                GameBoot.RunUntil(() => s.Player.PickedUpObject != null, 60);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                Assert.Same(ball.transform, s.Player.PickedUpObject);
            }
        }

        [Fact]
        public void EachUseOfACarriedItemRunsItsActionWhenItsUsesAreLeftUnlimited()
        {
            using (var s = Scene())
            {
                // Not switched on here, so the first use turns it on.
                var lamp = PlayerScene.Object("Lamp", s.P.position + new Vector3(0f, 5f, 0f));
                var torch = PlayerScene.Object("Torch", s.P.position + new Vector3(2f, 0.5f, 0f));
                torch.AddComponent<BoxCollider>();
                torch.AddComponent<Rigidbody>();
                torch.AddComponent<Carryable>();
                var action = torch.AddComponent<CarryableAction>(); // UseCount left at its default
                action.Action = CarryableAction.ActionType.SetObjectActive;
                action.SetActiveType = CarryableAction.ObjectActiveType.Toggle;
                action.ObjectToSetActive = lamp;
                // An empty array, not null, as a scene would hold it.
                action.ObjectsToEnableOnUse = new GameObject[0];
                torch.SetActive(true);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                GameBoot.RunUntil(() => s.Player.PickedUpObject != null, 60);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                EngineLoop.RunFrames(30);

                // Toggle makes the lamp on, off, on; a third working use shows the uses do not run
                // out.
                foreach (var lit in new[] { true, false, true })
                {
                    s.Pad.Action4.SetValue(1f);
                    EngineLoop.RunFrames(2);
                    s.Pad.Action4.SetValue(0f);
                    EngineLoop.RunFrames(30);
                    Assert.Equal(lit, lamp.activeSelf);
                }
                // Using the torch never drops it.
                Assert.Same(torch.transform, s.Player.PickedUpObject);
            }
        }

        [Fact]
        public void ACarriedGliderGlidesTheFallingPlayerUntilItLands()
        {
            using (var s = Scene())
            {
                var glider = PlayerScene.Object("Glider", s.P.position + new Vector3(2f, 0.5f, 0f));
                glider.AddComponent<BoxCollider>();
                glider.AddComponent<Rigidbody>();
                glider.AddComponent<Carryable>();
                var action = glider.AddComponent<CarryableAction>();
                action.Action = CarryableAction.ActionType.Glider;
                action.ObjectsToEnableOnUse = new GameObject[0];
                glider.SetActive(true);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(1f);
                GameBoot.RunUntil(() => s.Player.PickedUpObject != null, 60);
                s.Pad.GetControl(InputControlType.LeftStickRight).SetValue(0f);
                // Waits up to 100 frames for the pickup to finish and the player to stand on the
                // ground before jumping.
                GameBoot.RunUntil(() => s.Player.MovementEnabled && s.Player.MoveState == PlayerMoveState.Grounded, 100);

                // Action1 is the jump.
                s.Pad.Action1.SetValue(1f);
                EngineLoop.RunFrames(2);
                s.Pad.Action1.SetValue(0f);
                s.Floor.SetActive(false); // a jump over a pit
                // The glide starts while the player falls with the floor gone.
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Gliding, 100);
                Assert.IsType<PlayerGlideMotor>(s.Player.ActiveMotor);
                EngineLoop.RunFrames(30);
                // After 30 frames of gliding the player still sinks, but no faster than 3 units a
                // second.
                Assert.InRange(s.Player.Velocity.y, -3f, 0f);

                s.Floor.SetActive(true);
                GameBoot.RunUntil(() => s.Player.ControllerState == PlayerControllerState.Default, 300); // it glides down from the jump's height
                Assert.IsType<PlayerDefaultMotor>(s.Player.ActiveMotor);
                Assert.Same(glider.transform, s.Player.PickedUpObject);
            }
        }

        [Fact]
        public void ACostumeIsOwnedBeforeItCanBeWornAndWearingItDressesThePlayer()
        {
            // Builds a skinned mesh under the player for each costume piece field the swapper
            // holds.
            SkinnedMeshRenderer Mesh(PlayerScene s, string name)
            {
                var go = new GameObject(name);
                go.transform.SetParent(s.P, false);
                return go.AddComponent<SkinnedMeshRenderer>();
            }
            // Filled in by the setup callback so the test can count what is attached under the
            // head bone.
            Transform bone = null;
            using (var s = new PlayerScene(scene =>
            {
                var swapper = scene.Player.gameObject.AddComponent<PlayerCostumeSwapper>();
                foreach (var piece in new[] { "_headLuckyMeshPrefabComponent", "_bodyLuckyMeshPrefabComponent", "_feetLuckyMeshPrefabComponent", "_capeLuckyMeshPrefabComponent" })
                {
                    PlayerScene.Set(swapper, piece, Mesh(scene, piece));
                }
                // The hat's instance ends up as a child of this bone.
                bone = new GameObject("Head").transform;
                bone.SetParent(scene.P, false);
            }))
            {
                var costumes = PlayerCostumeManager.Instance;
                var head = costumes.ActiveCostumeHead;
                var body = costumes.ActiveCostumeBody;
                Assert.Equal("HeadDefault", head.name);
                Assert.Equal("BodyDefault", body.name);
                // Array.Find returns null when no costume has that name.
                var hat = System.Array.Find(costumes.AvailableHeadCostumes, c => c.name == "HeadAlt");
                Assert.False(costumes.DoesPlayerOwnCostume(hat));
                // An unowned costume cannot be worn, and nothing is attached to the bone.
                Assert.False(costumes.TryActivateCostume(hat));
                Assert.Equal(0, bone.childCount);

                PlayerCostume changed = null;
                // OnActiveCostumeChanged is a static event; the finally block removes the listener
                // so it never outlives this test.
                PlayerCostumeManager.OnActiveCostumeChangedDelegate listen = c => changed = c;
                PlayerCostumeManager.OnActiveCostumeChanged += listen;
                try
                {
                    costumes.GrantOwnershipForCostume(hat);
                    Assert.True(costumes.TryActivateCostume(hat));
                    Assert.Same(hat, changed);
                    Assert.Same(hat, costumes.ActiveCostumeHead);
                    Assert.False(costumes.IsCostumeActive(head));
                    Assert.Same(body, costumes.ActiveCostumeBody);
                    // Unity names an instantiated copy after its source with "(Clone)" added, so
                    // this child is a copy of an object named Hat.
                    Assert.Equal("Hat(Clone)", bone.GetChild(0).name);

                    Assert.True(costumes.TryActivateCostume(head));
                    // Destroy is deferred to the end of the frame, so the child is only gone after
                    // one more frame.
                    EngineLoop.RunFrames(1);
                    Assert.Equal(0, bone.childCount);
                }
                finally
                {
                    PlayerCostumeManager.OnActiveCostumeChanged -= listen;
                }
            }
        }
    }
}
