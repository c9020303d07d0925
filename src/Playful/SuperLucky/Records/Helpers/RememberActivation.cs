/*
 * Persists whether a GameObject is active through the record system and restores it on load. Start
 * marks the object active, registers a record element and, if configured, deactivates it, which
 * OnDisable then records as false. OnEnable and OnDisable store each later change and mark the
 * record dirty. Reading a record sets the object's active state and clears _disableOnStart, so a
 * later Start cannot hide a restored object.
 */
using Playful.SuperLucky.Global;
using Playful.Unity.Debug;
using UnityEngine;

namespace Playful.SuperLucky.Records.Helpers
{
    public class RememberActivation : MonoBehaviour, ISerializeToObjectTable
    {
        [SerializeField]
        private bool _disableOnStart;
        [SerializeField]
        private bool _onlyRememberOnCheckpoint = true;
        
        private bool _activated = false;
        private RecordElement _recordElement = null;

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            stream.Serialize(ref _activated);

            if (!stream.IsWriting)
            {
                _disableOnStart = false;
                gameObject.SetActive(_activated);
            }
        }

        /// <summary>
        /// Registers only once. Diskless permanence is Checkpoint or Level depending on
        /// _onlyRememberOnCheckpoint, and disk permanence is Level. In the hub both become Disk.
        /// </summary>
        void RegisterRecordElement()
        {
            if (_recordElement != null)
            {
                return;
            }

            var record = RecordRootComponent.CalculateComponentPath(this);
            var disklessPermanence = _onlyRememberOnCheckpoint ? RecordPermanence.Checkpoint : RecordPermanence.Level;
            var diskPermanence = RecordPermanence.Level;

            if (GameConfiguration.IsInHub)
            {
                disklessPermanence = RecordPermanence.Disk;
                diskPermanence = RecordPermanence.Disk;
            }

            _recordElement = RecordRootComponent.RegisterAttachedElement(record, this, disklessPermanence, diskPermanence);
            if (_recordElement == null)
            {
                DebugPlayful.LogErrorFormat("SpawnPickupOnEnable wasn't able to register a RecordElement for {0}", gameObject.name);
            }
        }

        void Start()
        {
            // Setting the field directly, instead of calling StoreActivated, records the starting
            // state without marking the record dirty.
            _activated = true;
            RegisterRecordElement();
            if (_disableOnStart)
            {
                gameObject.SetActive(false);
            }
        }

        private void StoreActivated(bool state)
        {
            // Changes are ignored when the value is unchanged or before a record element exists.
            if (_activated == state || _recordElement == null)
            {
                return;
            }
            _activated = state;

            if(_recordElement != null)
            {
                _recordElement.MarkDirty();
            }
        }


        private void OnEnable()
        {
            StoreActivated(true);
            RegisterRecordElement();
        }

        private void OnDisable()
        {
            // While a level is loading, deactivation is not recorded, so teardown does not
            // overwrite the saved state.
            if (Game.IsLoadingLevel)
            {
                return;
            }

            StoreActivated(false);
        }
    }
}
