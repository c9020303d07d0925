/*
 * A scene component that posts a configured stat event to the stat tracker when its chosen trigger
 * fires: an NPC reaching the Dying state, a fairy pickup being collected, or a named shared
 * trigger. Start subscribes only the handler for the serialized trigger type. Every handler leads
 * to TriggerEvent, which posts to the tracker resolved from the type registry.
 */
using UnityEngine;
using Playful.Unity.Events;
using Playful.Unity.Config;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Records;
using static Playful.SuperLucky.Gameplay.Pickups.FairyCollectable;
using Playful.SuperLucky.EditorHelpers;
namespace Playful.SuperLucky.StatTracking {
  public class TriggerStatEvent : Element {

    public enum TriggerType {
      NPCDeath,
      CollectableCollected,
      SharedTrigger
    }

    [SerializeField]
    private TriggerType _triggerType = TriggerType.NPCDeath;
    /// <summary>
    /// Asset asked for a new event object each time the trigger fires.
    /// </summary>
    [SerializeField]
    private StatEventScriptableObject _statEventScriptableObject;
    /// <summary>
    /// Name of the shared trigger; it is read only when the trigger type is SharedTrigger.
    /// </summary>
    [SerializeField, SharedTrigger(VisualLinkType.Trigger)]
    private string _triggerListener;

    private void Start() {
      if (_triggerType == TriggerType.NPCDeath) {
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnNpcStateChangedEvent);
      } else if (_triggerType == TriggerType.CollectableCollected) {
        Events.RegisterEventHandler<FairyPickupCollectedEvent>(OnFairyPickupCollectedEvent);
      } else if (_triggerType == TriggerType.SharedTrigger) {
        SharedTrigger.Listen(this, OnSharedTrigger, _triggerListener);
      }
    }

    private void OnNpcStateChangedEvent(NPCStateChangedEvent e) {
      // Only the Dying state posts; every other state change is ignored.
      if (e.NPC.State == NPCState.Dying) {
        TriggerEvent();
      }
    }

    private void OnFairyPickupCollectedEvent(FairyPickupCollectedEvent e) {
      // Every collection event this handler receives posts the event; the pickup itself is not
      // checked.
      TriggerEvent();
    }

    private void OnSharedTrigger() {
      TriggerEvent();
    }

    private void TriggerEvent() {
      IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
      // Posting goes through PostStatEvent, so the event waits in the tracker's checkpoint queue
      // and is processed only at the level-end flush.
      statTracker.PostStatEvent(_statEventScriptableObject.GetCopyOfStatEvent());
    }
  }
}
