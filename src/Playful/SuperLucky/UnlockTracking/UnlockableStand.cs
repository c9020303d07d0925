/*
 * Drives a world object that a shared trigger unlocks once the player's collected shamrock count
 * reaches a set requirement. Whether the requirement is met is read once in Start from the world
 * map manager, while whether the stand was unlocked is kept as a disk record through the object
 * table. RefreshObjects switches three optional objects on or off from those two flags, and runs
 * after a load, in Start and after an unlock. A trigger that arrives while the stand is not ready,
 * or is already unlocked, is ignored.
 */
using UnityEngine;
using TMPro;
using Playful.Unity.Events;
using Playful.SuperLucky.WorldMap;
using Playful.Unity.Config;
using Playful.Unity;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Data;
using Playful.Unity.Storage;
using Playful.SuperLucky.Records;

namespace Playful.SuperLucky.UnlockTracking
{
  public class UnlockableStand : MonoBehaviour, ISerializeToObjectTable
  {
  
    [SerializeField] private int _shamrockCountRequirement = 0;
    [SerializeField] private TextMeshPro[] _shamrockCountText = null; // We need to support multiple so that we can show the text on both sides of a sign
  
    [SerializeField, SharedTrigger(type: VisualLinkType.Trigger)] private string _unlockTrigger = null;
    [SerializeField] private EffectData _unlockEffect = null;

    [Tooltip("On when we're locked.")]                 [SerializeField] private GameObject _objectToActivateWhileLocked = null;
    [Tooltip("On when we're already unlocked.")]       [SerializeField] private GameObject _objectToActiveWhileUnlocked = null;
    [Tooltip("On when we're ready to be unlocked but not unlocked yet.")] [SerializeField] private GameObject _objectToActivateWhileUnlockable = null;


    // Records.
    private bool _wasUnlocked;
    // End Records.
  
    // Runtime Data.
    private bool _isReadyToBeUnlocked;
    // End Runtime Data.

    RecordElement _record;

    #region ISerializeToObjectTable implementation
        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            // One call covers both reading and writing; only _wasUnlocked is stored, and readiness
            // is recomputed in Start on each run.
            stream.Serialize(ref _wasUnlocked);

            // After a load, the objects are switched to match the restored flag.
            if (!stream.IsWriting)
            {
              RefreshObjects();   
            }
        }
    #endregion

    #region Text Helpers

        private void SetShamrockCountText(string text)
        {
            // Null entries are skipped, so a sign that shows text on only one side can leave a
            // slot empty.
            for (int i = 0; i < _shamrockCountText.Length; i++)
            {
                TextMeshPro t = _shamrockCountText[i];
                if (t == null)
                    continue;
        
                t.text = text;
            }
        }

        #endregion

        /// <summary>
        /// Example: when unlocked, only the unlocked object is on; when locked and ready, the
        /// locked and unlockable objects are both on; when locked and not ready, only the locked
        /// object is on. Unassigned objects are skipped.
        /// </summary>
        private void RefreshObjects()
        {
            if (_objectToActiveWhileUnlocked != null)
            {
                _objectToActiveWhileUnlocked.SetActive(_wasUnlocked);
            }
      
            if (_objectToActivateWhileLocked != null)
            {
                _objectToActivateWhileLocked.SetActive(!_wasUnlocked);
            }

            if (_objectToActivateWhileUnlockable != null)
            {
                _objectToActivateWhileUnlockable.SetActive(!_wasUnlocked && _isReadyToBeUnlocked);
            }
        }

        // Unlock.
        private void OnUnlockTrigger()
        {
            // This guard limits the unlock, the record write and the effect to a single run per
            // stand.
            if (_wasUnlocked || !_isReadyToBeUnlocked)
                return;

            _wasUnlocked = true;

            // The new flag is written to the record before the visuals change.
            _record.SerializeToTable();
            RefreshObjects();

            // Play FX
            if (_objectToActiveWhileUnlocked != null && _unlockEffect != null)
            {
                // The effect needs both the unlocked object, for its position, and effect data;
                // without either, the unlock plays no effect.
                _unlockEffect.DoEffects(_objectToActiveWhileUnlocked.transform.position);
            }
        }
        // End Unlock.

    #region MonoBehaviour
        private void Start()
        {
            // Check unlock state.
            IWorldMapManager worldMapManager = Unity.Config.TypeRegistry.Resolve<IWorldMapManager>();
            if (worldMapManager != null)
            {
              // Example: a requirement of 10 with 12 shamrocks collected makes the stand ready,
              // while 9 leaves it not ready. If no world map manager resolves, the stand stays not
              // ready, so triggers never unlock it.
              _isReadyToBeUnlocked = worldMapManager.GetGameCollectedShamrockCount() >= _shamrockCountRequirement;
            }

            // Registered before the trigger listener is added, so _record is set by the time
            // OnUnlockTrigger can run.
            _record = RecordRootComponent.RegisterAttachedElement(this, Records.RecordPermanence.Disk);

            // Setup text.
            if (!_wasUnlocked)
            { 
              // The requirement is written to the signs only if the flag reads as locked at this
              // point.
              SetShamrockCountText(_shamrockCountRequirement.ToString());
            }

            SharedTrigger.Listen(this, OnUnlockTrigger, _unlockTrigger);

            RefreshObjects();
        }

        private void OnDrawGizmos()
        {
          // Draws the editor link for the input trigger name.
          VisualLinkManager.DrawInputTrigger(_unlockTrigger, this);
        }
    #endregion
  }
}
