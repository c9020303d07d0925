/*
 * Listens for separate on and off shared triggers, sends the matching outgoing trigger in Update,
 * and stores the last applied switch state as reset data on its Resettable. On Start, a stored
 * state that has fired is copied into the pending state, so the last on or off trigger is sent
 * again after a reload.
 */
using UnityEngine;

using Playful.SuperLucky;
using Playful.SuperLucky._Old.Checkpoint;
using Playful.Unity;
using Playful.Unity.Events;

// Counterpart to ResettableTrigger.cs -- handles more complex switch events that need to be reset.

[RequireComponent(typeof(Resettable))]
public class ResettableTriggerSwitch : Element
{
    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
    public string TriggerNameSwitchOn;

    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
    public string TriggerNameSwitchOff;

    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
    public string TriggerToSendSwitchOn;

    [Playful.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
    public string TriggerToSendSwitchOff;

    private class SwitchInfo
    {
        public bool Triggered;
        public bool SwitchOn;
    }

    /// <summary>
    /// _neededSwitchState is a pending request, set by the listeners and consumed in Update.
    /// _switchState is the last applied state and is the object itself handed to CheckpointManager,
    /// so later changes to it also change the stored data.
    /// </summary>
    SwitchInfo _switchState = new SwitchInfo();
    SwitchInfo _neededSwitchState = new SwitchInfo();

    private void Start()
    {
        if (HelperFunctions.FindComponentUpwards<Resettable>(this) == null)
        {
            gameObject.AddComponent<Resettable>();
        }

        if (!string.IsNullOrEmpty(TriggerNameSwitchOn))
        {
            SharedTrigger.Listen(this, OnTriggerSwitchOn, TriggerNameSwitchOn);
        }

        if (!string.IsNullOrEmpty(TriggerNameSwitchOff))
        {
            SharedTrigger.Listen(this, OnTriggerSwitchOff, TriggerNameSwitchOff);
        }
        
        Resettable resettable = HelperFunctions.EnsureComponent<Resettable>(this);
        if (resettable != null)
        {
            SwitchInfo switchInfo = null;
            CheckpointManager.TryGetResetInfo(resettable, out switchInfo);

            // Nothing is restored unless the stored state has fired. A stored state always has
            // Triggered set, because Update sets it before storing.
            if (switchInfo != null && switchInfo.Triggered)
            {
                _neededSwitchState.Triggered = switchInfo.Triggered;
                _neededSwitchState.SwitchOn = switchInfo.SwitchOn;
            }

        }
    }

    private void OnTriggerSwitchOn()
    {
        _neededSwitchState.Triggered = true;
        _neededSwitchState.SwitchOn = true;
    }

    private void OnTriggerSwitchOff()
    {
        _neededSwitchState.Triggered = true;
        _neededSwitchState.SwitchOn = false;
    }

    /// <summary>
    /// Each Update applies at most one pending request; if on and then off arrive in the same
    /// frame, only the off trigger is sent.
    /// </summary>
    private void Update()
    {
        if (_neededSwitchState.Triggered)
        {
            _neededSwitchState.Triggered = false;
            _switchState.Triggered = true;
            _switchState.SwitchOn = _neededSwitchState.SwitchOn;

            if (_switchState.SwitchOn)
            {
                SharedTrigger.Send(this, TriggerToSendSwitchOn, gameObject, ClockworkTriggerType.Manual);
            }
            else
            {
                SharedTrigger.Send(this, TriggerToSendSwitchOff, gameObject, ClockworkTriggerType.Manual);
            }

            Resettable resettable = HelperFunctions.FindComponentUpwards<Resettable>(this);
            if (resettable != null)
            {
                CheckpointManager.SetResetInfo(resettable, _switchState);
            }
        }
    }
}
