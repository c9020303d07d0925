/*
 * Relays a named shared trigger once and records that it fired in its Resettable's reset data.
 * After a reload, the outgoing trigger is then sent again on the first Update, so dependent
 * objects regain their state.
 */
using UnityEngine;

using Playful.SuperLucky;
using Playful.SuperLucky._Old.Checkpoint;
using Playful.Unity;
using Playful.Unity.Events;

[RequireComponent(typeof(Resettable))]
public class ResettableTrigger : Element
{
    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
    public string TriggerName;

    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
    public string TriggerToSend;
    
    private bool _triggered;
    private bool _needToTrigger;

    private void Start()
    {
        if (HelperFunctions.FindComponentUpwards<Resettable>(this) == null)
        {
            gameObject.AddComponent<Resettable>();
        }

        if (!string.IsNullOrEmpty(TriggerName))
        {
            SharedTrigger.Listen(this, OnTrigger, TriggerName);
        }

        Resettable resettable = HelperFunctions.EnsureComponent<Resettable>(this);
        if (resettable != null)
        {
            // A stored bool restores the pending flag; with nothing stored, the out value is
            // false.
            CheckpointManager.TryGetResetInfo(resettable, out _needToTrigger);
        }
    }

    private void OnTrigger()
    {
        _needToTrigger = true;
    }

    private void Update()
    {
        if (_needToTrigger && !_triggered)
        {
            // Fires at most once per instance. The true value stored below is what replays the
            // trigger after a reload.
            _triggered = true;

            SharedTrigger.Send(this, TriggerToSend, gameObject, ClockworkTriggerType.Manual);

            Resettable resettable = HelperFunctions.FindComponentUpwards<Resettable>(this);
            if (resettable != null)
            {
                CheckpointManager.SetResetInfo(resettable, _triggered);
            }
        }
    }
}
