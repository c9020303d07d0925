/*
 * Runs a slammer prop. It plays a depress animation while the grounded player stands on it, and it
 * is slammed either by a burrow dive interaction or by a burrow attempt event, which cancels the
 * burrow and plays a short standing-slam routine instead. A slam plays the action animation, sends
 * a shared trigger, and turns off the landing target's validity and the context interactor. Shared
 * triggers can later reset the slammer or lower it without a slam. Setup waits for
 * GameConfiguration's all-scenes-loaded callback, and the _slammed flag keeps a second slam from
 * happening until a reset.
 */
using System;
using JetBrains.Annotations;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Gameplay.Context;
using Playful.SuperLucky.Gameplay.Interactables;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Events;
using System.Collections;
using UnityEngine;

// ReSharper disable InconsistentNaming
namespace Playful.SuperLucky.Gameplay.Burrow
{
    public class BurrowSlam : Element
    {
        [SerializeField] [Tooltip("The anim trigger that fires when the player stands on the object")]
        private string _depressTrigger = "Depress";

        [SerializeField] [Tooltip("The anim trigger that fires when the player jumps off the object")]
        private string _releaseTrigger = "Release";

        [SerializeField] [Tooltip("The anim trigger that fires when the player slams (burrow dives) the object")]
        private string _actionTrigger = "Action";

        [SerializeField] [Tooltip("The anim trigger to fire when we want to reset the object")]
        private string _resetTrigger = "Reset";

        [SerializeField] [Tooltip("The anim trigger to fire when we want to lower the object")]
        private string _lowerTrigger = "Lower";

        [SerializeField] [Tooltip("The anim trigger to fire when we want to immediately set the slammer to its slammed state")]
        private string _startSlammedTrigger = "Start Slammed";

        [SerializeField] [Tooltip("If true, the slammer will start in its pressed position.")]
        private bool _startSlammed;

        [SerializeField] [Tooltip("Listens for this anim event to play the debris after being slammed")]
        private string _animEventName = "SlamEffect";

        [SerializeField] [Tooltip("The VFX/SFX that plays when the object is slammed")]
        private string _slamEffect = "Burrow Slam";

        [SerializeField] [Tooltip("The trigger to set on the player controller to do the slam animation")]
        private string _playerSlamTrigger = "BurrowSlam";

        [SerializeField] [Tooltip("How long after starting the standing animation to slam this")]
        private float _standingSlamTime = 0.5f;

        [SerializeField]
        private float _slowTimeScale = 0.125f;

