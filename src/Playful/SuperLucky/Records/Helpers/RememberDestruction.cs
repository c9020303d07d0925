/*
 * Persists whether an object was destroyed and re-destroys it on load. Destruction is recorded
 * either through MarkDestroyed, which writes the record at once, or through OnDestroy. OnDestroy
 * skips recording when destruction was already recorded, when remembering is turned off, or while
 * a level is loading. On read, a true flag disables any linked respawn controller and then
 * destroys the GameObject. The permanence level can be changed at runtime by re-registering the
 * record element.
 */
using static Playful.SuperLucky.Gameplay.Interactables.RespawnController;
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Records.Helpers
{
    public class RememberDestruction : MonoBehaviour, ISerializeToObjectTable
    {
        [SerializeField]
        private bool _onlyRememberAtCheckpoint = true;
        public bool OnlyRememberAtCheckpoint => _onlyRememberAtCheckpoint;

        private RecordElement _recordElement = null;
        private bool _wasDestroyed = false;
        /// <summary>
        /// This affects only the OnDestroy path; MarkDestroyed records destruction regardless.
        /// </summary>
        private bool _shouldRememberDestruction = true;

        public void SetShouldRememberDestruction(bool state)
        {
            _shouldRememberDestruction = state;
        }

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            stream.Serialize(ref _wasDestroyed);
            if (_wasDestroyed && !stream.IsWriting)
            {
                RespawnControllerLink link = GetComponent<RespawnControllerLink>();
                if (link != null && link.Controller != null)
                {
                    // The linked respawn controller is disabled before the object is destroyed.
                    link.Controller.enabled = false;
                }

                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Records destruction and writes it immediately without destroying the object; Receptacle
        /// calls this for a placed item.
        /// </summary>
        public void MarkDestroyed()
        {
            _wasDestroyed = true;
            if (_recordElement != null)
            {
                _recordElement.SerializeToTable();
            }
        }


        /// <summary>
        /// With forceReregister set, an existing element is replaced, so a new permanence setting
        /// takes effect.
        /// </summary>
        void RegisterRecordElement(bool forceReregister = false)
        {
            if (_recordElement != null && !forceReregister)
            {
                return;
            }

            // Diskless permanence is Checkpoint or Level, and disk permanence is Level; in the hub
            // both become Disk.
            var disklessPermanence = _onlyRememberAtCheckpoint ? RecordPermanence.Checkpoint : RecordPermanence.Level;
            var diskPermanence = RecordPermanence.Level;

            if (GameConfiguration.IsInHub)
            {
                disklessPermanence = RecordPermanence.Disk;
                diskPermanence = RecordPermanence.Disk;
            }

            _recordElement = RecordRootComponent.RegisterAttachedElement(this, disklessPermanence, diskPermanence);
            if (_recordElement == null)
            {
                Playful.Unity.Debug.DebugPlayful.LogErrorFormat("SpawnPickupOnEnable wasn't able to register a RecordElement for {0}", gameObject.name);
            }
        }

        public void SetOnlyRememberAtCheckpoint(bool state)
        {
            if (_onlyRememberAtCheckpoint == state)
            {
                return;
            }
            _onlyRememberAtCheckpoint = state;
            RegisterRecordElement(true);
        }

        void Start()
        {
            RegisterRecordElement();
        }

        void OnDestroy()
        {
            if (_wasDestroyed || !_shouldRememberDestruction || Game.IsLoadingLevel)
            {
                return;
            }

            // Marking destroyed first makes a later call return early.
            _wasDestroyed = true;
            if (_recordElement != null)
            {
                _recordElement.SerializeToTable();
            }
        }
    }
}
