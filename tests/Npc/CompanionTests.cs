using System;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Playful.SuperLucky.Gameplay.Npc.Companion;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Input;
using SuperLucky.Gameplay.Npc.Companion;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Npc
{
    [Collection("Game Npc")]
    public class CompanionTests : IDisposable
    {
        readonly Player.PlayerScene _level;
        readonly PlayerController _player;
        readonly List<GameObject> _anchors = new List<GameObject>();

        // A level holding the player with its aim reticle, its companion manager and two anchors beside it, one companion
        // at a time, driven by a pad once the level's fade-in frees it.
        public CompanionTests()
        {
            _level = new Player.PlayerScene(s =>
            {
                var manager = Scene.Object("Companions", s.P).AddComponent<PlayerCompanionManager>();
                manager.MaxCompanions = 1;
                for (int i = 0; i < 2; i++) _anchors.Add(Scene.Object("Anchor" + i, manager.transform, new Vector3(2 * i - 1, 0, -1)));
                manager.CompanionAnchorList = new List<GameObject>(_anchors);
                manager.gameObject.SetActive(true);
                s.P.gameObject.AddComponent<PlayerAimReticleElement>();
            });
            _player = _level.Player;
            // The level's camera settings turn its head-look off: holding aim does not lock the player, the reticle has it.
            Playful.SuperLucky.Camera.CameraManager.Instance.GetFlatScreenCamera().FlatScreenCameraActiveSettings.HeadLookDisabled = true;
            // The game gives the aim button no control (its key-binding screen leaves it out): the pad's left bumper is bound.
            PlayerInputManager.PlayerActions.GetPlayerActionByName("Aim").AddBinding(new DeviceBindingSource(InputControlType.LeftBumper));
        }

        // The level's camera (nothing in this scene moves it) looks along the view ray while the player holds aim and
        // presses the action button.
        void AimAndFire(Vector3 from, Vector3 at)
        {
            var cam = Camera.main.transform;
            cam.position = from;
            cam.rotation = Quaternion.LookRotation(at - from);
            _level.Pad.LeftBumper.SetValue(1f);
            EngineLoop.RunFrames(2);
            _level.Pad.Action3.SetValue(1f);
            EngineLoop.RunFrames(2);
            _level.Pad.Action3.SetValue(0f);
            EngineLoop.RunFrames(1);
        }

        // Frames until the NPC's body, moved over the floor by its velocity (the engine's physics step, which the stand-in
        // does not take), is at the target.
        static void Reach(NPCElement npc, Transform target)
        {
            GameBoot.RunUntil(() =>
            {
                var v = npc.GetComponent<Rigidbody>().velocity;
                npc.transform.position += new Vector3(v.x, 0, v.z) * Time.deltaTime;
                var d = target.position - npc.transform.position;
                return new Vector3(d.x, 0, d.z).magnitude < 1f;
            }, 400);
        }

        public void Dispose()
        {
            _level.Dispose();
        }

        [Fact]
        public void CompanionFollowsItsAnchorBombsWhereThePlayerAimsAndComesBack()
        {
            var npc = Scene.Enemy("BomberPal", new Vector3(0, 0, 6), 1);
            npc.transform.rotation = Quaternion.LookRotation(Vector3.back);
            npc.CaresAboutFallingWithTarget = false;
            npc.gameObject.AddComponent<GroundWaypointMotor>();
            var chase = npc.gameObject.AddComponent<NPCChasingController>();
            npc.ActiveController = chase;
            var bomber = npc.gameObject.AddComponent<NPCBomberController>();
            bomber.LaunchAnchor = Scene.Object("Hand", npc.transform, new Vector3(0, 1, 0)).transform;
            bomber.LaunchAnchor.gameObject.SetActive(true);
            var bomb = Scene.Object("Bomb");
            bomb.AddComponent<Rigidbody>();
            bomber.PrimaryLaunchPrefab = bomb;
            bomber.AheadTimeNear = 1f;
            bomber.RandomLaunchOffset = 0f;
            var indicator = npc.gameObject.AddComponent<CompanionTargetVisualIndicator>();
            var companion = npc.gameObject.AddComponent<CompanionElement>();
            companion.UsesReticle = true;
            npc.gameObject.tag = "Companion";
            npc.gameObject.AddComponent<CompanionCollectorElement>();
            npc.gameObject.AddComponent<LaunchBombAtPlayerProvidedTarget>();
            Scene.Activate(npc.gameObject);

            // It joins the player, takes the first anchor and runs to it.
            EngineLoop.RunFrames(2);
            Assert.Same(_anchors[0], companion.CompanionAnchor);
            Assert.Same(_anchors[0], npc.Target);
            Assert.Equal(new[] { _anchors[1] }, _player.CompanionManager.CompanionAnchorList);
            GameBoot.RunUntil(() => npc.GetComponent<Rigidbody>().velocity.z < -4f, 200);

            // The player aims at a point of the floor and fires: it marks the point, turns bomber, and its throw (the attack
            // animation's event) lands the bomb there.
            var aim = new Vector3(8, 0, 8);
            AimAndFire(aim + new Vector3(0, 36, -48), aim);
            Assert.True(Vector3.Distance(aim, indicator.Indicator.transform.position) < 1e-3f);
            Assert.Same(bomber, npc.ActiveController);
            Assert.Equal(indicator.Indicator.transform.position, npc.Target.transform.position);
            EngineLoop.RunFrames(50);
            npc.gameObject.SendMessage("AttackEvent");
            var thrown = Object.FindObjectsOfType<Rigidbody>(true).Single(b => b.name.StartsWith("Bomb("));
            var flight = thrown.velocity;
            flight.y = 0;
            var landing = thrown.position + flight * bomber.AheadTimeNear;
            Assert.Equal(aim.x, landing.x, 2);
            Assert.Equal(aim.z, landing.z, 2);

            // Back to its anchor once the throw is over; leaving frees the anchor.
            EngineLoop.RunFrames(80);
            Assert.Same(chase, npc.ActiveController);
            Assert.Same(_anchors[0], npc.Target);
            Assert.True(indicator.Indicator == null);

            // Aimed at a collectable heart (its solid collider on the default layer, the only one of the aim's layers the
            // stand-in names) and fired, it runs for it and the reticle hides; its touch collects it for the player, the
            // reticle shows again (aim still held), and it returns to its anchor.
            var heart = Scene.Object("Heart", null, new Vector3(0, 0, 12));
            heart.AddComponent<SphereCollider>().isTrigger = true;
            heart.AddComponent<BoxCollider>();
            heart.AddComponent<CompanionInteractTarget>().isCollectable = true;
            Scene.Set(heart.AddComponent<WorldPickup>(), "_pickupEffect", PickupEffect.AddHealth);
            Scene.Activate(heart);
            _player.Health.CurrentHealth = 2;
            var reticle = _player.GetComponent<PlayerAimReticleElement>();
            AimAndFire(new Vector3(0, 5, -4), heart.transform.position);
            Assert.Same(heart.transform, reticle.LastLookTargetTransform);
            Assert.Same(heart, npc.Target);
            Assert.False(reticle.TargetIndicator.gameObject.activeSelf);
            Reach(npc, heart.transform);
            heart.SendMessage("OnTriggerEnter", npc.GetComponent<Collider>());
            Assert.Equal(3, _player.Health.CurrentHealth);
            Assert.Same(_anchors[0], npc.Target);
            EngineLoop.RunFrames(1);
            Assert.True(reticle.TargetIndicator.gameObject.activeSelf);
            Reach(npc, _anchors[0].transform);
            Assert.True(heart == null);
            Object.Destroy(npc.gameObject);
            EngineLoop.RunFrames(1);
            Assert.Equal(2, _player.CompanionManager.CompanionAnchorList.Count);
            Assert.False(_player.PerformAlternateAction);

            // Another companion joins in its place: the player's fire reaches nothing of the one that left.
            var pal = Scene.Enemy("Pal", new Vector3(0, 0, 6), 1);
            pal.gameObject.AddComponent<CompanionElement>();
            Scene.Activate(pal.gameObject);
            EngineLoop.RunFrames(2);
            AimAndFire(aim + new Vector3(0, 36, -48), aim);
            Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "CompanionTargetIndicator");
            Object.Destroy(pal.gameObject);
        }
    }
}
