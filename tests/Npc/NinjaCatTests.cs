/*
 * Drives the ninja cat boss and its clones through a booted scene. Helpers build what the
 * inspector would otherwise hold: spawn spots keyed by boss state, attack packets of the
 * controller's private nested type filled through reflection, and a parked clone prefab. The first
 * test steps a lone clone round a closed spline with Move key frames. The second runs the fight
 * through the battle manager's states, raising key frames by hand, and checks invulnerability,
 * clones, stun, health, phase and the defeat event. Dispose removes every root holding an NPC,
 * manager, spawn spot, projectile or spline, plus Marker objects.
 */
using System;
using System.Linq;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.BossBattle;
using Playful.SuperLucky.Gameplay.Npc.Controllers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Spawners;
using Playful.Unity.Config;
using Playful.Unity.Entities;
using Playful.Unity.ProjectileSystem;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Npc
{
    /// <summary>
    /// Classes in one xUnit collection never run in parallel, which keeps this class off the scene
    /// while the other "Game Npc" classes use it.
    /// </summary>
    [Collection("Game Npc")]
    public class NinjaCatTests : IDisposable
    {
        readonly PlayerController _player;
        readonly GameObject _level;

        public NinjaCatTests()
        {
            GameBoot.Ensure();
            _level = new GameObject("LevelSettings");
            _level.AddComponent<LevelSettings>();
            // The player stands at (0, 0, 2), in front of both the safe zone spot at z = 10 and
            // the boss's battle spot at z = 4.
            _player = Scene.Player(new Vector3(0, 0, 2));
            EngineLoop.RunFrames(1);
        }

        public void Dispose()
        {
            // Each Kill search includes inactive objects, so pooled shots and the parked clone
            // prefab are removed too.
            Kill<NPCElement>(); Kill<BossBattleManager>(); Kill<BossFightSpawnLocation>(); Kill<Projectile>(); Kill<Spline>();
            foreach (var o in new Object[] { _player.gameObject, _level }) Object.Destroy(o);
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.name.StartsWith("Marker"))) Object.Destroy(go);
            EngineLoop.RunFrames(1);
        }

        static void Kill<T>() where T : Component
        {
            // Destroying the root removes the whole hierarchy, so children such as attack roots
            // and spline nodes go with it.
            foreach (var c in Object.FindObjectsOfType<T>(true)) Object.Destroy(c.transform.root.gameObject);
        }

        static void Location(string state, Vector3 position, bool forBoss = false)
        {
            // Each spot is named after its state and carries it as ValidBossState, while forBoss
            // marks the spot the boss itself takes.
            var spot = Scene.Object("Spot " + state, null, position).AddComponent<BossFightSpawnLocation>();
            spot.ValidBossState = state;
            spot.BossLocationOverride = forBoss;
            spot.gameObject.SetActive(true);
        }

        // The boss's attack as its inspector holds it: a projectile spawner under a root that aims it, the shot for each
        // phase and the animation events that fire it and end it.
        static object Attack(Transform boss, Projectile shot, int attacksBeforeChange)
        {
            // AttackPacket is a private nested type of the controller, so it is found by
            // reflection and built through its non-public constructor; for the same reason the
            // method returns it as object.
            var type = typeof(NpcNinjaCatBossController).GetNestedType("AttackPacket", System.Reflection.BindingFlags.NonPublic);
            var packet = Activator.CreateInstance(type, true);
            var root = Scene.Object("AttackRoot", boss);
            // The spawner starts disabled and without gravity, sits under the aiming root, and is
            // only activated once the root is.
            var spawner = Scene.Object("Launcher", root.transform).AddComponent<ProjectileSpawner>();
            spawner.ProjectilePrefab = shot;
            spawner.StartEnabled = false;
            spawner.UseGravity = false;
            root.SetActive(true);
            spawner.gameObject.SetActive(true);
            // Field names are passed as strings because the packet is reached only through
            // reflection; the one shot serves every phase, and attacksBeforeChange fills
            // _numAttacksBeforeStateChange.
            Scene.Set(packet, "_attackCooldown", 0.5f);
            Scene.Set(packet, "_beginAttackAnimTrigger", "Attack");
            Scene.Set(packet, "_fireAttackAnimEvent", "Fire");
            Scene.Set(packet, "_attackSpawnerRootTransform", root.transform);
            Scene.Set(packet, "_attackProjectileSpawner", spawner);
            Scene.Set(packet, "_perPhaseProjectilePrefabs", new[] { shot });
            Scene.Set(packet, "_numAttacksBeforeStateChange", attacksBeforeChange);
            Scene.Set(packet, "_spawnSwingPreviewProjectileAnimEvent", "Preview");
            return packet;
        }

        // The clone prefab. A prefab asset is active, so its copies wake as they are made; this one waits out of the way.
        static NPCElement Clone()
        {
            // It is parked at (100, 0, 100) with one point of health, away from the player and the
            // battle spots.
            var npc = Scene.Enemy("NinjaClone", new Vector3(100, 0, 100), 1);
            npc.gameObject.AddComponent<ResponseKillsPlayerOnHitElement>();
            // One statement makes the clone controller active and wires its animation effects,
            // which are later used to raise key frames.
            Scene.Set(npc.ActiveController = npc.gameObject.AddComponent<NpcNinjaCatCloneController>(), "_animationEffects", npc.gameObject.AddComponent<AnimationEffects>());
            Scene.Activate(npc.gameObject);
            return npc;
        }

        // A clone on a track round its origin (a loop of radius 4): after its wait it telegraphs, and the animation's Move
        // key frame sends it a quarter of the way round, where it stops for the next wait.
        [Fact]
        public void ACloneOnATrackMovesAQuarterOfTheWayRoundAfterEachTelegraph()
        {
            var track = Scene.Object("CloneTrack");
            var spline = track.AddComponent<Spline>();
            // Five nodes close a loop of radius 4 round the origin, starting and ending at (4, 0,
            // 0), which is where the clone is placed.
            foreach (var p in new[] { new Vector3(4, 0, 0), new Vector3(0, 0, 4), new Vector3(-4, 0, 0), new Vector3(0, 0, -4), new Vector3(4, 0, 0) })
                spline.AddSplineNode(Scene.Object("Node", track.transform, p));
            track.SetActive(true);
            var npc = Clone();
            npc.transform.position = new Vector3(4, 0, 0);
            var clone = npc.GetComponent<NpcNinjaCatCloneController>();
            clone.Init(Scene.Activate(Scene.Object("MarkerOrigin")).transform, spline, null);
            var keyFrames = npc.GetComponent<AnimationEffects>();
            for (int turn = 1; turn <= 2; turn++)
            {
                EngineLoop.RunFrames(110); // past its wait of 2 s
                keyFrames.KeyFrameEvent("Move");
                EngineLoop.RunFrames(40);
                var stop = clone.Position;
                // Each stop must lie within 0.5 units of the spline point a quarter further per
                // turn: 0.25 after the first, 0.5 after the second.
                Assert.True(Vector3.Distance(stop, spline.GetPositionOnSpline(turn * 0.25f)) < 0.5f, turn + ": " + stop);
                EngineLoop.RunFrames(20);
                // Twenty frames later it has not moved at all, so it stops rather than drifting
                // on.
                Assert.Equal(stop, clone.Position);
            }
        }

        [Fact]
        public void NinjaCatAttacksThenHidesBehindClonesAndFallsAfterThem()
        {
            var managerGo = Scene.Object("BossBattle");
            var manager = managerGo.AddComponent<BossBattleManager>();
            // The manager's valid states are exactly the names of the boss's BossState enum, and
            // it starts in TransitionToSafeZone.
            Scene.Set(manager, "_validStates", Enum.GetNames(typeof(NpcNinjaCatBossController.BossState)));
            Scene.Set(manager, "_initialState", "TransitionToSafeZone");
            Scene.Activate(managerGo);
            Location("SafeZone", new Vector3(0, 0, 10));
            // The battle spot marked for the boss is (0, 0, 4), and the other two battle spots
            // receive the clones.
            Location("BattleZone", new Vector3(0, 0, 4), true);
            Location("BattleZone", new Vector3(-5, 0, 5));
            Location("BattleZone", new Vector3(5, 0, 5));

            var shot = Scene.Object("Shuriken");
            shot.AddComponent<SphereCollider>();
            shot.AddComponent<ProjectileMover>().ForwardEffect = Scene.Object("MarkerTrail");
            var shotProjectile = shot.AddComponent<Projectile>();
            var npc = Scene.Enemy("NinjaCat", new Vector3(0, 0, 10), 3);
            npc.transform.rotation = Quaternion.LookRotation(Vector3.back);
            npc.gameObject.AddComponent<GroundWaypointMotor>();
            npc.gameObject.AddComponent<NPCTargetPlayerElement>();
            npc.gameObject.AddComponent<ResponseKillsPlayerOnHitElement>();
            var keyFrames = npc.gameObject.AddComponent<AnimationEffects>();
            var boss = npc.gameObject.AddComponent<NpcNinjaCatBossController>();
            npc.ActiveController = boss;
            var spline = Scene.Object("CloneTrack").AddComponent<Spline>();
            Scene.Set(boss, "_bossBattleManager", manager);
            Scene.Set(boss, "_animationEffects", keyFrames);
            Scene.Set(boss, "_clonePrefab", Clone().GetComponent<NpcNinjaCatCloneController>());
            Scene.Set(boss, "_splineForClonesToFollow", spline);
            Scene.Set(boss, "_energyLineToClonePrefab", Scene.Object("MarkerLine"));
            Scene.Set(boss, "_telegraphSpawnLocationVisualPrefab", Scene.Object("MarkerSpot"));
            // The same shuriken serves both packets: the fast one allows one attack before a state
            // change, the slow one zero.
            Scene.Set(boss, "_fastAttackPacket", Attack(npc.transform, shotProjectile, 1));
            Scene.Set(boss, "_slowAttackPacket", Attack(npc.transform, shotProjectile, 0));
            Scene.Activate(npc.gameObject);
            spline.gameObject.SetActive(true);

            // It cannot be hurt. Once it has seen the player, the level's intro sends it to the safe zone, where it throws:
            // the animation's key frames fire the shot and end the attack.
            GameBoot.RunUntil(() => npc.Target == _player.gameObject, 100);
            // Health is read once here, and this same object is checked through the rest of the
            // fight.
            var health = npc.Health;
            Assert.True(health.Invulnerable);
            manager.GoToState("SafeZone");
            EngineLoop.RunFrames(30);
            keyFrames.KeyFrameEvent("Fire");
            // The Fire key frame launches the shot, and the wait ends once an active projectile
            // exists, before the attack is ended.
            GameBoot.RunUntil(() => Object.FindObjectsOfType<Projectile>().Any(p => p.gameObject.activeInHierarchy), 60);
            keyFrames.KeyFrameEvent("Attack_Complete");
            // Ending the attack moves the manager on to TransitionToBattleZone.
            Assert.True(manager.IsInState("TransitionToBattleZone"));

            // The level's timeline brings it to the battle zone: it takes its place there and two clones the others.
            manager.GoToState("BattleZone");
            // The boss stands at its spot straight after GoToState, with no frame in between.
            Assert.Equal(new Vector3(0, 0, 4), npc.transform.position);
            // Spawned copies carry Unity's (Clone) suffix, which leaves out the parked prefab
            // named NinjaClone; inactive copies are included.
            var clones = Object.FindObjectsOfType<NpcNinjaCatCloneController>(true).Where(c => c.name.EndsWith("(Clone)")).ToArray();
            Assert.Equal(2, clones.Length);
            EngineLoop.RunFrames(1);
            var damage = TypeRegistry.Resolve<IEntityManager>();
            damage.TryDealDamage(_player, npc.gameObject, 1, null, npc.transform.position, Vector3.back);
            // While the clones stand, damage from the player leaves health at 3.
            Assert.Equal(3, health.CurrentHealth);

            // The player swipes each clone down. With both down it is open to hits and stunned; each hit is a phase, the
            // last one its defeat.
            foreach (var clone in clones)
            {
                _player.transform.position = clone.transform.position + Vector3.back;
                _player.TailSwipe();
                EngineLoop.RunFrames(5);
                // Invulnerable holds until the last clone is down: it is still true after the
                // first swipe and false after the second.
                Assert.True(health.Invulnerable == (clone != clones.Last()));
            }
            Assert.Equal(NPCState.Stunned, npc.State);
            bool defeated = false;
            // The handler records the defeat event so that each hit can be checked against it.
            manager.Events.RegisterEventHandler<BossBattleManager.BossDefeatedEvent>(e => defeated = true);
            for (int hit = 1; hit <= 3; hit++)
            {
                damage.TryDealDamage(_player, npc.gameObject, 1, null, npc.transform.position, Vector3.back);
                Assert.Equal(3 - hit, health.CurrentHealth);
                // After hit n, health is 3 - n and the phase equals n cast to BossPhase, and the
                // defeat event is raised only on the third hit.
                Assert.Equal((BossBattleManager.BossPhase)hit, manager.GetCurrentPhase());
                Assert.Equal(hit == 3, defeated);
            }
            // The defeated boss must be removed within 200 frames.
            GameBoot.RunUntil(() => npc == null, 200);
        }
    }
}
