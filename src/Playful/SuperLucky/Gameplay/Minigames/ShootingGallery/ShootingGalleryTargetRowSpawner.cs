/*
 * Fills a row with randomly chosen target prefabs at each round start, and destroys the row's
 * children when a round or the minigame ends. Each slot in _targetSlots sits
 * _unitsBetweenEachTarget further along the local X axis and rolls against its own spawn chance.
 * Prefabs come from a RandomPrefabPool on the same object. Chances can be set per slot or sampled
 * from an animation curve in the editor, and editor gizmos show each slot's chance as a green bar.
 */
using System;
using System.Collections.Generic;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryTargetRowSpawner : MonoBehaviour
    {
        [Serializable]
        public class TargetSlot
        {
            [SerializeField, Tooltip("The chance between [0,1] that a target will spawn at this slots location")]
            private float _percentageChance = 1;

            public float PercentageChance
            {
                get { return _percentageChance; }
                set { _percentageChance = value; }
            }
        }

        [SerializeField, Tooltip("Used to specify how many target slots to generate and the percentage chance each slot has to spawn a target.")]
        private TargetSlot[] _targetSlots;
        [SerializeField]
        private float _unitsBetweenEachTarget = 1f;

        [SerializeField, Tooltip("If true the percentage chance for each slot will be generated using the specified animation curve.")]
        private bool _useAnimCurve;
        [SerializeField]
        private AnimationCurve _percentageChanceAnimCurve;

        /// <summary>
        /// Fetched in Start; when it is missing, GetNewTarget returns null and the slots spawn
        /// nothing.
        /// </summary>
        private RandomPrefabPool _prefabPool;

        private void Start()
        {
            _prefabPool = GetComponent<RandomPrefabPool>();
            if(_prefabPool == null)
            {
                DebugPlayful.LogError("ShootingGalleryTargetRowSpawner["+name+"] is missing a RandomPrefabPool.");
            }

            // Handlers are registered only when a global event node exists at Start; OnDestroy
            // removes them under the same check.
            if(GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
                GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
                GlobalEvents.Node.RegisterEventHandler<MinigameManager.MinigameOverEvent>(OnMiniGameOverEvent);
            }
        }

        private void OnDestroy()
        {
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
                GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
                GlobalEvents.Node.RemoveEventHandler<MinigameManager.MinigameOverEvent>(OnMiniGameOverEvent);
            }
        }

        private void StartRound()
        {
            SpawnTargets();
        }

        private void SpawnTargets()
        {
            for (int i = 0; i < _targetSlots.Length; ++i)
            {
                // Example: with PercentageChance 0.3, a draw of 0.25 spawns a target and a draw of
                // 0.6 leaves the slot empty; a chance of 0 never spawns.
                float random = UnityEngine.Random.Range(0, 1f);
                if (random < _targetSlots[i].PercentageChance)
                {
                    GameObject target = GetNewTarget();
                    if(target != null)
                    {
                        // The target is parented before localPosition is set, so slot i lands at i
                        // times the spacing along the row's local X. For example, slot 3 with
                        // spacing 1.5 sits at x 4.5.
                        target.transform.parent = transform;
                        target.transform.localPosition = Vector3.right * _unitsBetweenEachTarget * i;
                    }
                }
            }
        }

        private void CleanupTargets()
        {
            // Collects all children first, then destroys them; every child of this object is
            // removed, not only spawned targets.
            List<Transform> children = new List<Transform>(transform.childCount);
            for (int i = 0; i < transform.childCount; ++i)
            {
                children.Add(transform.GetChild(i));
            }
            for (int i = 0; i < children.Count; ++i)
            {
                Destroy(children[i].gameObject);
            }
        }

        private GameObject GetNewTarget()
        {
            if(_prefabPool == null)
            {
                return null;
            }

            GameObject prefab = _prefabPool.GetPrefab();
            if(prefab == null)
            {
                return null;
            }
            return Instantiate(prefab);
        }

        private void OnRoundStartEvent(ShootingGalleryManager.RoundStartEvent e)
        {
            StartRound();
        }

        private void OnRoundEndEvent(ShootingGalleryManager.RoundEndEvent e)
        {
            CleanupTargets();
        }

        void OnMiniGameOverEvent (MinigameManager.MinigameOverEvent e)
        {
            CleanupTargets();
        }

        private void OnValidate()
        {
            if(_useAnimCurve)
            {
                for(int i = 0; i < _targetSlots.Length; ++i)
                {
                    // Samples the curve at i / Length, so 4 slots read times 0, 0.25, 0.5 and
                    // 0.75, and the curve's value at 1 is never used. Hand-entered slot values are
                    // overwritten whenever the inspector validates.
                    _targetSlots[i].PercentageChance = _percentageChanceAnimCurve.Evaluate(((float)i/_targetSlots.Length));
                }
            }
        }

        private void OnDrawGizmos()
        {
            if(_targetSlots == null || _targetSlots.Length == 0)
            {
                return;
            }

            Gizmos.color = Color.red;
            // A red baseline runs from the first slot to the last. Each slot then gets a one-unit
            // red line along the object's forward, with a green segment over it scaled by its
            // chance; for example, 0.5 fills half.
            Gizmos.DrawLine(transform.position, transform.position + Vector3.right * (_targetSlots.Length - 1) * _unitsBetweenEachTarget);
            for (int i = 0; i < _targetSlots.Length; ++i)
            {
                Vector3 start = transform.position + Vector3.right * i * _unitsBetweenEachTarget;
                Vector3 end = start + transform.forward;
                Gizmos.color = Color.red;
                Gizmos.DrawLine(start, end);

                Gizmos.color = Color.green;
                Gizmos.DrawLine(start, start + (end - start)*_targetSlots[i].PercentageChance );
            }
        }
    }
}
