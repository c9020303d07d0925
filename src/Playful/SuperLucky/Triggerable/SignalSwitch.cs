/*
 * A two-state switch toggled by tail swipes or shared triggers. Every change goes through SetOn,
 * which ignores no-op changes, and then OnStateChange, which sends a 1 or 0 signal and the on or
 * off trigger (both skipped for a silent toggle), plays the switch effect, updates the Animator
 * bool and sends telemetry. With RememberToggleState, Start registers a record so
 * SerializeToObjectTable saves the state and restores it with the persistence flag. _on is the
 * serialized starting value and _reallyOn the live state, which Start brings into line.
 */
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Audio;
using Playful.SuperLucky.Config;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Telemetry;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Triggerable
{
    public class SignalSwitch : Element, ISerializeToObjectTable
    {
        public const float SwitchAngle = 45.0f;
        public const float SwitchDuration = 0.35f;
        public const float FailShakeDuration = 0.25f;
        public const float FailShakeRotationMagnitude = 4.0f;
        /// <summary>
        /// Swipes within SwitchDuration of the last accepted one are ignored.
        /// </summary>
        public const float TriggerCooldown = SwitchDuration;

        [Tooltip("Signal the switch updates.")]
        [SharedTrigger(VisualLinkType.Signal, true)]
        public string SignalName;

        [Tooltip("Trigger sent when switch is turned on.")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string OnTrigger;

        [Tooltip("Trigger sent when switch is turned off.")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string OffTrigger;

        [Tooltip("Trigger sent when switch is turned on from persistence. If this is ")]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string PersistenceOnTrigger;

        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string _TriggerToggleMeOn;
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string _TriggerToggleMeOff;

        public Animator SwitchAnimator;

        public string SwitchEffect;
        public string FailEffect;

        public bool RememberToggleState = false;

        /// <summary>
        /// The serialized starting state, applied in Start; after that SetOn keeps it equal to
        /// _reallyOn.
        /// </summary>
        [SerializeField] private bool _on;

        public string OnBooleanName = "Active";
        public string StuckTriggerName = "Stuck";
        /// <summary>
        /// Set by the first Toggle or SilentToggle; with CanToggle false, every later toggle fails.
        /// </summary>
        private bool _triggered;

        public bool CanToggle = true;

        private bool _reallyOn;

        /// <summary>
        /// Starts at minus the cooldown so a swipe at time 0 passes: 0 &lt; -0.35 + 0.35 is false.
        /// </summary>
        private float _lastTrigger = -SwitchDuration;

        private GoTween _tween;

        private RecordElement _record;
        /// <summary>
        /// Set only by SilentToggle and cleared at the end of OnStateChange.
        /// </summary>
        private bool _silent;

        public bool On { get { return this._reallyOn; } }

        private void SetOn(bool state, bool fromPersistence = false)
        {
            // Setting the current state again does nothing: no signal, trigger, effect, telemetry
            // or record update.
            if (this._reallyOn == state)
                return;

            this._reallyOn = this._on = state;
            this.OnStateChange(fromPersistence);
        }

        public void Toggle()
        {
            // Plays the fail effect and the Animator stuck trigger instead of toggling; the first
            // toggle always succeeds because _triggered starts false.
            if (_triggered && !CanToggle) {
                EffectUtil.PlayEffect(this, this.FailEffect, false, false);

                if (SwitchAnimator != null) {
                    SwitchAnimator.SetTrigger(StuckTriggerName);
                }
                return;
            }

            _triggered = true;

            this.SetOn(!this.On);
        }

        public void SilentToggle()
        {
            if (_triggered && !CanToggle) {
                EffectUtil.PlayEffect(this, this.FailEffect, false, false);

                if (SwitchAnimator != null) {
                    SwitchAnimator.SetTrigger(StuckTriggerName);
                }
                return;
            }

            _triggered = true;
            // Suppresses the signal and triggers for this one change, while the effect, Animator
            // and telemetry still run. A toggle always changes state, so OnStateChange runs and
            // clears the flag.
            _silent = true;

            this.SetOn(!this.On);
        }

        private void UpdateAnimatorValues()
        {
            if (SwitchAnimator != null) {
                
                SwitchAnimator.SetBool(OnBooleanName, On);
            }
        }

        private void OnStateChange(bool fromPersistence)
        {
            // Restoring from a save does not mark the record dirty; every other change does.
            if (!fromPersistence && _record != null)
                _record.MarkDirty();

            if (!_silent) {
                SharedTrigger.SendSignal(this, this.SignalName, On ? 1.0f : 0.0f, this.gameObject);

                string trigger;

                if (On)
                {
                    // A restored on state uses PersistenceOnTrigger when set and OnTrigger
                    // otherwise; off uses OffTrigger in both cases.
                    if (fromPersistence && !string.IsNullOrEmpty(PersistenceOnTrigger))
                        trigger = this.PersistenceOnTrigger;
                    else
                        trigger = this.OnTrigger;
                }
                else
                    trigger = this.OffTrigger;

                SharedTrigger.Send(this, trigger, this.gameObject);
            }

            EffectUtil.PlayEffect(this, this.SwitchEffect, false, false);

            UpdateAnimatorValues();

            TelemetryClientWrapper.ObjectInteractionEvent interactionEvent = new TelemetryClientWrapper.ObjectInteractionEvent();

            string parentGameObjectName = transform.parent != null ? transform.parent.name : "No parent";

            interactionEvent.SetValues("Tailswipe Interaction: ", "GO: " + base.gameObject.name + "Parent GO: " + parentGameObjectName);
            TelemetryClientWrapper.FireEvent(interactionEvent);

            _silent = false;
        }

        void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // An accepted swipe at 10.0 s blocks swipes until 10.35 s: one at 10.2 is ignored and
            // left unaccepted, and one at 10.4 toggles.
            if (Time.time < _lastTrigger + TriggerCooldown)
                return;

            _lastTrigger = Time.time;
            e.Accept();
            this.Toggle();
        }

        void Start()
        {
            this.Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);

            if (RememberToggleState)
            {
                // Registered before the starting state is applied, so a switch that starts on
                // marks its record dirty.
                _record = RecordRootComponent.RegisterAttachedElement(this);
            }

            // Sets the Animator bool from the live state, still off here, before the serialized
            // starting state is applied.
            this.UpdateAnimatorValues();

            // A switch set on in the inspector goes through SetOn, so it sends its signal and
            // OnTrigger at Start.
            if (On != _on)
                SetOn(_on);

            if( !string.IsNullOrEmpty(this._TriggerToggleMeOn) ) {
                SharedTrigger.Listen(this, ToggleMeOn, this._TriggerToggleMeOn );
            }

            if( !string.IsNullOrEmpty(this._TriggerToggleMeOff) ) {
                SharedTrigger.Listen(this, ToggleMeOff, this._TriggerToggleMeOff );
            }
        }

        /// <summary>
        /// Trigger-driven changes bypass CanToggle and the swipe cooldown, and do nothing if the
        /// switch is already in that state.
        /// </summary>
        private void ToggleMeOn()
        {
            SetOn(true);
        }

        private void ToggleMeOff()
        {
            SetOn(false);
        }

        #region RecordElement

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            // On write, the live state is stored; on read, the value read back is applied through
            // SetOn with the persistence flag.
            bool state = On;
            stream.Serialize(ref state);

            if (!stream.IsWriting)
                SetOn(state, true);
        }

        #endregion

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(OnTrigger, this);
            VisualLinkManager.DrawOutputTrigger(PersistenceOnTrigger, this);
            VisualLinkManager.DrawOutputTrigger(OffTrigger, this);
            VisualLinkManager.DrawOutputSignal(this.SignalName, this);
        }
    }
}
