/*
 * Spawns pickups from its PickupSpawnData when tail-swiped, on every Nth swipe and up to a spawn
 * limit. It can optionally spawn on the first swipe. Only the spawn count goes to the record
 * table: disk-permanent in the hub, checkpoint and level records elsewhere. The swipe count
 * therefore restarts while the limit persists.
 */
using Playful;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Interactions;
using UnityEngine;
using static Playful.SuperLucky.Records.ObjectTable;

namespace SuperLucky.Gameplay.Pickups
{
    public class SpawnPickupOnTailSwipe : Element, ISerializeToObjectTable
    {
        [SerializeField]
        private PickupSpawnData _pickupSpawnData;
        [SerializeField]
        private bool _useObjectRotation = false;
        [SerializeField]
        private bool _randomizeRotation = true;
        /// <summary>
        /// Zero never spawns, a negative value has no limit, and a positive value caps the total.
        /// </summary>
        [SerializeField]
        private int _timesToSpawn = 1;
        private int _currentTimesSpawned = 0;

        [SerializeField]
        [Tooltip("If a positive number is specified here, spawns will only occur every number of swipes.")]
        private int _spawnEveryXSwipes = 1;

        [SerializeField]
        [Tooltip("If true, will spawn pickup on the first swipe and then follow the pattern.")]
        bool _spawnFirstOverride = false;

        private int _currentSwipeCount = 0;

        private Rigidbody _rb;
        

        [SerializeField]
        Transform _spawnFromHere = null;


        // Record
        private RecordElement _record;

        void Start()
        {
            // The hub keeps both record scopes on disk, while levels keep the count per checkpoint
            // and per level.
            if (GameConfiguration.IsInHub)
                _record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk, RecordPermanence.Disk);
            else
                _record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Checkpoint, RecordPermanence.Level);

            _rb = GetComponent<Rigidbody>(); 
            // Without a Rigidbody only this component is removed, before any swipe handler is
            // registered.
            if (_rb == null)
            {
                Destroy(this);
                return;
            }

            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);

            // Values below 1 are raised to 1, so the modulo in SpawnPickups never divides by zero.
            if (_spawnEveryXSwipes <= 1)
                _spawnEveryXSwipes = 1;
        }

        void SpawnPickups()
        {
            if (_pickupSpawnData == null)
            {
                return;
            }

            if (_timesToSpawn == 0 || (_timesToSpawn > 0 && _currentTimesSpawned >= _timesToSpawn))
            {
                return;
            }

            // With every 3 swipes, spawns happen on swipes 3, 6, 9 and so on. With the first-spawn
            // override, swipe 1 spawns and the count jumps to 3, so later spawns come on swipes 4,
            // 7 and so on.
            if (_currentSwipeCount % _spawnEveryXSwipes == 0 || _spawnFirstOverride)
            {
                if (_spawnFirstOverride)
                {
                    _spawnFirstOverride = false;
                    _currentSwipeCount = _spawnEveryXSwipes;
                }


                // Rotation is the spawn point's or this object's when _useObjectRotation is set,
                // identity otherwise. An optional random turn about world up is added after that.
                Quaternion rotation = new Quaternion();
                Vector3 position = new Vector3();
                if (_spawnFromHere != null)
                    rotation = _useObjectRotation ? _spawnFromHere.rotation : Quaternion.identity;
                else
                    rotation = _useObjectRotation ? transform.rotation : Quaternion.identity;

                    if (_randomizeRotation)
                        rotation *= Quaternion.AngleAxis(Random.value * 360f, Vector3.up);

                if (_spawnFromHere != null)
                    position = _spawnFromHere.position;
                else
                    position = transform.position;
                _pickupSpawnData.DoEffect(position, rotation);

                _currentTimesSpawned++;
                // Marks the record dirty so the new spawn count is written back through
                // SerializeToObjectTable.
                _record.MarkDirty();
            }
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // Every swipe is accepted and counted, even ones that spawn nothing.
            e.Accept();
            _currentSwipeCount++;
            SpawnPickups();
        }

        public void SerializeToObjectTable(AccessStream stream)
        {
            stream.Serialize(ref _currentTimesSpawned);
        }
    }
}
