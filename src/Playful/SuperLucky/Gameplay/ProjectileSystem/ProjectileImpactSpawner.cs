/*
 * Listens for environment collisions on the required Projectile and, when the event's tag is in
 * _validEnvironmentTags, instantiates SpawnPrefab at the hit point shifted vertically by
 * SpawnHeightOffset. Spawns are limited to one per Cooldown seconds of game time.
 */
using Playful.Unity;
using Playful.Unity.ProjectileSystem;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.ProjectileSystem
{
    [RequireComponent(typeof(Projectile))]
    public class ProjectileImpactSpawner : Element
    {
        [SerializeField]
        private GameObject SpawnPrefab;
        public float Cooldown = 1.0f;
        public float SpawnHeightOffset = -1.0f;
        [SerializeField]
        private List<string> _validEnvironmentTags = new List<string>();
        float _lastSpawn;

        void Start()
        {
            Events.RegisterEventHandler<Unity.ProjectileSystem.Projectile.CollisionWithEnvironmentEvent>(OnSpawn);
        }

        void OnSpawn(Unity.ProjectileSystem.Projectile.CollisionWithEnvironmentEvent e)
        {
            // Tags are matched by exact string; an empty list means nothing is ever spawned.
            if (_validEnvironmentTags.Contains(e.EnvironmentTypeTag))
            {
                SpawnObject(e.HitPoint);
            }
        }

        private GameObject SpawnObject(Vector3 targetPosition)
        {
            if (SpawnPrefab == null)
                return null;

            // _lastSpawn starts at 0, so no spawn happens before Time.time reaches Cooldown: at
            // Time.time 0.4 with Cooldown 1, 0.4 - 0 < 1 and the call returns null.
            if (Time.time - _lastSpawn < Cooldown)
                return null;

            // With the default offset of -1, the object appears one unit below the hit point, with
            // no rotation.
            GameObject goInstance = GameObject.Instantiate(SpawnPrefab, targetPosition + new Vector3(0, SpawnHeightOffset, 0), Quaternion.identity);
            _lastSpawn = Time.time;

            return goInstance;
        }
    }
}
