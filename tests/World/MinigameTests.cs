using System;
using System.Collections.Generic;
using System.Reflection;
using Playful.SuperLucky.Gameplay.Minigames;
using Playful.SuperLucky.Gameplay.Minigames.ShootingGallery;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Utilities;
using Playful.Events;
using Playful.Unity.Events;
using UnityEngine;
using Xunit;

namespace Tests.World
{
    public class MinigameTests
    {
        public MinigameTests()
        {
            EngineLoop.Reset();
        }

        // A gallery target as its prefab holds it (a collider to hit, spark and flash particles), kept out of the way.
        static GameObject TargetPrefab(bool penalty)
        {
            var prefab = new GameObject(penalty ? "Penalty" : "Target");
            prefab.transform.position = new Vector3(0f, -1000f, 0f);
            prefab.AddComponent<BoxCollider>();
            var target = prefab.AddComponent<ShootingGalleryTarget>();
            Scene.Set(target, "_spark", Scene.Object("Spark", prefab.transform).AddComponent<ParticleSystem>());
            Scene.Set(target, "_flash", Scene.Object("Flash", prefab.transform).AddComponent<ParticleSystem>());
            target.IsPenalty = penalty;
            return prefab;
        }

        static void Pool(RandomPrefabPool pool, GameObject prefab)
        {
            Type itemType = typeof(RandomPrefabPool).GetNestedType("PoolItem", BindingFlags.NonPublic);
            var item = Activator.CreateInstance(itemType, true);
            Scene.Set(item, "_prefab", prefab);
            Scene.Set(item, "_weight", 1f);
            var items = Array.CreateInstance(itemType, 1);
            items.SetValue(item, 0);
            Scene.Set(pool, "_prefabPool", items);
        }

        static ShootingGalleryTarget[] LiveTargets(Transform row)
        {
            var targets = new List<ShootingGalleryTarget>();
            foreach (Transform child in row)
            {
                var target = child.GetComponent<ShootingGalleryTarget>();
                if (target != null) targets.Add(target);
            }
            return targets.ToArray();
        }

        // A ball hit: the damage the ball's collision sends to the collider it struck.
        static void Hit(ShootingGalleryTarget target, Component ball)
        {
            target.GetComponent<Collider>().SendEvent(new DamageInteractionEvent(ball));
        }

        [Fact]
        public void ShootingGalleryRunsItsRoundsScoresHitsAndIsWonOnPoints()
        {
            GlobalEvents.Node.ToString(); // the scene's global event host
            var minigame = Scene.Object("Minigame").AddComponent<MinigameManager>();
            Scene.Set(minigame, "_endMinigameTriggerToSend", "");
            var gallery = Scene.Object("Gallery").AddComponent<ShootingGalleryManager>();
            Scene.Set(gallery, "_numRounds", 2);
            Scene.Set(gallery, "_roundDuration", 5f);
            Scene.Set(gallery, "_timeBetweenRounds", 1f);
            Scene.Set(gallery, "_pointsToWin", 20);
            var ammo = Scene.Object("Ammo").AddComponent<ShootingGalleryAmmoManager>();
            Scene.Set(ammo, "_startingAmmo", 5);
            var row = Scene.Object("Row");
            Pool(row.AddComponent<RandomPrefabPool>(), TargetPrefab(false));
            var spawner = row.AddComponent<ShootingGalleryTargetRowSpawner>();
            Scene.Set(spawner, "_targetSlots", new[] { new ShootingGalleryTargetRowSpawner.TargetSlot(), new ShootingGalleryTargetRowSpawner.TargetSlot() });
            var ball = new GameObject("Ball").AddComponent<Rigidbody>();
            MinigameManager.MinigameEndResult? result = null;
            GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(e => result = e.Result);
            foreach (var go in new[] { minigame.gameObject, gallery.gameObject, ammo.gameObject, row }) go.SetActive(true);

            EngineLoop.RunFrames(60); // the countdown, then round 1 with two targets
            Assert.Equal(1, gallery.RoundNumber);
            var targets = LiveTargets(row.transform);
            Assert.Equal(2, targets.Length);

            Hit(targets[0], ball);
            Hit(targets[0], ball); // a second hit on a dying target does not count
            Assert.Equal(5, gallery.GetPointTotal());
            Assert.Equal(6, ammo.GetAmmoCount());

            Hit(targets[1], ball);
            EngineLoop.RunFrames(110); // both targets gone (a second after their hits): round 1 ends early, round 2 starts after the countdown
            Assert.Equal(2, gallery.RoundNumber);
            foreach (var target in LiveTargets(row.transform)) Hit(target, ball);
            EngineLoop.RunFrames(60); // the last round ends once its targets are gone, and with it the gallery

            Assert.Equal(20, gallery.GetPointTotal());
            Assert.Equal(MinigameManager.MinigameEndResult.Win, result);
        }
    }
}
