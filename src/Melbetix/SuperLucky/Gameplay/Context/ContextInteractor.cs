/*
 * Shows an interaction prompt near an object while the player is close enough and in a suitable
 * state, and runs the configured interaction (pickup, burrow, send trigger or start dialogue) when
 * the matching button is pressed. Each Update measures the squared distance, works out eligibility
 * for the interaction type, shows or hides the prompt, then reads input. The prompt is a
 * ContextButton created lazily and driven through ContextButtonEvent and its
 * ContextButtonSwitcher. The player's PlayerContextManager, registered with once found, has the
 * final say through CanInteractWith. Hiding stamps a time and showing waits out a cooldown from
 * it, so a prompt does not flick back immediately.
 */
using System.Collections.Generic;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.DialogueSystemV2;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Player;
using Playful.SuperLucky.Telemetry;
using Playful.Unity.Audio;
using Playful.Unity.Events;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Context
{
    public class ContextInteractor : Element
    {
        /// <summary>
        /// Which button triggers the interaction; Burrow reads the burrow button and uses the RT
        /// marker sounds, Grab and Interact both read the interact button.
        /// </summary>
        public enum ContextInput
        {
            Grab,
            Interact,
            Burrow
        }
        public enum ContextInteractionType
        {
            Pickup,
            Burrow,
            SendTrigger,
            DialogueStart
        }

        [Header("Button Settings")]
        public ContextInput InputButton = ContextInput.Grab;

        public GameObject ContextButtonPrefab;
        public Vector3 ContextButtonOffset;

        [Header("Interaction Settings")]
        public bool ShouldTryPitchCameraOnInteract;
        /// <summary>
        /// Distance is measured from this object; Awake and Reset default it to this component's
        /// own GameObject.
        /// </summary>
        public GameObject _contextInteractionObject;
        public ContextInteractionType InteractionType;
        /// <summary>
        /// Blocks repeat use for Pickup, Burrow and SendTrigger; DialogueStart does not check it.
        /// </summary>
        [SerializeField] private bool _onlyInteractOnce = false;
        private bool _hasInteracted = false;

        private string _sfxInteractButtonUp = "ui_x_button_appear_Play";
        private string _sfxInteractButtonDown = "ui_x_button_hide_Play";
        private string _sfxInteractButtonRTUp = "ui_RT_marker_appear_Play";
        private string _sfxInteractButtonRTDown = "ui_RT_marker_hide";

        private string _sfxUp;
        private string _sfxDown;

        /// <summary>
        /// Every instance adds itself here in Awake.
        /// </summary>
        private static List<ContextInteractor> _contextInteractors = new List<ContextInteractor>();

        private GameObject _contextButtonGameObject;
        private ContextButton _contextButton;
        private ContextButtonSwitcher _contextButtonSwitcher;

        private bool _isActiveInteraction;
        private bool _canDoContextInteraction;
        /// <summary>
        /// Set on every hide and every frame the player holds something; TryShowButton refuses
        /// until Time.time reaches _lastTimeHidden + _hiddenCooldown.
        /// </summary>
        private float _lastTimeHidden;
        private bool _buttonShowing;

        /// <summary>
        /// Starts at 1 second, is reset to the 0.5 second default after each successful show, and
        /// can be overridden by ForceHideButtonForDuration. Example: hidden at t=10 with the
        /// default gives the earliest show at t=10.5.
        /// </summary>
        private float _hiddenCooldown = 1.0f;
        private float _defaultHiddenCooldown = 0.5f;
        /// <summary>
        /// Used by a burrow entrance to keep its exit prompt away for this many seconds.
        /// </summary>
        private float _burrowContextUICooldown = 5f;

        [SerializeField] [SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerToSendWhenInRange;
        [SerializeField] [SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerToSendWhenOutOfRange;

        [Header("Burrow Settings")]
        [SerializeField] private bool _isBurrowExit;
        [SerializeField] ContextInteractor _exitInteractor;
        
        [Header("Trigger Settings")]
        [SerializeField] [SharedTrigger(VisualLinkType.Trigger, true)] private string _triggerToSendOnInteract;
        [SerializeField] [Tooltip("Sends triggers on burrow")] private bool _sendBurrowTrigger;
        [SerializeField] private bool _sendTriggerGlobally;

        private PlayerContextManager _cachedPlayerContextManager;
        /// <summary>
        /// Written only by UpdateDistanceToPlayer, from this transform's position, not the
        /// interaction object plus offset used by the range check.
        /// </summary>
        [System.NonSerialized] public float CachedSquareDistanceToPlayer;
        public bool IsPlayerInRange { get; private set; }
        public Vector3 InteractionOffset = Vector3.zero;
        public float InteractionDistance = 1.5f;

        [System.NonSerialized]
        public bool HasSpeaker = false;

        /// <summary>
        /// True only while the prompt is showing.
        /// </summary>
        public bool IsValid { get { return _buttonShowing; } }

        public NpcSpeaker Speaker { get; set; }

        public void UpdateDistanceToPlayer(Vector3 position)
        {
            // Squared distance avoids a square root and is enough for comparisons.
            CachedSquareDistanceToPlayer = (position - transform.position).sqrMagnitude;
        }

        private void Awake()
        {
            _contextInteractors.Add(this);
            if (_contextInteractionObject == null)
            {
                _contextInteractionObject = gameObject;
            }
        }

        private void Start()
        {
            // DoDialogueStart calls Speaker, so DialogueStart use needs Speaker assigned.
            HasSpeaker = GetComponent<NpcSpeaker>() != null;
            _sfxUp = _sfxInteractButtonUp;
            _sfxDown = _sfxInteractButtonDown;
            // Only the Burrow input changes the prompt sounds; every other input keeps the default
            // pair.
            switch (InputButton)
            {
                case ContextInput.Burrow:
                    _sfxUp = _sfxInteractButtonRTUp;
                    _sfxDown = _sfxInteractButtonRTDown;
                    break;
                default:
                    break;
            }
            FindPlayerContextManager();
        }

        /// <summary>
        /// Looks the manager up on the player only while none is cached, so registration via
        /// AddContext happens once; it is retried from Update until found.
        /// PlayerController.Instance must exist when this runs.
        /// </summary>
        private void FindPlayerContextManager()
        {
            if (_cachedPlayerContextManager == null)
            {
                _cachedPlayerContextManager = PlayerController.Instance.GetComponent<PlayerContextManager>();
                if (_cachedPlayerContextManager != null)
                {
                    _cachedPlayerContextManager.AddContext(this);
                }
            }
        }

        /// <summary>
        /// Reuses a ContextButton already under this object, otherwise instantiates the prefab as a
        /// child with local placement. The offset is applied and the transform updated at once so
        /// the prompt is placed correctly before its own first LateUpdate.
        /// </summary>
        private void EnsureButton()
        {
            if (_contextButton == null)
            {
                _contextButton = gameObject.GetComponentInChildren<ContextButton>();
                if (_contextButton == null)
                {
                    _contextButtonGameObject = GameObject.Instantiate(ContextButtonPrefab, transform, false);
                    _contextButton = _contextButtonGameObject.GetComponent<ContextButton>();
                }

                if (_contextButton != null)
                {
                    // The switcher is optional; all later uses check it for null.
                    _contextButtonSwitcher = _contextButton.GetComponentInChildren<ContextButtonSwitcher>();
                }
                
                _contextButton.SetOffset(ContextButtonOffset);
                _contextButton.UpdateTransform();
            }
        }

        private void Update()
        {
            if (_contextInteractionObject == null)
            {
                return;
            }
            
            // First case is hiding / showing the button.
            float sqrDistToPlayer = Vector3.SqrMagnitude(PlayerController.Instance.transform.position - _contextInteractionObject.transform.position - InteractionOffset);
            IsPlayerInRange = sqrDistToPlayer <= InteractionDistance * InteractionDistance;
            
            // Determine whether we should show the button at all.
            if (!_buttonShowing && !IsPlayerInRange)
            {
                // Nothing further to do.
                _canDoContextInteraction = false;
                return;
            }
            if (UIPauseScreen.Instance != null)
            {
                // Showing / hiding context buttons while paused can cause some weird UI behaviour.
                // Doesn't matter, because the player can't interact while the game is paused anyways.
                _canDoContextInteraction = false;
                return;
            }
            
            // Grounded here also requires the ground contact to be reported as stable.
            bool playerIsGrounded = PlayerController.Instance.Velocity.y <= 0f 
                && PlayerController.Instance.MoveState == PlayerMoveState.Grounded
                && PlayerController.Instance.IsGroundContactStable();

            bool playerIsHoldingSomething = PlayerController.Instance.PickedUpObject != null;
            
            // Refreshing the hide time each frame while holding means no prompt can appear until
            // the cooldown has passed after letting go, e.g. dropped at t=20 with 0.5 seconds
            // gives t=20.5.
            if (playerIsHoldingSomething)
            {
                _lastTimeHidden = Time.time;
            }
            
            switch (InteractionType)
            {
            case ContextInteractionType.Pickup:
                // The object the player already carries is not offered for pickup again.
                _isActiveInteraction = playerIsHoldingSomething && _contextInteractionObject == PlayerController.Instance.PickedUpObject.gameObject;
                _canDoContextInteraction = PlayerController.Instance.ControllerState == PlayerControllerState.Default
                    && !_isActiveInteraction
                    && playerIsGrounded
                    && !(_onlyInteractOnce && _hasInteracted);
                break;
            case ContextInteractionType.Burrow:
                _canDoContextInteraction = PlayerController.Instance.ControllerState == PlayerControllerState.Default
                    && playerIsGrounded
                    && !(_onlyInteractOnce && _hasInteracted);
                break;
            case ContextInteractionType.SendTrigger:
                _canDoContextInteraction = PlayerController.Instance.ControllerState == PlayerControllerState.Default
                    && playerIsGrounded
                    && !(_onlyInteractOnce && _hasInteracted);
                break;
            case ContextInteractionType.DialogueStart:
                _canDoContextInteraction = PlayerController.Instance.ControllerState == PlayerControllerState.Default
                    && playerIsGrounded
                    && !DialogueManager.Instance.IsPlaying();
                break;
            }

            // Determine what to do based off of whether we should have a button, or we are out of range.
            if (!_buttonShowing && IsPlayerInRange && _canDoContextInteraction)
            {
                // The in-range trigger is sent only when the cooldown allowed the prompt to
                // appear.
                if (TryShowButton(true))
                {
                    SharedTrigger.Send(_triggerToSendWhenInRange, gameObject, ClockworkTriggerType.Manual);
                }
            }
            else if (_buttonShowing)
            {
                // Leaving range, dying or becoming airborne hides the prompt; returning here skips
                // input for this frame. A showing prompt that has merely become ineligible stays
                // up and is shown as not interactable.
                if (!IsPlayerInRange || PlayerController.Instance.ControllerState == PlayerControllerState.Dead
                    || PlayerController.Instance.MoveState == PlayerMoveState.InAir)
                {
                    HideButton();
                    SharedTrigger.Send(_triggerToSendWhenOutOfRange, gameObject, ClockworkTriggerType.Manual);
                    return;
                }
            }

            // No prompt has been created yet, so nothing below can run.
            if (_contextButton == null)
            {
                return;
            }

            // Burrow input and pickups skip the player's motion readiness check.
            bool canInteractMotion = InputButton == ContextInput.Burrow || InteractionType == ContextInteractionType.Pickup
                || PlayerController.IsMotionReadyForInteract();

            // Retries the lookup in case the manager was not found at Start.
            FindPlayerContextManager();

            // Combined with the motion check above; with no manager only the motion check
            // applies.
            canInteractMotion = canInteractMotion && (_cachedPlayerContextManager == null ? true : _cachedPlayerContextManager.CanInteractWith(this));

            // Handle light state.
            if (_contextButton.ParticleEffectAnchor != null)
            {
                 // The light is on only when motion allows, the prompt is showing and the
                 // interaction is eligible.
                 _contextButton.ParticleEffectAnchor.SetActive(canInteractMotion && _buttonShowing && _canDoContextInteraction);
            }
            if (_contextButtonSwitcher != null)
            {
                // Drives the switcher between its active and inactive device objects.
                _contextButtonSwitcher.IsCurrentlyInteractable = canInteractMotion && _canDoContextInteraction;
            }
            if (!canInteractMotion)
            {
                return;
            }

            // Determine whether to interact or hide based off of input.
            var input = PlayerController.Instance.Input;
            switch (InputButton)
            {
            case ContextInput.Grab:
            case ContextInput.Interact:
                // Grab and Interact share the interact button; range and eligibility are checked
                // again at the moment of the press.
                if (input.InteractDown && IsPlayerInRange && _canDoContextInteraction)
                {
                    // Consume button press so it doesn't spill into other states - i.e. action or jump.
                    PlayerController.Instance.Input.ConsumeActionButton();
                    // Both the action and jump presses are consumed, so the interact press cannot
                    // also trigger either of those.
                    PlayerController.Instance.Input.ConsumeJumpButton();
                    DoContextInteraction();
                }
                break;
            case ContextInput.Burrow:
                if (input.BurrowDown && IsPlayerInRange && _canDoContextInteraction)
                {
                    PlayerController.Instance.Input.ConsumeBurrowButton();
                    DoContextInteraction();
                }
                break;
            }
        }

        /// <summary>
        /// Does not hide a prompt that is showing; it only delays the next show. The duration stays
        /// in effect until a successful show resets it to the default.
        /// </summary>
        public void ForceHideButtonForDuration(float duration)
        {
            _lastTimeHidden = Time.time;
            _hiddenCooldown = duration;
        }

        private void DoContextInteraction()
        {
            // Set before dispatch, so the once-only block applies even if the interaction itself
            // does nothing.
            _hasInteracted = true;

            // Handle switching types.
            switch (InteractionType)
            {
            case ContextInteractionType.Pickup:
                DoPickup();
                break;
            case ContextInteractionType.Burrow:
                DoBurrow();
                if (_sendBurrowTrigger)
                {
                    DoSendTrigger();
                }
                break;
            case ContextInteractionType.SendTrigger:
                DoSendTrigger();
                break;
            case ContextInteractionType.DialogueStart:
                DoDialogueStart();
                break;
            }

            // Skipped in VR camera mode; only the flat-screen camera is pitched.
            if (ShouldTryPitchCameraOnInteract && !GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().AutoPitch(true, false, -1f, 33f);
            }
        }

        /// <summary>
        /// The pickup event is sent only when the object has a Carryable and the player holds
        /// nothing, but telemetry is fired and the prompt hidden in every case.
        /// </summary>
        private void DoPickup()
        {
            var carryable = _contextInteractionObject.GetComponent<Carryable>();
            if (carryable != null && PlayerController.Instance.PickedUpObject == null)
            {
                PlayerController.Instance.SendEvent(new PickupInteractionEvent(carryable));
            }

            TelemetryClientWrapper.ObjectInteractionEvent telemetryEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            if (transform.parent != null)
            {
                // The parent name is added to the telemetry text only when a parent exists.
                telemetryEvent.SetValues("Picked Up Interaction: ", "GO: " + gameObject.name + " Parent GO: " + transform.parent.name);
            }
            else
            {
                telemetryEvent.SetValues("Picked Up Interaction: ", "GO: " + gameObject.name);
            }
            TelemetryClientWrapper.FireEvent(telemetryEvent);
            // Immediate hide also sets the switcher's ShouldHide so its objects go off at once.
            HideButton(true, true);
        }

        private void DoBurrow()
        {           
            // Only burrow entrances send the attempting-burrow events; exit prompts just hide
            // and log.
            if (!_isBurrowExit)
            {
                // The attempt event goes to the player and also to any FoxHole or BurrowSlam on
                // the interaction object.
                PlayerController.Instance.SendEvent(new PlayerControllerAttemptingBurrowEvent(PlayerController.Instance));
                
                var foxHole = _contextInteractionObject.GetComponent<FoxHole>();
                if (foxHole != null)
                {
                    foxHole.Events.SendEvent(new PlayerControllerAttemptingBurrowEvent(PlayerController.Instance));
                }

                var burrowDig = _contextInteractionObject.GetComponent<BurrowSlam>();
                if (burrowDig != null)
                {
                    burrowDig.Events.SendEvent(new PlayerControllerAttemptingBurrowEvent(PlayerController.Instance));
                }

                if (_exitInteractor != null)
                {
                    // Keeps the linked exit prompt hidden for the burrow cooldown, five seconds by
                    // default.
                    _exitInteractor.ForceHideButtonForDuration(_burrowContextUICooldown);
                }
            }
            
            // Both entrances and exits hide the prompt immediately.
            HideButton(true, true);

            TelemetryClientWrapper.ObjectInteractionEvent telemetryEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            if (transform.parent != null)
            {
                telemetryEvent.SetValues("Burrowed Into Interaction: ", "GO: " + gameObject.name + " Parent GO: " + transform.parent.name);
            }
            else
            {
                telemetryEvent.SetValues("Burrowed Into Interaction: ", "GO: " + gameObject.name);
            }
            TelemetryClientWrapper.FireEvent(telemetryEvent);
        }

        private void DoSendTrigger()
        {
            // Global sends use the overload without this component; otherwise the overload that
            // also receives this component is used.
            if (_sendTriggerGlobally)
            {
                SharedTrigger.Send(_triggerToSendOnInteract, gameObject);
            }
            else
            {
                SharedTrigger.Send(this, _triggerToSendOnInteract, gameObject);
            }

            TelemetryClientWrapper.ObjectInteractionEvent telemetryEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            if (transform.parent != null)
            {
                telemetryEvent.SetValues("Send Trigger Interaction: ", "GO: " + gameObject.name + " Parent GO: " + transform.parent.name);
            }
            else
            {
                telemetryEvent.SetValues("Send Trigger Interaction: ", "GO: " + gameObject.name);
            }
            TelemetryClientWrapper.FireEvent(telemetryEvent);
        }

        public bool HasOverrideDialogueStack()
        {
            return _overrideDialogueStack != null;
        }

        /// <summary>
        /// Consumes the override: the stored stack is cleared after it is read, so it applies to
        /// one interaction only.
        /// </summary>
        public NpcSpeaker.ModalDialogueInfo GetOverrideModalDialogueInfo()
        {
            NpcSpeaker.ModalDialogueInfo overrideReturnInfo = new NpcSpeaker.ModalDialogueInfo();
            overrideReturnInfo.Stack = _overrideDialogueStack;
            overrideReturnInfo.DialoguePlayMode = NpcSpeaker.PlayMode.AllValid;
            overrideReturnInfo.ShowContinuePrompt = true;
            _overrideDialogueStack = null;
            return overrideReturnInfo;
        }

        public void SetOverrideDialogueStackForNextInteraction(DialogueStackV2 overrideDialogueStack)
        {
            _overrideDialogueStack = overrideDialogueStack;
        }

        private void DoDialogueStart()
        {
            // Speaker must be assigned, or this call has no target.
            Speaker.DoDialogueStack(null);
        }

        private DialogueStackV2 _overrideDialogueStack;

        private bool TryShowButton(bool sendButtonEvent = true)
        {
            // Within the cooldown nothing changes and false is returned, so callers can skip
            // follow-up work.
            if (Time.time < _lastTimeHidden + _hiddenCooldown)
            {
                return false;
            }

            EnsureButton();

            if (sendButtonEvent)
            {
                PlayfulAudio.PostEventAt(_sfxUp, transform.position);
                _contextButton.SendEvent(new ContextButtonEvent(this, true, false));
            }
            _buttonShowing = true;
            // A longer forced duration lasts only until the next successful show.
            _hiddenCooldown = _defaultHiddenCooldown;
            if (_contextButtonSwitcher != null)
            {
                _contextButtonSwitcher.ShouldHide = false;
            }

            return true;
        }

        /// <summary>
        /// Always marks the prompt hidden and starts the cooldown; the sound and event are
        /// optional, and the sound is posted even when no prompt exists.
        /// </summary>
        private void HideButton(bool sendButtonEvent = true, bool immediate = false)
        {
            if (_contextButton != null && _contextButton.ParticleEffectAnchor != null)
            {
                _contextButton.ParticleEffectAnchor.SetActive(false);
            }
            _lastTimeHidden = Time.time;
            if (sendButtonEvent)
            {
                PlayfulAudio.PostEventAt(_sfxDown, transform.position);
                if (_contextButton != null)
                {
                    _contextButton.SendEvent(new ContextButtonEvent(this, false, immediate));
                }
            }
            // Immediate hides also force the switcher's objects off until the next show.
            if (immediate && _contextButtonSwitcher != null)
            {
                _contextButtonSwitcher.ShouldHide = true;
            }
            _buttonShowing = false;
        }

        /// <summary>
        /// When the interaction object is this GameObject, OnDisable runs as a result and hides the
        /// prompt.
        /// </summary>
        public void DisableButton()
        {
            if (_contextInteractionObject != null)
            {
                _contextInteractionObject.SetActive(false);
            }
        }

        /// <summary>
        /// Unregisters from the manager so it stops considering this interactor.
        /// </summary>
        private void OnDestroy()
        {
            HideButton(true, false);
            if (_cachedPlayerContextManager != null)
            {
                _cachedPlayerContextManager.RemoveContext(this);
            }
        }

        /// <summary>
        /// The hide sound and event play only if the player was in range; the hide is always
        /// immediate.
        /// </summary>
        private void OnDisable()
        {
            HideButton(IsPlayerInRange, true);
        }

        /// <summary>
        /// Editor reset points the interaction object back at this GameObject.
        /// </summary>
        private void Reset()
        {
            _contextInteractionObject = gameObject;
        }

        private void OnDrawGizmos()
        {
            // Draws links for all three configured triggers even when no interaction object is
            // set.
            VisualLinkManager.DrawOutputTrigger(_triggerToSendOnInteract, this);
            VisualLinkManager.DrawOutputTrigger(_triggerToSendWhenInRange, this);
            VisualLinkManager.DrawOutputTrigger(_triggerToSendWhenOutOfRange, this);

            if (_contextInteractionObject == null)
            {
                return;
            }

            Gizmos.color = Color.magenta;
            if (_contextInteractionObject != null)
            {
                // Shows the actual interaction range: a sphere centred on the object plus offset
                // with radius InteractionDistance.
                Gizmos.DrawWireSphere(_contextInteractionObject.transform.position + InteractionOffset, InteractionDistance);
            }
            Gizmos.color = Color.white;
        }
    }
}
