using System;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.StatTracking;
using Playful.Unity.Config;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Npc
{
    [Collection("Game Npc")]
    public class EnemyTests : IDisposable
    {
        readonly PlayerController _player;
        readonly GameObject _level;

        public EnemyTests()
        {
            GameBoot.Ensure();
            _level = new GameObject("LevelSettings");
            _level.AddComponent<LevelSettings>();
            _player = Scene.Player();
        }

        public void Dispose()
        {
            foreach (var o in new Object[] { _player.gameObject, _level }) Object.Destroy(o);
            foreach (var t in Object.FindObjectsOfType<Trinket>()) Object.Destroy(t.gameObject);
            foreach (var n in Object.FindObjectsOfType<NPCElement>()) Object.Destroy(n.gameObject);
            EngineLoop.RunFrames(1);
        }

        // A chasing enemy facing the player, with its aggro and its drop of three stars.
        static NPCElement Chaser(Vector3 position, int health)
        {
            var npc = Scene.Enemy("Steggie", position, health);
            npc.transform.rotation = Quaternion.LookRotation(-position);
            npc.CaresAboutFallingWithTarget = false;
            npc.BounceOnSwipe = false;
            npc.gameObject.AddComponent<GroundWaypointMotor>();
            npc.gameObject.AddComponent<NPCTargetPlayerElement>();
            npc.ActiveController = npc.gameObject.AddComponent<NPCChasingController>();
            var drop = ScriptableObject.CreateInstance<PickupSpawnData>();
            Scene.Set(drop, "_spawnType", PickupSpawnData.SpawnType.Prefab);
            Scene.Set(drop, "_prefab", Resources.Load<GameObject>("Prefabs/Pickups/CollectableStar"));
            Scene.Set(drop, "_spawnCount", 3);
            npc._pickupSpawnData = drop;
            var stat = ScriptableObject.CreateInstance<EnemyDefeatedStatEventAsset>();
            stat.StatEvent = new EnemyDefeatedStatEvent("Steggie", "", "", 1);
            Scene.Set(npc.gameObject.AddComponent<TriggerStatEvent>(), "_statEventScriptableObject", stat);
            Scene.Activate(npc.gameObject);
            return npc;
        }

        [Fact]
        public void EnemyNoticesChasesIsStunnedThenDefeatedDropsStarsAndCountsTheDefeat()
        {
            var tracker = TypeRegistry.Resolve<IStatTracker>();
            tracker.TriggerFlush();
            float defeatedBefore = tracker.GetStatValue("EnemyDefeated");
            var npc = Chaser(new Vector3(0, 0, 6), 2);
            var body = npc.GetComponent<Rigidbody>();

            GameBoot.RunUntil(() => npc.Target == _player.gameObject, 100);
            Assert.True(npc.WaitRemaining > 0f);
            GameBoot.RunUntil(() => body.velocity.z < -4f, 200);
            Assert.Equal(0f, body.velocity.x, 3);

            npc.transform.position = new Vector3(0, 0, 1);
            _player.TailSwipe();
            EngineLoop.RunFrames(5);
            Assert.Equal(NPCState.Stunned, npc.State);
            Assert.Equal(1, npc.Health.CurrentHealth);

            EngineLoop.RunFrames(20);
            _player.TailSwipe();
            GameBoot.RunUntil(() => npc == null, 200);
            EngineLoop.RunFrames(30);
            Assert.Equal(3, Object.FindObjectsOfType<Trinket>().Length);
            tracker.TriggerFlush();
            Assert.Equal(defeatedBefore + 1, tracker.GetStatValue("EnemyDefeated"));
        }
    }
}
