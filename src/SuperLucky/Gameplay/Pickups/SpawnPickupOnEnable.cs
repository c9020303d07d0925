/*
 * Spawns pickups from a PickupSpawnData once, when its object is enabled outside level loading or
 * unloading. The record element is registered in OnEnable, before the spawn, with Disk permanence
 * in the hub and Checkpoint/Level elsewhere, and an error is logged if registration fails.
 * _hasSpawned is stored through the record system, so enabling the object again, or restoring it,
 * does not repeat the spawn.
 */
using System;
using Playful.SuperLucky.Gameplay.Pickups;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Records.ObjectTable;
using UnityEngine;
using Playful.Unity.Debug;

namespace SuperLucky.Gameplay.Pickups
{
    public class SpawnPickupOnEnable : MonoBehaviour, ISerializeToObjectTable
    {
        [SerializeField]
        private PickupSpawnData _pickupSpawnData;
        
        [SerializeField]
        private bool _useObjectRotation;

        [SerializeField]
        private bool _randomizeRotation = true;

        private RecordElement _recordElement;
        private bool _hasSpawned;
        
        private void RegisterRecordElement()
        {
            // Later enables keep the element that was already registered.
            if (_recordElement != null)
                return;

            // This may make sense as a toggle at some point.
            if (GameConfiguration.IsInHub)
                _recordElement = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk,
                    RecordPermanence.Disk);
            else
                _recordElement = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Checkpoint,
                    RecordPermanence.Level);

            if (_recordElement == null)
                DebugPlayful.LogErrorFormat("SpawnPickupOnEnable wasn't able to register a RecordElement for {0}", gameObject.name);
        }

        private void SpawnPickups()
        {
            if (_pickupSpawnData == null || _hasSpawned)
                return;
            
            // Starts from the object's rotation or identity, then may add a random spin about
            // world up.
            var rot = _useObjectRotation ? transform.rotation : Quaternion.identity;
            if (_randomizeRotation)
                rot *= Quaternion.AngleAxis(UnityEngine.Random.value * 360, Vector3.up);
            _pickupSpawnData.DoEffect(transform.position, rot);
            _hasSpawned = true;
            // Flags the record so the new _hasSpawned value is saved.
            _recordElement.MarkDirty();
        }

        private void OnEnable()
        {
            if (Game.IsLoadingLevel)
                return;

            if (Game.IsUnloadingLevel)
                return;
            
            // Registration must come before SpawnPickups, which marks the element dirty.
            RegisterRecordElement();
            
            SpawnPickups();
        }

        public void SerializeToObjectTable(AccessStream stream)
        {
            // This single call both saves and restores the flag, depending on the stream.
            stream.Serialize(ref _hasSpawned);
        }
    }
}
