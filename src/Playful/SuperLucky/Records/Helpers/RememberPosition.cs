/*
 * Saves and restores an object's world position through the record system. When writing with a
 * mapped-transform key, it stores the nearest mapped transform's position instead of the raw one.
 * Every serialize pass, whether reading or writing, moves any linked respawn controller to the
 * stored position and schedules ReDirty, which marks the record dirty a frame later so the
 * position is captured again. Start optionally waits a frame for a RespawnControllerLink and then
 * registers and dirties the record.
 */
using System.Collections;
using static Playful.SuperLucky.Gameplay.Interactables.RespawnController;
using UnityEngine;

namespace Playful.SuperLucky.Records.Helpers
{
    public class RememberPosition : MonoBehaviour, ISerializeToObjectTable
    {
        private RecordElement _record;
        [SerializeField]
        private string _useMappedTransforms;
        [SerializeField]
        private bool _requireRespawnController = false;
        private RespawnControllerLink _respawnController;
        [SerializeField]
        private bool _clearDirtyStateOnDestroy = true;

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            var position = transform.position;

            if (!string.IsNullOrEmpty(_useMappedTransforms) && stream.IsWriting)
            {
                var mapped = MappedTransformDictionary.FindNearest(_useMappedTransforms, position, 0f);
                // If no mapped transform is found, the object's own position is stored.
                if (mapped != null)
                {
                    position = mapped.transform.position;
                }
            }

            stream.Serialize(ref position);

            // Runs on both read and write. ReDirty uses _record, which Start assigns.
            StartCoroutine(ReDirty());

            // Respawn controllers work by disabling the controller and relying on these remembered positions to reset the rigidbody back to the right location
            if (_respawnController != null && _respawnController.Controller != null)
            {
                // This also happens when writing, so the controller follows the stored position
                // either way.
                _respawnController.Controller.transform.position = position;
            }

            if (!stream.IsWriting)
            {
                transform.position = position;
            }
        }

        private void OnDestroy()
        {
            if (_clearDirtyStateOnDestroy && _record != null)
            {
                // By default, destroying the object clears the record's pending change state.
                _record.ClearChangeState();
            }
        }

        IEnumerator ReDirty()
        {
            yield return null;
            _record.MarkDirty();
        }

        IEnumerator Start()
        {
            if (_requireRespawnController)
            {
                _respawnController = GetComponent<RespawnControllerLink>();
                if (_respawnController == null)
                {
                    // If the link is missing, one more frame is allowed for it to be added before
                    // a single retry.
                    yield return null;
                    _respawnController = GetComponent<RespawnControllerLink>();
                }
            }

            _record = RecordRootComponent.RegisterAttachedElement(this);
            // Marked dirty right after registration, so the first position gets stored.
            _record.MarkDirty();
            yield break;
        }
    }
}
