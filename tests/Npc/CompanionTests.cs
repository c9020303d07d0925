using System;
using System.Collections.Generic;
using System.Linq;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Npc.Companion;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using SuperLucky.Gameplay.Npc.Companion;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Npc
{
    [Collection("Game Npc")]
    public class CompanionTests : IDisposable
    {
        readonly PlayerController _player;
        readonly GameObject _level;
        readonly List<GameObject> _anchors = new List<GameObject>();

        // The player with its companion manager and two anchors beside it, one companion at a time.
        public CompanionTests()
        {
            GameBoot.Ensure();
            _level = new GameObject("LevelSettings");
            _level.AddComponent<LevelSettings>();
            _player = Scene.Player(Vector3.zero, go =>
            {
                var manager = Scene.Object("Companions", go.transform).AddComponent<PlayerCompanionManager>();
                manager.MaxCompanions = 1;
                for (int i = 0; i < 2; i++) _anchors.Add(Scene.Object("Anchor" + i, manager.transform, new Vector3(2 * i - 1, 0, -1)));
                manager.CompanionAnchorList = new List<GameObject>(_anchors);
                manager.gameObject.SetActive(true);
            });
            EngineLoop.RunFrames(1);
        }

        public void Dispose()
        {
            foreach (var o in new Object[] { _player.gameObject, _level }) Object.Destroy(o);
            foreach (var n in Object.FindObjectsOfType<NPCElement>(true)) Object.Destroy(n.gameObject);
            foreach (var b in Object.FindObjectsOfType<Rigidbody>(true).Where(b => b.name.StartsWith("Bomb"))) Object.Destroy(b.gameObject);
            EngineLoop.RunFrames(1);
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

            // The player fires at an aimed point: it marks the point, turns bomber, and its throw (the attack animation's
            // event) lands the bomb there.
            var aim = new Vector3(8, 0, 8);
            _player.Events.SendEvent(new PlayerCompanionFireEvent(aim));
            Assert.Equal(aim, indicator.Indicator.transform.position);
            Assert.Same(bomber, npc.ActiveController);
            Assert.Equal(aim, npc.Target.transform.position);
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

            // Sent to a collectable heart (as the player's reticle sends it to what it looks at, which the stand-in's casts
            // do not find), it runs for it; its touch collects it for the player, which is told so (the reticle's cue to
            // show again), and it returns to its anchor.
            var heart = Scene.Object("Heart", null, new Vector3(0, 0, 12));
            heart.AddComponent<SphereCollider>().isTrigger = true;
            heart.AddComponent<CompanionInteractTarget>().isCollectable = true;
            Scene.Set(heart.AddComponent<WorldPickup>(), "_pickupEffect", PickupEffect.AddHealth);
            Scene.Activate(heart);
            _player.Health.MaxHealth = 3;
            _player.Health.CurrentHealth = 2;
            _player.Frozen = true; // the level's fade-in lets go of the spawn lock
            _player.Frozen = false;
            bool fetched = false;
            _player.Events.RegisterEventHandler<PlayerCompanionCollectionCompletedEvent>(e => fetched = true);
            _player.Events.SendEvent(new PlayerCompanionGoToEvent(heart.transform));
            Assert.Same(heart, npc.Target);
            GameBoot.RunUntil(() => npc.GetComponent<Rigidbody>().velocity.z > 4f, 200);
            npc.transform.position = heart.transform.position;
            heart.SendMessage("OnTriggerEnter", npc.GetComponent<Collider>());
            Assert.True(fetched);
            Assert.Equal(3, _player.Health.CurrentHealth);
            Assert.Same(_anchors[0], npc.Target);
            GameBoot.RunUntil(() => npc.GetComponent<Rigidbody>().velocity.z < -4f, 200);
            Assert.True(heart == null);
            Object.Destroy(npc.gameObject);
            EngineLoop.RunFrames(1);
            Assert.Equal(2, _player.CompanionManager.CompanionAnchorList.Count);
        }
    }
}
