/*
 * Bursts a number of prefab copies out of an area once. It then plays the disappear effects,
 * optionally destroys its own object and plays a player voice effect. The burst runs in Start when
 * DoThisOnStartInstead is set. Otherwise it waits for a ball hit or a burrow event, or for a stomp
 * when DoThisOnStompInstead is set. _didSpawn makes sure only the first of these ever spawns.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Spawners
{
    public class SpawnPrefabsOnTrigger : Element
    {
        public int PrefabSpawnCount = 1;
        public Transform SpawnAnchor;
        public float SpawnRadius = 2;

        public string ToSpawn;
        public GameObject ToSpawnPrefab;
        
        public float PrefabLaunchRadius = 6;
        public float PrefabMinimumLaunchSpeed = 16;
        public bool DisappearAfterSpawn = true;
        
        public bool DoThisOnStompInstead;
        public bool DoThisOnStartInstead;
        public bool MakeLaunchedThingsFaceOrigin = false;
        public string DisappearEffect = "GenericExplosion";
        public Transform EffectAnchor;
        public GameObject DisapperEffectPrefab;
        public string PlayerVoxEffect;
        
        /// <summary>
        /// Set on the first DoSpawn call and never cleared, so later events on this object do
        /// nothing.
        /// </summary>
        private bool _didSpawn;

        /// <summary>
        /// The body has no yield return, so it runs to the end synchronously inside StartCoroutine.
        /// </summary>
        private IEnumerator DoSpawn()
        {
            if (_didSpawn)
            {
                yield break;
            }

            _didSpawn = true;
            
            Vector3 spawnLocation;

            if (SpawnAnchor != null)
            {
                spawnLocation = SpawnAnchor.position;
            }
            else
            {
                spawnLocation = transform.position;
            }
            
            List<GameObject> spawnedObjects = EffectUtil.ExplodePrefabFromArea(GameDB.GetPrefab(ToSpawn, ToSpawnPrefab), PrefabSpawnCount, spawnLocation, SpawnRadius,
                PrefabLaunchRadius, true, PrefabMinimumLaunchSpeed);

            if (spawnedObjects != null && MakeLaunchedThingsFaceOrigin)
            {
                for (int i = 0; i < spawnedObjects.Count; i++)
                {
                    GameObject spawn = spawnedObjects[i];
                    if (spawn == null)
                    {
                        continue;
                    }

                    Vector3 directionToOrigin = spawnLocation - spawn.transform.position;
                    // Zeroing y limits the turn to yaw, so launched objects stay upright while
                    // they face the spawn point.
                    directionToOrigin.y = 0;
                    spawn.transform.rotation = Quaternion.LookRotation(directionToOrigin);
                }
            }
            
            // The named effect and the optional effect prefab both appear at EffectAnchor when it
            // is set, and at the spawn location otherwise.
            Vector3 disappearAt = EffectAnchor != null ? EffectAnchor.position : spawnLocation;

            EffectUtil.PlayEffectAt(this, DisappearEffect, disappearAt);

            if (DisapperEffectPrefab != null)
            {
                Instantiate(DisapperEffectPrefab, disappearAt, DisapperEffectPrefab.transform.rotation);
            }

            if (DisappearAfterSpawn)
            {
                // Destroy is deferred to the end of the frame, so the voice effect below still
                // plays.
                Destroy(gameObject);
            }

            if (!string.IsNullOrEmpty(PlayerVoxEffect))
            {
                PlayerController player = PlayerController.Instance;
                if (player != null)
                {
                    EffectUtil.PlayEffect(player, PlayerVoxEffect);
                }
            }
        }

        private void OnBallHitEvent(BallHitEvent e)
        {
            if (e == null)
            {
                return;
            }

            // Hits flagged to allow collectable pickups do not spawn.
            if (e.AllowCollectablePickups)
            {
                return;
            }

            StartCoroutine(DoSpawn());
        }

        private void OnBurrowEvent(BurrowStateEvent e)
        {
            // Burrow events are accepted and spawn whatever the stomp setting is.
            e.Accept();
            StartCoroutine(DoSpawn());
        }

        private void OnSwipeEvent(SwipeInteractionEvent e)
        {
            // The stomp flag only adds stomp handling. Ball hits and burrows are still registered
            // in Start and still spawn.
            if (!DoThisOnStompInstead)
            {
                return;
            }

            if (!e.IsStomp)
            {
                return;
            }
            
            StartCoroutine(DoSpawn());
        }
        
        private void Start()
        {
            if (DoThisOnStartInstead)
            {
                // Spawning at start skips registering the event handlers, so this object never
                // reacts to hits, burrows or stomps.
                StartCoroutine(DoSpawn());
                return;
            }
            
            Events.RegisterEventHandler<BallHitEvent>(OnBallHitEvent);
            Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowEvent);
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeEvent);
        }
    }
}
