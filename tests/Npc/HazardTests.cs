using System;
using System.Linq;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Obstacles;
using Playful.SuperLucky.Gameplay.Obstacles.Lasers;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Spawners;
using Playful.Unity.Events;
using Playful.Unity.ProjectileSystem;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Npc
{
    [Collection("Game Npc")]
    public class HazardTests : IDisposable
    {
        readonly PlayerController _player;
        readonly GameObject _level;

        public HazardTests()
        {
            GameBoot.Ensure();
            _level = new GameObject("LevelSettings");
            _level.AddComponent<LevelSettings>();
            _player = Scene.Player(new Vector3(0, 0, -20));
            EngineLoop.RunFrames(1);
        }

        public void Dispose()
        {
            foreach (var o in new Object[] { _player.gameObject, _level }) Object.Destroy(o);
            foreach (var n in Object.FindObjectsOfType<NPCElement>(true)) Object.Destroy(n.gameObject);
            foreach (var p in Object.FindObjectsOfType<Projectile>(true)) Object.Destroy(p.gameObject);
            foreach (var go in Object.FindObjectsOfType<GameObject>(true).Where(g => g.name.StartsWith("Marker"))) Object.Destroy(go);
            EngineLoop.RunFrames(1);
        }

        // A projectile prefab as its asset holds it: a ball with a collider and the mover.
        static Projectile Ball()
        {
            var go = Scene.Object("Fireball");
            go.AddComponent<SphereCollider>();
            go.AddComponent<ProjectileMover>().ForwardEffect = Scene.Object("MarkerTrail");
            var p = go.AddComponent<Projectile>();
            Scene.Fill(go);
            return p;
        }

        static Projectile[] Flying()
        {
            return Object.FindObjectsOfType<Projectile>().Where(p => p.gameObject.activeInHierarchy).ToArray();
        }

        [Fact]
        public void SpawnerFiresASpreadSalvoThatFliesForwardUntilItsLifetimeEnds()
        {
            var go = Scene.Object("Spawner", null, new Vector3(0, 0, 10));
            var spawner = go.AddComponent<ProjectileSpawner>();
            spawner.ProjectilePrefab = Ball();
            spawner.MoverType = ProjectileMover.ProjectileMoverType.Forward;
            spawner.Speed = 10f;
            spawner.UseGravity = false;
            spawner.NumShots = 3;
            spawner.MaxSpreadDegrees = 90f;
            spawner.Cooldown = 100f;
            spawner.Lifetime = 2f;
            Scene.Activate(go);

            EngineLoop.RunFrames(60);
            var balls = Flying().OrderBy(b => b.transform.position.x).ToArray();
            Assert.Equal(3, balls.Length);
            // Each flew Speed x TimeAlive from the spawner, at -45, 0 and +45 degrees.
            for (int i = 0; i < 3; i++)
            {
                var travelled = balls[i].transform.position - go.transform.position;
                Assert.Equal(10f * balls[i].TimeAlive, travelled.magnitude, 2);
                Assert.Equal(45f * (i - 1), Vector3.SignedAngle(Vector3.forward, travelled, Vector3.up), 1);
            }
            EngineLoop.RunFrames(100);
            Assert.Empty(Flying());
            Object.Destroy(go);
        }

        // A spawner that the level starts by its trigger long after the level began fires one salvo, then waits its cooldown.
        [Fact]
        public void SpawnerStartedByItsTriggerFiresOneSalvoAndWaitsItsCooldown()
        {
            var go = Scene.Object("Spawner", null, new Vector3(0, 0, 10));
            var spawner = go.AddComponent<ProjectileSpawner>();
            spawner.ProjectilePrefab = Ball();
            spawner.UseGravity = false;
            spawner.StartEnabled = false;
            spawner.StartTrigger = "open fire";
            spawner.Cooldown = 1f;
            Scene.Activate(go);
            EngineLoop.RunFrames(250);
            SharedTrigger.Send("open fire", go);
            EngineLoop.RunFrames(40);
            Assert.Single(Flying());
            Object.Destroy(go);
        }

        // A shot that sticks in a wall goes back to the pool after its time there; the next salvo takes it out again and it flies.
        [Fact]
        public void ShotStuckInAWallGoesBackToThePoolAndFliesWhenFiredAgain()
        {
            var go = Scene.Object("Spawner", null, new Vector3(0, 0, 10));
            var spawner = go.AddComponent<ProjectileSpawner>();
            spawner.ProjectilePrefab = Ball();
            spawner.Speed = 10f;
            spawner.UseGravity = false;
            spawner.Cooldown = 1f;
            spawner.DestroyOnContactWorld = false;
            spawner.StickInWorldOnContact = true;
            spawner.StuckInWorldLifetime = 0.2f;
            Scene.Activate(go);
            var wall = Scene.Activate(Scene.Object("MarkerWall", null, new Vector3(0, 0, 13))).AddComponent<BoxCollider>();
            GameBoot.RunUntil(() => Flying().Length == 1, 40);
            var shot = Flying()[0];
            shot.SendMessage("OnCollisionEnter", Scene.Contact(wall, shot.transform.position));
            GameBoot.RunUntil(() => !shot.gameObject.activeInHierarchy, 20);
            GameBoot.RunUntil(() => shot.gameObject.activeInHierarchy, 60);
            var from = shot.transform.position;
            EngineLoop.RunFrames(10);
            Assert.Equal(2f, Vector3.Distance(from, shot.transform.position), 2);
            Object.Destroy(go);
        }

        // A shot that the level throws on its own, with no spawner (no pool), is gone once it hits a wall.
        [Fact]
        public void ShotWithoutASpawnerIsGoneOnceItHitsAWall()
        {
            var shot = Ball();
            shot.DestroyOnContactWorld = true;
            Scene.Activate(shot.gameObject);
            var wall = Scene.Activate(Scene.Object("MarkerWall", null, new Vector3(0, 0, 2))).AddComponent<BoxCollider>();
            EngineLoop.RunFrames(5);
            shot.SendMessage("OnCollisionEnter", Scene.Contact(wall, shot.transform.position));
            EngineLoop.RunFrames(1);
            Assert.True(shot == null);
        }

        // A shot for the player hurts it and is put back in the pool; one for enemies only passes through it.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ProjectileHittingThePlayerHurtsItAndIsReturned(bool forThePlayer)
        {
            // The player moves (and so touches what it meets) once the spawn lock that the level's fade-in releases is off;
            // it is let go when the shot is on its way, so that it has not fallen far by then.
            _player.transform.position = Vector3.zero;
            _player.Health.MaxHealth = _player.Health.CurrentHealth = 3;
            var go = Scene.Object("Spawner", null, new Vector3(0, 0, 3));
            go.transform.rotation = Quaternion.LookRotation(Vector3.back);
            var spawner = go.AddComponent<ProjectileSpawner>();
            spawner.ProjectilePrefab = Ball();
            spawner.Speed = 10f;
            spawner.UseGravity = false;
            spawner.Cooldown = 100f;
            spawner.DamagePlayer = spawner.DestroyOnContactPlayer = forThePlayer;
            Scene.Activate(go);
            EngineLoop.RunFrames(25);
            _player.Frozen = true;
            _player.Frozen = false;
            GameBoot.RunUntil(() => Flying().Length == 1, 10);
            GameBoot.RunUntil(() => Flying().Length == 0 || Flying()[0].transform.position.z < -1f, 30);
            Assert.Equal(forThePlayer ? 2 : 3, _player.Health.CurrentHealth);
            Assert.Equal(forThePlayer ? 0 : 1, Flying().Length);
            Object.Destroy(go);
        }

        // A spiked platform built without a visual of its own still runs its cycle: it spikes on the pulse, calms down
        // and spikes again.
        [Fact]
        public void SpikedPlatformWithoutAVisualSpikesCalmsDownAndSpikesAgain()
        {
            var go = Scene.Object("SpikePlatform", null, new Vector3(10, 0, 10));
            go.AddComponent<LocalEvents>();
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<NPCElement>();
            go.AddComponent<AirWaypointMotor>();
            var platform = go.AddComponent<NPCDamagePlatformController>();
            Scene.Activate(go);
            GameBoot.RunUntil(() => platform.State == NPCDamagePlatformController.ControllerState.Spike, 10);
            GameBoot.RunUntil(() => platform.State == NPCDamagePlatformController.ControllerState.Normal, 200);
            GameBoot.RunUntil(() => platform.State == NPCDamagePlatformController.ControllerState.Spike, 200);
        }

        [Fact]
        public void SpawnerPutsAnEnemyOnEachLocationAndATriggerReplacesThem()
        {
            var go = Scene.Object("WaveSpawner");
            var spawner = go.AddComponent<RefreshablePrefabSpawner>();
            var locations = new System.Collections.Generic.List<Transform>();
            for (int i = 0; i < 2; i++) locations.Add(Scene.Object("Spot" + i, go.transform, new Vector3(5 * i, 0, 8)).transform);
            Scene.Set(spawner, "_prefab", Scene.Enemy("Wriggle", Vector3.zero, 1).gameObject);
            Scene.Set(spawner, "_spawnLocations", locations);
            Scene.Set(spawner, "_spawnTrigger", "wave");
            Scene.Activate(go);
            EngineLoop.RunFrames(1);

            SharedTrigger.Send("wave", go);
            var first = Wave();
            Assert.Equal(new[] { new Vector3(0, 0, 8), new Vector3(5, 0, 8) }, first.Select(n => n.transform.position));
            SharedTrigger.Send("wave", go);
            EngineLoop.RunFrames(1);
            Assert.All(first, n => Assert.True(n == null));
            Assert.Equal(2, Wave().Length);
            Object.Destroy(go);
        }

        static NPCElement[] Wave()
        {
            return Object.FindObjectsOfType<NPCElement>(true).Where(n => n.name.StartsWith("Wriggle(")).OrderBy(n => n.transform.position.x).ToArray();
        }

        [Fact]
        public void DamageRingHurtsThePlayerOnlyOnItsEdgeAndNotWhileItIsHeld()
        {
            _player.transform.position = Vector3.zero;
            _player.Health.MaxHealth = _player.Health.CurrentHealth = 3;
            var go = Scene.Object("Shockwave");
            Scene.Set(go.AddComponent<DamageRing>(), "_ringLocalRadius", 3f);
            Scene.Activate(go);
            go.transform.position = new Vector3(3, 0, 0);
            EngineLoop.RunFrames(2);
            Assert.Equal(3, _player.Health.CurrentHealth);

            // Let go of the spawn lock (the level's fade-in would): inside the ring is safe, its edge is not.
            _player.Frozen = true;
            _player.Frozen = false;
            go.transform.position = Vector3.zero;
            EngineLoop.RunFrames(2);
            Assert.Equal(3, _player.Health.CurrentHealth);
            go.transform.position = new Vector3(3, 0, 0);
            EngineLoop.RunFrames(1);
            go.transform.position = new Vector3(9, 0, 0);
            EngineLoop.RunFrames(2);
            Assert.Equal(2, _player.Health.CurrentHealth);
            Object.Destroy(go);
        }

        // A laser as a level holds it, shining along +z from where it stands, with its beam and warning visuals.
        static LaserEmitter Laser(Vector3 position)
        {
            var go = Scene.Object("MarkerLaser", null, position);
            var laser = go.AddComponent<LaserEmitter>();
            Scene.Set(laser, "_rayVisual", Scene.Object("Beam", go.transform));
            Scene.Set(laser, "_warningVisual", Scene.Object("Warning", go.transform));
            Scene.Set(laser, "_activationEffect", ScriptableObject.CreateInstance<Playful.SuperLucky.Effects.EffectData>());
            Scene.Set(laser, "_startActive", true);
            Scene.Activate(go);
            return laser;
        }

        // Once it has warned and reached its full length, a laser hurts the enemy in its beam; a block in front of another
        // enemy stops the beam there and keeps that enemy from harm.
        [Fact]
        public void ALaserHurtsTheEnemyInItsBeamAndABlockStopsIt()
        {
            var open = Scene.Activate(Scene.Enemy("MarkerOpen", new Vector3(10, 0, 5), 3).gameObject).GetComponent<CharacterHealth>();
            var hidden = Scene.Activate(Scene.Enemy("MarkerHidden", new Vector3(-10, 0, 6), 3).gameObject).GetComponent<CharacterHealth>();
            var block = Scene.Object("MarkerBlock", null, new Vector3(-10, 0, 3));
            block.AddComponent<BoxCollider>();
            block.SetActive(true);
            var laser = Laser(new Vector3(10, 0, 0));
            var blocked = Laser(new Vector3(-10, 0, 0));
            EngineLoop.RunFrames(10);
            Assert.Equal(LaserEmitter.LaserState.Extending, laser.State); // still warning: nothing is hurt yet
            Assert.Equal(3, open.CurrentHealth);
            GameBoot.RunUntil(() => laser.State == LaserEmitter.LaserState.Extended, 50);
            EngineLoop.RunFrames(2);
            Assert.True(open.CurrentHealth < 3);
            Assert.Equal(3, hidden.CurrentHealth);
            // Each beam's visual reaches to what it hit first: the enemy's near side, the block's near face.
            Assert.Equal(4.5f, laser.transform.Find("Beam").localScale.z, 3);
            Assert.Equal(2.5f, blocked.transform.Find("Beam").localScale.z, 3);
        }

        // A crusher coming down on the grounded player hurts it and holds it squished until it has lifted for a while.
        [Fact]
        public void CrusherComingDownHurtsAndHoldsThePlayer()
        {
            var floor = new GameObject("Floor");
            floor.AddComponent<BoxCollider>().size = new Vector3(100, 100, 100);
            floor.transform.position = new Vector3(0, -50, 0);
            _player.transform.position = new Vector3(0, 1, 0);
            _player.Health.MaxHealth = _player.Health.CurrentHealth = 3;
            var go = Scene.Object("Crusher", null, new Vector3(0, 2.5f, 0));
            var box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(2, 1, 2);
            go.AddComponent<CrushOnTrigger>();
            Scene.Activate(go);
            _player.Frozen = true;
            _player.Frozen = false;
            EngineLoop.RunFrames(2);
            for (int i = 0; i < 10 && _player.Health.CurrentHealth == 3; i++)
            {
                go.transform.position += Vector3.down * 0.1f;
                EngineLoop.RunFrames(1);
            }
            Assert.Equal(2, _player.Health.CurrentHealth);
            Assert.False(_player.MovementEnabled);

            go.transform.position = new Vector3(0, 10, 0);
            EngineLoop.RunFrames(10);
            Assert.False(_player.MovementEnabled);
            EngineLoop.RunFrames(30);
            Assert.True(_player.MovementEnabled);
            Assert.Equal(2, _player.Health.CurrentHealth);
            Object.Destroy(go);
            Object.Destroy(floor);
        }
    }
}
