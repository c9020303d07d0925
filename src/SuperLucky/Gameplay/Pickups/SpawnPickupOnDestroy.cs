/*
 * Spawns pickups from a PickupSpawnData once, when its object is destroyed, except while a level
 * is loading or unloading. _hasSpawned is stored through the record system, so a restored object
 * does not spawn again. Start registers the record element, with Disk permanence in the hub and
 * Checkpoint/Level elsewhere.
 */
using System;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Records.ObjectTable;
using UnityEngine;

namespace SuperLucky.Gameplay.Pickups
{
    public class SpawnPickupOnDestroy : MonoBehaviour, ISerializeToObjectTable
    {
        [SerializeField]
        private PickupSpawnData _pickupSpawnData;
        
        [SerializeField]
        private bool _useObjectRotation;

        [SerializeField]
        private bool _randomizeRotation = true;

        private RecordElement _recordElement;
        private bool _hasSpawned;
        
        private void Start()
        {
            RegisterRecordElement();
        }

        private void RegisterRecordElement()
        {
            if (_recordElement != null)
                return;

            // This may make sense as a toggle at some point.
            if (GameConfiguration.IsInHub)
                _recordElement = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk,
                    RecordPermanence.Disk);
            else
                _recordElement = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Checkpoint,
                    RecordPermanence.Level);
        }
        
        private void SpawnPickups()
        {
            if (_pickupSpawnData == null || _hasSpawned)
                return;
            
            // Starts from the object's rotation or identity, then may add a random spin about
            // world up, for example 0.5 gives a 180-degree turn.
            var rot = _useObjectRotation ? transform.rotation : Quaternion.identity;
            if (_randomizeRotation)
                rot *= Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.up);
            _pickupSpawnData.DoEffect(transform.position, rot);
            _hasSpawned = true;
            // Flags the record so the new _hasSpawned value is saved.
            _recordElement.MarkDirty();
        }

        private void OnDestroy()
        {
            // Destruction caused by level loading or unloading spawns nothing.
            if (Game.IsLoadingLevel)
                return;

            if (Game.IsUnloadingLevel)
                return;
            
            SpawnPickups();
        }

        /// <summary>
        /// This single call both saves and restores the flag, depending on the stream.
        /// </summary>
        public void SerializeToObjectTable(AccessStream stream)
        {
            stream.Serialize(ref _hasSpawned);
        }
    }
}