        [SerializeField]
        private float _slowTimeDuration = 0.25f;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private AnimationEffects _animationEffectsIfNotChild; //for setups that don't keep the animation effects on a child

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)] [Tooltip("The sharedTrigger string to be sent when the object is slammed")]
        private string _sendTriggerOnSlam = "Slam Complete";

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] [Tooltip("Reset the slammer when this trigger is received")]
        private string _resetOnTrigger = "Reset Slam";

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)] [Tooltip("Lower Slammer")]
        private string _lowerOnTrigger = "Lower Slam";

        [SerializeField, Tooltip("If true, will reset slammer to un-slammed state on disable.")]
        private bool _resetStateOnDisable;

        private bool _slammed;

        private bool _depressed;

        private PlayerController _player;

        /// <summary>
        /// Squared distance limit for the standing check: 16 means the player must be within 4
        /// units before ground contact is tested.
        /// </summary>
        const float _sqrMagGroundedCheckRange = 16.0f;
        
        private LandingTarget _landingTarget;

        private void Awake()
        {
            // Initialize is deferred until all scenes have loaded. OnDestroy removes this
            // subscription.
            GameConfiguration.OnAllScenesLoaded += Initialize;
            _landingTarget = GetComponent<LandingTarget>();
        }

        private void Initialize()
        {
            SharedTrigger.Listen(this, ResetSlammer, _resetOnTrigger);
            SharedTrigger.Listen(this, LowerSlammer, _lowerOnTrigger);
            
            Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteraction);
            Events.RegisterEventHandler<PlayerControllerAttemptingBurrowEvent>(OnBurrowAttempt);

            // Destroy takes effect at the end of the frame, so return here to skip the code below,
            // which would otherwise use a null animator.
            if (_animator == null)
            {
                // Trigger listeners and event handlers are already registered at this point, ahead
                // of this animator check.
                Destroy(this);
                return;
            }

            // When no AnimationEffects is assigned in the inspector, the first one found on this
            // object or its children is used.
            if (_animationEffectsIfNotChild == null)
            {
                _animationEffectsIfNotChild = GetComponentInChildren<AnimationEffects>();
            }

            if (_animationEffectsIfNotChild != null)
            {
                _animationEffectsIfNotChild.AnimationCallback += KeyFrameEventCallback;
            }
            else
            {
                Playful.Unity.Debug.DebugPlayful.LogError("Animation effects on " + gameObject.name + "'s shared triggerable is null");
            }

            // Jumps straight to the pressed pose and marks the slammer as slammed, so dives and
            // burrow attempts leave it alone until a reset.
            if (_startSlammed)
            {
                _animator.SetTrigger(_startSlammedTrigger);
                _slammed = true;
            }

            // Update does nothing until this cache is filled here.
            _player = PlayerController.Instance;
        }

        private void Update()
        {
            if (_player == null)
            {
                return;
            }

            float distanceSqrd = (_player.transform.position - transform.position).sqrMagnitude;

            // IsChildOf is also true for this transform itself. The depress and release triggers
            // fire only when standing starts or stops, not on every frame.
            if (distanceSqrd < _sqrMagGroundedCheckRange && _player.GroundTracker.HasContact && _player.GroundTracker.ActiveContact.Tracking.IsChildOf(transform))
            {
                if (!_depressed)
                {
                    _animator.SetTrigger(_depressTrigger);
                    _depressed = true;
                }
            }
            else if (_depressed)
            {
                _animator.SetTrigger(_releaseTrigger);
                _depressed = false;
            }
        }

        private void OnDisable()
        {
            if (_resetStateOnDisable)
            {
                // Only the flag is cleared. The animator, landing target and context interactor
                // keep their current state.
                _slammed = false;
            }
        }

        private void OnDestroy()
        {
            GameConfiguration.OnAllScenesLoaded -= Initialize;
        }

        /// <summary>
        /// Shared by the dive path and the standing routine. Both callers check _slammed first, so
        /// the slam trigger is not sent twice.
        /// </summary>
        private void DoSlam()
        {
            _animator.SetTrigger(_actionTrigger);
            SharedTrigger.Send(this, _sendTriggerOnSlam, gameObject);
            _slammed = true;

            if (_landingTarget != null)
            {
                _landingTarget.IsValid = false;
            }
            
            var ctxtInt = GetComponent<ContextInteractor>();
            if (ctxtInt != null)
            {
                ctxtInt.enabled = false;
            }
        }

        private void OnBurrowInteraction(BurrowInteractionEvent e)
        {
            // Reacts to any burrow interaction that reaches this element while the cached player
            // is diving.
            if (_player.IsBurrowDiving && !_slammed)
            {
                DoSlam();
            }
        }

        /// <summary>
        /// Holds the player in place for _standingSlamTime with a control override and a position
        /// lock keyed by this component, slams, releases both locks, then bounces the player
        /// straight up.
        /// </summary>
        private IEnumerator StandingSlamRoutine(PlayerController player)
        {
            player.VisualController.SetAnimTrigger(_playerSlamTrigger);
            player.AddControlOverride(this);
            player.AddPositionLock(this);
            player.ClearVelocity();
            // Plays the release trigger while leaving _depressed set, so Update sends no second
            // release while the player stays on the slammer.
            _animator.SetTrigger(_releaseTrigger);
            player.SlidePrimed = false;

            yield return new WaitForSeconds(_standingSlamTime);
            DoSlam();
            player.RemoveControlOverride(this);
            player.RemovePositionLock(this);

            var bounceDirection = Vector3.up;
            player.BurrowDiveBounce(bounceDirection);
        }

        private void OnBurrowAttempt(PlayerControllerAttemptingBurrowEvent e)
        {
            // Only an unslammed slammer cancels the burrow attempt. Once slammed, burrow attempts
            // proceed normally.
            if (!_slammed)
            {
                e.Cancel();
                StartCoroutine(StandingSlamRoutine(e.Controller));
            }
        }

        private void KeyFrameEventCallback(string eventName)
        {
            // Event names match case-insensitively, so a keyframe named "slameffect" still plays
            // the effect and sends the extra trigger.
            if (string.Compare(eventName, _animEventName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                EffectUtil.PlayEffect(transform, _slamEffect);
                SharedTrigger.Send(this, "Handheld_tele_strong", gameObject);
            }
        }

        private void ResetSlammer()
        {
            // Restores both landing target flags, because DoSlam clears IsValid and LowerSlammer
            // disables the component.
            if (_slammed)
            {
                _animator.SetTrigger(_resetTrigger);
                _slammed = false;
                _depressed = false;
                if (_landingTarget != null)
                {
                    _landingTarget.enabled = true;
                    _landingTarget.IsValid = true;
                }
                
                var ctxtInt = GetComponent<ContextInteractor>();
                if (ctxtInt != null)
                {
                    ctxtInt.enabled = true;
                }
            }
        }

        public void LowerSlammer()
        {
            // Lowering counts as slammed, so a later dive or burrow attempt does not slam it. Only
            // ResetSlammer undoes this.
            if (!_slammed)
            {
                _animator.SetTrigger(_lowerTrigger);
                _slammed = true;
                if (_landingTarget != null)
                {
                    _landingTarget.enabled = false;
                }
            }
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(_sendTriggerOnSlam, this);
        }
    }
}
