/*
 * A shared asset that spawns rewards at a point. DoEffect adds _spawnOffset, then either asks the
 * player to spawn coins through a SpawnCoinEvent, or instantiates _prefab _spawnCount times, and
 * then plays the optional begin effect. Prefab positions are laid out as a ring, a random cluster
 * or a line. They are delivered either by popping in at each point (BloopIn) or by launching from
 * the centre towards each point (Fountain), both run through StaticCoroutine. Point arrays come
 * from an ObjectPool created on first use, and that pool and its _initialized flag live with the
 * asset, so every user of it shares them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Playful.Core.Extensions;
using Playful.Core.Pool;
using Playful.Events;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Trinkets;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Playful.SuperLucky.Gameplay.Pickups
{
    [CreateAssetMenu(fileName = "PickupSpawnData", menuName = "Effects/PickupSpawnData", order = 2)]
    public class PickupSpawnData : ScriptableObject
    {
        public enum SpawnType
        {
            CoinSwoosh,
            Prefab,
        }

        public enum SpawnPattern
        {
            Ring = 0,
            CircleCluster,
            Line
        }

        public enum SpawnPatternDeliveryMethod
        {
            BloopIn = 0,
            Fountain
        }
        
        [SerializeField]
        private SpawnType _spawnType;

        [SerializeField]
        private float _initialSpawnDelay;

        [SerializeField]
        private SpawnCoinReceiver.RewardType _coinSwooshRewardType;
    
        [SerializeField]
        private EffectData _beginEffect;

        [Header("Prefab-only Settings")]
        [SerializeField]
        private GameObject _prefab;
        [SerializeField]
        private SpawnPattern _pattern;
        [SerializeField]
        private SpawnPatternDeliveryMethod _delivery;

        /// <summary>
        /// Passed to LaunchAt as the lowest speed for fountain launches.
        /// </summary>
        [SerializeField]
        private float _minimumFountainSpeed = 10;

        /// <summary>
        /// Zero makes DoEffect do nothing at all. It is also the coin count sent for CoinSwoosh.
        /// </summary>
        [SerializeField]
        private int _spawnCount = 1;

        /// <summary>
        /// The ring radius, the cluster disk radius, or the line length.
        /// </summary>
        [SerializeField]
        private float _deliveryRadius = 2f;

        /// <summary>
        /// Added in world space and not rotated.
        /// </summary>
        [SerializeField]
        private Vector3 _spawnOffset; // where should we spawn it?

        /// <summary>
        /// Spread evenly over the spawns; for example 0.25 with 5 spawns gives 0.05 s between them.
        /// </summary>
        [SerializeField]
        private float _deliveryDuration = .25f;

        /// <summary>
        /// Arrays are sized by _spawnCount when the pool creates them, so pooled arrays keep that
        /// length.
        /// </summary>
        private ObjectPool<Vector3[]> _pointPool;

        private bool _initialized;

        private void Initialize()
        {
            if (_initialized)
                return;

            _pointPool = new ObjectPool<Vector3[]>(() =>
            {
                return new Vector3[_spawnCount];
            });
            _initialized = true;
        }

        /// <summary>
        /// Points step along the rotated forward by radius / count, starting at position. For
        /// radius 2 and count 4 they sit at 0, 0.5, 1 and 1.5, so the last point stops short of the
        /// full radius.
        /// </summary>
        private void SetLinePoints(Vector3[] points, Vector3 position, Quaternion rotation)
        {
            Vector3 forward = rotation * Vector3.forward;
            float increment = _deliveryRadius / _spawnCount;
            for (int i = 0; i < points.Length; i++)
                points[i] = position + forward * increment * i;
        }

        /// <summary>
        /// Random points, uniform inside a disk in the local XZ plane, turned by rotation.
        /// </summary>
        private void SetClusterPoints(Vector3[] points, Vector3 position, Quaternion rotation)
        {
            for (int i = 0; i < points.Length; i++)
            {
                var circlePoint = Random.insideUnitCircle * _deliveryRadius;
                // For 3D
                points[i] = position + rotation * new Vector3(circlePoint.x, 0, circlePoint.y);
            }
        }

        /// <summary>
        /// Equal angles around the circle. For count 4 the angles are 0, 90, 180 and 270 degrees,
        /// and i = 1 gives local (0, 0, r).
        /// </summary>
        private void SetCirclePoints(Vector3[] points, Vector3 position, Quaternion rotation)
        {
            for (int i = 0; i < points.Length; i++)
            {
                float t = (float)i / (float)points.Length * Mathf.PI * 2;

                // For 3D
                points[i] = position + rotation * new Vector3(Mathf.Cos(t) * _deliveryRadius, 0, Mathf.Sin(t) * _deliveryRadius);
            }
        }

        /// <summary>
        /// Trinkets spawned this way have IgnorePermanence set.
        /// </summary>
        private GameObject CreateObject(Vector3 position, Quaternion rotation)
        {
            GameObject spawned = Instantiate(_prefab, position, rotation);
            var trinket = spawned.GetComponent<Trinket>();

            if (trinket != null)
                trinket.IgnorePermanence = true;

            return spawned;
        }

        /// <summary>
        /// Waits the initial delay, then spawns one object at each point in turn, pausing between
        /// spawns.
        /// </summary>
        private IEnumerator DoBloopIn(Vector3[] points, Quaternion rotation)
        {
            yield return new WaitForSeconds(_initialSpawnDelay);

            float spawnDelay = _deliveryDuration / _spawnCount;

            for (int i = 0; i < points.Length; i++)
            {
                var go = CreateObject(points[i], rotation);
                PlayEffectOnEnable.PrimeAndPlay(go);

                if (spawnDelay > 0f)
                    yield return new WaitForSeconds(spawnDelay);
            }
        }

        /// <summary>
        /// Every object is created at the centre and launched towards its point. Its colliders stay
        /// off for 0.15 s of the launch.
        /// </summary>
        private IEnumerator DoFountain(Vector3[] points, Vector3 position, Quaternion rotation)
        {
            yield return new WaitForSeconds(_initialSpawnDelay);

            float spawnDelay = _deliveryDuration / _spawnCount;

            for (int i = 0; i < points.Length; i++)
            {
                var go = CreateObject(position, rotation);

                // Ignore physics temporarily during launch to prevent edge-based floor bounce bugs.
                HelperFunctions.ToggleAllColliders(go.transform, false);
                StaticCoroutine.Do(() =>
                {
                    // The object may have been destroyed before the delay ends.
                    if (go!=null) HelperFunctions.ToggleAllColliders(go.transform);
                }, .15f);
                HelperFunctions.LaunchAt(go.transform, points[i], true, _minimumFountainSpeed);
                
                if (spawnDelay > 0f)
                    yield return new WaitForSeconds(spawnDelay);
            }
        }

        /// <summary>
        /// Nothing happens unless a live player exists and the game is really running.
        /// </summary>
        private void DoCoinSwoosh(Vector3 position)
        {
            if (PlayerController.Instance != null && !PlayerController.Instance.IsDead && GameConfiguration.IsGameReallyRunning)
            {
                PlayerController.Instance.SendEvent(new SpawnCoinEvent(position, _coinSwooshRewardType, _spawnCount));
            }
        }

        private void DoPrefabSpawn(Vector3 position, Quaternion rotation)
        {
            // No prefab means no spawn, but DoEffect still plays the begin effect.
            if (_prefab == null) return;

            Initialize();

            Vector3[] points = _pointPool.GetObject();

            switch (_pattern)
            {
                case SpawnPattern.Ring:
                    SetCirclePoints(points, position, rotation);
                    break;
                case SpawnPattern.CircleCluster:
                    SetClusterPoints(points, position, rotation);
                    break;
                case SpawnPattern.Line:
                    SetLinePoints(points, position, rotation);
                    break;
            }

            switch (_delivery)
            {
                case SpawnPatternDeliveryMethod.BloopIn:
                    StaticCoroutine.Do(DoBloopIn(points, rotation));
                    break;
                case SpawnPatternDeliveryMethod.Fountain:
                    StaticCoroutine.Do(DoFountain(points, position, rotation));
                    break;
            }
        }
    
        public void DoEffect(Vector3 position, Quaternion rotation)
        {
            // A zero count also skips the begin effect.
            if (_spawnCount == 0) return;

            position = position + _spawnOffset;
            
            if (_spawnType == SpawnType.CoinSwoosh)
            {
                DoCoinSwoosh(position);
            }
            else
            {
                DoPrefabSpawn(position, rotation);
            }

            if (_beginEffect != null)
            {
                _beginEffect.DoEffects(position, rotation);
            }
        }
    }
}
