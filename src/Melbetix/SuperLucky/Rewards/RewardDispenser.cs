/*
 * Spawns bursts of reward objects from a point and can launch each one toward a destination, while
 * a saved counter tracks how many bursts are left. TryExplodeRewards starts ExplosionSequence,
 * which does nothing once SplosionsRemaining is zero. Otherwise it spawns RewardsPerSplosion
 * copies of RewardPrefab, parents them to this object, plays a sound at each one and launches each
 * one, then decrements the counter and marks the record dirty. SerializeToObjectTable writes only
 * SplosionsRemaining, so that counter is the only state the record saves and restores.
 */
using System.Collections;
using System.Collections.Generic;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using Playful.Unity.Audio;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Rewards
{
    public class RewardDispenser : MonoBehaviour, ISerializeToObjectTable
    {
        /// <summary>
        /// The same limit is passed to both EffectUtil.ExplodePrefabFromArea and
        /// HelperFunctions.LaunchAt, so the spawn and the launch use one value.
        /// </summary>
        private const float MaximumBelowDistanceForRewardExplosion = 5.0f;

        /// <summary>
        /// This value is saved through the record. Each sequence that passes the check subtracts
        /// one, and at zero later TryExplodeRewards calls spawn nothing.
        /// </summary>
        public int SplosionsRemaining;
        public float SplosionSpawnRadius = 2;
        public float SplosionLaunchRadius = 6;
        public float SplosionMinLaunchSpeed = 16;
        public int RewardsPerSplosion = 3;
        public GameObject RewardPrefab;
        public Transform SplosionSourceTransform;
        public Transform SplosionDestinationTransform;

        public string RewardSpawnSound;

        private RecordElement _record;

        private void Start()
        {
            // In the hub the record uses Disk permanence for both arguments. Elsewhere it uses
            // Checkpoint for the first and Level for the second.
            if (GameConfiguration.IsInHub)
                _record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk, RecordPermanence.Disk);
            else
                _record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Checkpoint, RecordPermanence.Level);
        }

        public void TryExplodeRewards()
        {
            StartCoroutine(ExplosionSequence());
        }

        IEnumerator ExplosionSequence()
        {
            // The sequence waits two frames before it reads SplosionsRemaining.
            yield return null;
            yield return null;

            if (SplosionsRemaining > 0)
            {
                if (RewardPrefab != null)
                {
                    // With no explicit source, the dispenser's own transform is used, and the last
                    // argument tells the helper that this fallback was taken.
                    Transform sourceTransform = this.SplosionSourceTransform == null ? this.transform : this.SplosionSourceTransform;

                    List<GameObject> rewardObjects = EffectUtil.ExplodePrefabFromArea(this.RewardPrefab, this.RewardsPerSplosion, sourceTransform.position,
                        SplosionSpawnRadius, SplosionLaunchRadius, true, SplosionMinLaunchSpeed, MaximumBelowDistanceForRewardExplosion,
                        this.gameObject, this.SplosionSourceTransform == null);

                    bool shouldPlayRewardAudio = !string.IsNullOrEmpty(RewardSpawnSound);
                    bool shouldLaunchRewards = this.SplosionDestinationTransform != null;

                    if (rewardObjects != null)
                    {
                        for (int i = 0; i < rewardObjects.Count; i++)
                        {
                            rewardObjects[i].transform.SetParent(this.transform, true);
                            Transform rewardTransform = rewardObjects[i].transform;

                            if (shouldPlayRewardAudio)
                            {
                                PlayfulAudio.PostEventAt(RewardSpawnSound, rewardTransform.position);
                            }

                            if (shouldLaunchRewards)
                            {
                                HelperFunctions.LaunchAt(rewardTransform, SplosionDestinationTransform.position, true,
                                    MaximumBelowDistanceForRewardExplosion);
                            }
                        }
                    }
                }

                // The decrement runs even when RewardPrefab is null, so a burst is spent without
                // spawning anything. MarkDirty flags the new count for saving.
                SplosionsRemaining--;
                _record.MarkDirty();
            }
        }


        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            stream.Serialize(ref SplosionsRemaining);
        }
    }
}
