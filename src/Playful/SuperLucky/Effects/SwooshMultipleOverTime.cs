/*
 * Spawns a series of Swoosh prefabs one after another once triggered: on Start, by a shared
 * trigger key, by the player entering this trigger volume, or by a direct StartSpawn call. A
 * coroutine waits _initialDelay, then spawns NumberOfSwooshesToSpawn swooshes with gaps that
 * shrink geometrically, and optionally destroys this object afterwards. Each new Swoosh is
 * configured right after instantiation: its dropped prefab cycles through SpawnPrefabs and its
 * start point through the source list. Its target cycles through the destination list unless it
 * aims at the player or the coin UI. The indices live on between runs, so a later trigger
 * continues each cycle where the last one stopped.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Triggerable;
using Playful.Unity.Debug;
using Playful.Unity.Events;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class SwooshMultipleOverTime : Element
    {
        [Header("Swoosh Type")]
        public List<GameObject> SpawnPrefabs = new List<GameObject>();
        public GameObject SwooshType;
        /// <summary>
        /// Zero or less spawns nothing, but the coroutine still waits and may still destroy this
        /// object.
        /// </summary>
        public int NumberOfSwooshesToSpawn = 1;
        /// <summary>
        /// Index into SpawnPrefabs for the next swoosh, wrapping to 0.
        /// </summary>
        private int _swooshIndex = 0;

        // Reference to where parent the spawned objects
        public Transform ParentTransform;
        public bool ActivateDisabledSwooshes = false;

        [Header("Spawn Object Rotation")]
        [Tooltip("if false, spawns with identity rotation. If true, borrows spawn target rotation.")]
        [SerializeField]
        protected bool _SpawnObjectWithTargetRotation = false;
        [Tooltip("If true, object spawns rotated around Y axis to face player.")]
        [SerializeField]
        protected bool _SpawnObjectFacingPlayer = false;
        [Tooltip("If true, object spawns with random Y axis rotation")]
        [SerializeField]
        protected bool _SpawnObjectWithRandomRotation = false;
        [Tooltip("Prevents spawned NPCs from spawning pickups on death.")]
        [SerializeField]
        protected bool _SpawnNPCDisablePickupSpawnData = false;

        // Starts before the first entry, as it advances before use, so source i flies to destination i.
        private int _destinationIndex = -1;
        /// <summary>
        /// Read before it advances, so the first swoosh uses source 0.
        /// </summary>
        private int _sourceIndex;
        [Header("Swoosh Destination Override Option")]
        [Tooltip("Swoosh destinations that will cycle in order.")]
        [SerializeField]
        private List<Transform> _destinationTransforms = new List<Transform>();
        [Header("Swoosh Source Override Option")]
        [Tooltip("Maps to the same index destination transform. Will use gameObject position if no sources provided.")]
        [SerializeField]
        private List<Transform> _sourceTransforms = new List<Transform>();

        [Header("Delay After Triggering")]
        [SerializeField]
        private float _initialDelay = .15f;
        [Header("Base Delay Between Swooshes")]
        [SerializeField]
        private float _baseDelayAfterSwooshingBegins = 3.5f;
        /// <summary>
        /// Factor applied per swoosh to the base delay (see SpawnSwooshes).
        /// </summary>
        [SerializeField]
        private float _percentDelayReduction = .9f;

        [Header("Trigger Type")]
        [SerializeField]
        private bool _swooshOnStart = false;
        [Tooltip("SharedTrigger string key")]
        [SerializeField]
        [SharedTrigger]
        private string _swooshTriggerKey;
        [SerializeField]
        private bool _swooshOnPlayerEnterTriggerVolume = false;
        [SerializeField]
        [Tooltip("Use this for arena trigger events to ensure accurate tracking of NPC spawn counts")]
        private ArenaTrigger _notifyArenaSpawn;

        [SerializeField]
        private bool _destroyAfterSpawn = true;
        [SerializeField]
        private float _delayAfterSpawningLastSwooshBeforeDestroy = 2f;

        /// <summary>
        /// Kept so OnDisable can stop the running sequence.
        /// </summary>
        private Coroutine _spawnRoutine;

        void Start()
        {
            if (_swooshOnStart)
            {
                StartSpawn();
            }

            if (!string.IsNullOrEmpty(_swooshTriggerKey))
            {
                SharedTrigger.Listen(this, () => StartSpawn(), _swooshTriggerKey);
            }
        }

        private void OnDisable()
        {
            // A re-enabled object does not resume the stopped sequence; only a new StartSpawn
            // begins again.
            if (_spawnRoutine != null)
                StopCoroutine(_spawnRoutine);
        }

        public void StartSpawn()
        {
            // Each call starts another coroutine and overwrites the handle, so a call during a run
            // adds a second sequence alongside the first.
            _spawnRoutine = StartCoroutine(SpawnSwooshes());
        }

        public void SetSingleDestinationTransform(Transform destination)
        {
            // Any list that does not hold exactly one entry is replaced with a fresh one-item
            // list. Afterwards the destination index always advances to 0, so every later swoosh
            // goes to this destination.
            if (_destinationTransforms.Count != 1)
            {
                _destinationTransforms = new List<Transform>(1);
                _destinationTransforms.Add(destination);
                return;
            }

            _destinationTransforms[0] = destination;
            return;
        }

        void SpawnSwoosh()
        {
            // Without sources, every swoosh starts at this object's position.
            Transform spawnTransform = _sourceTransforms.Count > 0 ? _sourceTransforms[_sourceIndex] : this.transform;

            // Uses this object's rotation; Swoosh.Start re-aims toward the target anyway.
            GameObject newSwoosh = Instantiate(SwooshType, spawnTransform.position, this.transform.rotation);
            if (newSwoosh == null)
            {
                DebugPlayful.LogError("Swoosh prefab null");
                return;
            }

            Swoosh swooshComponent = newSwoosh.GetComponent<Swoosh>();
            if (swooshComponent == null)
            {
                return;
            }

            if (_SpawnNPCDisablePickupSpawnData)
            {
                swooshComponent.SetSpawnDisablePickUpData(true);
            }

            // The drop prefab and the arena notification are overridden only when a non-null entry
            // exists for this index. Otherwise the Swoosh keeps the values on its prefab.
            if (_swooshIndex < SpawnPrefabs.Count && SpawnPrefabs[_swooshIndex] != null)
            {
                swooshComponent.ObjectToSpawn = SpawnPrefabs[_swooshIndex];
                swooshComponent.NotifyArenaSpawn = _notifyArenaSpawn;
            }

            if (ParentTransform != null)
            {
                swooshComponent.ParentTransform = ParentTransform;
            }
            swooshComponent.ActivateDisabledSwooshes = ActivateDisabledSwooshes;
            swooshComponent.SetSpawnFacingPlayer(_SpawnObjectFacingPlayer);
            swooshComponent.SetSpawnObjectWithRandomRotation(_SpawnObjectWithRandomRotation);
            swooshComponent.SetSpawnObjectWithTargetRotation(_SpawnObjectWithTargetRotation);

            // The prefab and source advance after their use above, for every swoosh, and the
            // destination before its use below. Each index wraps to 0 after its last entry.
            _swooshIndex = _swooshIndex < SpawnPrefabs.Count - 1 ? _swooshIndex + 1 : 0;
            // E.g. with three sources the index runs 0, 1, 2, 0. With none, 0 < -1 fails and it
            // stays 0.
            _sourceIndex = _sourceIndex < _sourceTransforms.Count - 1 ? _sourceIndex + 1 : 0;

            // Swooshes that auto-target the player or the coin display keep that target. Any other
            // swoosh, including heart and life ones, is given the next destination.
            if (!swooshComponent.TargetLucky && !swooshComponent.TargetUICoin)
            {
                // With an empty list, -1 < -1 fails, the index becomes 0, and the error below is
                // logged.
                _destinationIndex = _destinationIndex < _destinationTransforms.Count - 1 ? _destinationIndex + 1 : 0;
                if (_destinationTransforms == null || _destinationTransforms.Count <= 0)
                {
                    DebugPlayful.LogError("No swoosh destination transforms specified in SpawnTargetTransforms");
                    return;
                }
                swooshComponent.Target = _destinationTransforms[_destinationIndex];
            }
        }

        private IEnumerator SpawnSwooshes()
        {
            yield return new WaitForSeconds(_initialDelay);
            for (int swooshNumber = 0; swooshNumber < NumberOfSwooshesToSpawn; swooshNumber++)
            {
                SpawnSwoosh();
                // Gaps shrink by the factor each time: base 3.5 with 0.9 waits 3.5, 3.15, 2.835
                // seconds. The wait also follows the last swoosh.
                yield return new WaitForSeconds(_baseDelayAfterSwooshingBegins * Mathf.Pow(_percentDelayReduction, swooshNumber));
            }
            if (_destroyAfterSpawn)
            {
                yield return new WaitForSeconds(_delayAfterSpawningLastSwooshBeforeDestroy);
                // Swooshes were instantiated without a parent, so they keep flying after this
                // object is gone.
                Destroy(gameObject);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!_swooshOnPlayerEnterTriggerVolume)
            {
                return;
            }
            if (other.gameObject.layer.Equals(LayerMask.NameToLayer("Player")))
            {
                // Clearing the flag makes the volume fire only once.
                _swooshOnPlayerEnterTriggerVolume = false;
                StartSpawn();
            }
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(_swooshTriggerKey, this);
        }
    }
}
