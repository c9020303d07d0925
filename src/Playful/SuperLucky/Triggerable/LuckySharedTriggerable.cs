/*
 * Extends the shared triggerable with game-specific stimuli and reactions. When the base stimulus
 * is ProjectSpecific, Awake subscribes Stimulate to scene-load events, and Start registers one
 * event handler chosen by LuckyStimulus (bonk, tail swipe, burrow, carryable pickup or drop,
 * damage); each handler calls the base Stimulate. PlayEffect and ProjectSpecificReact override
 * base hooks: the first can place the effect at a swipe's impact point, and the second runs the
 * one reaction picked by _luckyReaction. Most handlers also send telemetry, deduplicated across
 * instances by a static field.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Debug;
using UnityEngine;
using Playful.Unity;
using Playful.Unity.Events;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Utilities;
using Playful.SuperLucky.Rewards;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Burrow;
using Playful.SuperLucky.Global;
using Cinemachine;
using Playful.SuperLucky.Telemetry;
using Playful.SuperLucky.Gameplay.Pickups;
using Serialization = UnityEngine.Serialization;

namespace Playful.SuperLucky.Triggerable
{
    [AddComponentMenu("Playful/Robins Lucky Bag of Tricks(LuckySharedTriggerable)")]
    public class LuckySharedTriggerable : SharedTriggerable
    {
        /// <summary>
        /// Shared by every instance, so when one interaction event object reaches several of these
        /// components, only the first one to handle it sends telemetry for it.
        /// </summary>
        private static InteractionEvent lastInteractionEvent = null;

        private const float MaximumBelowDistanceForRewardExplosion = 5.0f;

        [Header("Swipe Trigger Options")]
        [Tooltip("consumes tailswipe event, disabling default feedback")]
        [SerializeField] private bool                       _shouldConsumeSwipeEvent;
        [SerializeField] private bool                       _onlySwipeTriggerOnce = false;
        /// <summary>
        /// Set after each accepted swipe; with _onlySwipeTriggerOnce on, it blocks every later
        /// swipe for this component's lifetime.
        /// </summary>
        private bool                                        _swipeTriggerFired = false;
        private bool                                        _subscribedInAwake = false;


        /// <summary>
        /// The player trigger and burrow flags are only read in Start, where they are passed to the
        /// BurrowInteractable added for the OnBurrowInteraction stimulus.
        /// </summary>
        [SerializeField] private bool                       _onPlayerTriggerEnter;
        [SerializeField] private bool                       _onPlayerTriggerStay;
        [SerializeField] private bool                       _onPlayerTriggerExit;

        [SerializeField] private bool                       _onBurrowBumpCollision;
        [SerializeField] private bool                       _onBurrowExitJump;
        [SerializeField] private bool                       _onBurrowDive;
        
        [SerializeField] private bool                       _continueDiveOnInteract;
        [SerializeField] private bool                       _forceBurrowExit = true;

        /// <summary>
        /// Holds the latest swipe that stimulated this component, so PlayEffect can aim at that
        /// swipe's target collider.
        /// </summary>
        [SerializeField] private SwipeInteractionEvent      _lastSwipeInteractionEvent;

        /// <summary>
        /// FormerlySerializedAs lets values saved under the old private field name load into this
        /// public field.
        /// </summary>
        [SerializeField, Serialization.FormerlySerializedAs("_luckyStimulus")]
        public LuckyStimulusType LuckyStimulus;

        #region Reaction variables
        [SerializeField] private LuckyReactionType       _luckyReaction;

        [Tooltip("Magnitude of jump in forward direction of collider")]
        [SerializeField] private float  _jumpForce = 1.0f;

        [SerializeField] private int    _splosionCount = 3;
        [SerializeField] private bool   _playEffectAtImpactPoint = false;

        #region Reward
        /// <summary>
        /// These reward settings are copied into a RewardDispenser only when ExplodeRewards has to
        /// add that component itself.
        /// </summary>
        [SerializeField] private GameObject         _rewardPrefab;
        [SerializeField] private float              _splosionSpawnRadius = 2f;
        [SerializeField] private float              _splosionLaunchRadius = 6f;
        [SerializeField] private float              _splosionMinLaunchSpeed = 16f;

        [SerializeField] private int                _rewardsPerSplosion = 3;
        private int                                 _splosionsRemaining;

        [SerializeField] private string             _rewardSpawnSound;

        [SerializeField] private Transform _splosionSourceTransform;
        [SerializeField] private Transform _splosionDestinationTransform;
        /// <summary>
        /// Resolved and cached on the first ExplodeRewards call.
        /// </summary>
        private RewardDispenser _rewardDispenser;
        #endregion

        #region Player Teleport
        [SerializeField] private Transform _teleportPlayerTransform;
        #endregion

        #region Camera Priority
        [SerializeField] private CinemachineVirtualCamera _virtualCamera;
        [SerializeField] private int _cameraPriority;
        [SerializeField] private bool _teleportCameraWithPlayer = true;
        #endregion
        #endregion

        /// <summary>
        /// Subscriptions are made only while the component is enabled, and OnDestroy unsubscribes
        /// only if Awake subscribed.
        /// </summary>
        public override void Awake()
        {
            base.Awake();

            if( this.enabled == false )
                return;

            this._subscribedInAwake = true;

            // The same conditions must stay identical in OnDestroy, or the removal there will not
            // match what is added here.
            if( base._stimulus == SharedTriggerable.StimulusType.ProjectSpecific && this.LuckyStimulus == LuckyStimulusType.OnSceneActivated )
                GameConfiguration.OnAllScenesLoaded += Stimulate;

            if (base._stimulus == SharedTriggerable.StimulusType.ProjectSpecific && this.LuckyStimulus == LuckyStimulusType.OnSceneActivatedFreshStart)
                GameConfiguration.OnAllScenesLoadedFreshStart += Stimulate;
        }

        /// <summary>
        /// Must mirror Awake. Whether Awake subscribed is recorded, so later enabled state changes
        /// do not affect removal.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            if( this._subscribedInAwake == false )
                return;

            if( base._stimulus == SharedTriggerable.StimulusType.ProjectSpecific && this.LuckyStimulus == LuckyStimulusType.OnSceneActivated )
                GameConfiguration.OnAllScenesLoaded -= Stimulate;

            if (base._stimulus == SharedTriggerable.StimulusType.ProjectSpecific && this.LuckyStimulus == LuckyStimulusType.OnSceneActivatedFreshStart)
                GameConfiguration.OnAllScenesLoadedFreshStart -= Stimulate;
        }

        public override void Start()
        {
            base.Start();

            // LuckyStimulus holds a single value, so at most one of the registrations below
            // happens.
            if(base._stimulus == SharedTriggerable.StimulusType.ProjectSpecific)
            { 
                // BONK interactions & reactions
                if (this.LuckyStimulus == LuckyStimulusType.OnBonkInteraction)
                    this.Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);

                // TAIL SWIPE interactions & reactions
                if (this.LuckyStimulus == LuckyStimulusType.OnTailSwipe)
                    this.Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);

                // BURROW interactions & reactions
                if (this.LuckyStimulus == LuckyStimulusType.OnBurrowInteraction)
                {
                    // The burrow component is added at runtime and configured from this
                    // component's flags, the base cooldown and _forceBurrowExit.
                    BurrowInteractable burrowInteractable = base.gameObject.AddComponent<BurrowInteractable>();
                    burrowInteractable.InitializeStimuli(this._onBurrowDive, this._continueDiveOnInteract, this._onBurrowBumpCollision, this._onBurrowExitJump, this._onPlayerTriggerEnter, this._onPlayerTriggerStay, this._onPlayerTriggerExit, base._cooldown, _forceBurrowExit);

                    this.Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteractionEvent);
                    this.Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
                }

                // CARRYABLE interactions & reactions
                if (this.LuckyStimulus == LuckyStimulusType.OnPickupCarryable)
                {
                    this.Events.RegisterEventHandler<PickupInteractionEvent>(OnCarryablePickedUp);
                } else if( this.LuckyStimulus == LuckyStimulusType.OnDropCarryable )
                { 
                    this.Events.RegisterEventHandler<PickupController.DroppedEvent>(OnCarryableDropped);
                }

                // TAKE DAMAGE interactions & reactions
                if (this.LuckyStimulus == LuckyStimulusType.OnTakeDamage)
                    this.Events.RegisterEventHandler<DamageInteractionEvent>(OnTakeDamage);
            }

            #region Reaction Initialization
            // The count is copied into _splosionsRemaining here, while ExplodeRewards gives a new
            // dispenser _splosionCount directly.
            if ( this._luckyReaction == LuckyReactionType.ExplodeRewards )
            {
                this._splosionsRemaining = this._splosionCount;
            }
            #endregion
        }

        private void SendTelemetryEvent(InteractionEvent e, string interactionType)
        {
            // Compares references: the first component to see an event sends telemetry and records
            // it, others given the same event object skip it, and any different event sends again.
            if (lastInteractionEvent != e)
            {
                TelemetryClientWrapper.ObjectInteractionEvent interactionEvent = new TelemetryClientWrapper.ObjectInteractionEvent();

                // Root objects report "No parent", so the label always has a value.
                string parentGameObjectName = base.transform.parent != null ? base.transform.parent.name : "No parent";

                interactionEvent.SetValues(interactionType, "GO: " + base.gameObject.name + "Parent GO: " + parentGameObjectName);
                TelemetryClientWrapper.FireEvent(interactionEvent);
                lastInteractionEvent = e;
            }

            if (lastInteractionEvent == null)
            {
                lastInteractionEvent = e;
            }
        }

        private void OnBurrowInteractionEvent(BurrowInteractionEvent e)
        {
            e.Accept();
            this.Stimulate();
            SendTelemetryEvent(e, "Burrow Interaction: ");
        }

        private void OnBurrowStateEvent(BurrowStateEvent e)
        {
            // Answers the burrow state query through the event, telling whether the player must
            // leave the burrow; the field defaults to true.
            e.ShouldExitBurrow = this._forceBurrowExit;
            e.Accept();
        }

        private void OnSwipe(SwipeInteractionEvent e)
        {
            // Passes unless the once-only option is on and a swipe has already fired; inactive
            // objects ignore swipes entirely. With once-only on, the first swipe stimulates and
            // sets _swipeTriggerFired, and the second is ignored.
            if (this.gameObject.activeInHierarchy && ( !this._onlySwipeTriggerOnce || !this._swipeTriggerFired || this._onlySwipeTriggerOnce == false))
            {
                // Consuming disables the default tail-swipe feedback, per the field tooltip.
                if (this._shouldConsumeSwipeEvent)
                    e.Consume();

                // Stored before Stimulate so PlayEffect can use this swipe's target.
                this._lastSwipeInteractionEvent = e;
                this.Stimulate();
                this._swipeTriggerFired = true;
                SendTelemetryEvent(e,"Tailswipe Interaction: ");
            }
        }

        protected override void PlayEffect()
        {
            PlayerController player = PlayerController.Instance;

            // Impact-point placement applies only to project-specific tail-swipe triggers with a
            // recorded swipe, an existing player and the option set; every other case uses the
            // base effect.
            if (_stimulus == SharedTriggerable.StimulusType.ProjectSpecific && LuckyStimulus == LuckyStimulusType.OnTailSwipe 
                && _lastSwipeInteractionEvent != null && player != null && this._playEffectAtImpactPoint == true)
            {
                // Ray length cap: a target more than 10 units from the player along the ray is not
                // hit.
                float maxDistance = 10.0f;

                RaycastHit impactPoint;

                // Non-sphere colliders aim at the target's transform position.
                if (_lastSwipeInteractionEvent.Target.Raycast(new Ray(player.transform.position, (_lastSwipeInteractionEvent.Target.transform.position +
                    (_lastSwipeInteractionEvent.Target is SphereCollider ? ((SphereCollider)_lastSwipeInteractionEvent.Target).center : Vector3.zero) - player.transform.position)), out impactPoint, maxDistance))
                {
                    // When the ray misses, no effect plays at all and the swipe is not accepted
                    // here.
                    _lastSwipeInteractionEvent.Accept();
                    EffectUtil.PlayEffectAt(this, _effectToPlay, impactPoint.point, false, false);
                }
            }
            else
            {
                base.PlayEffect();
            }
        }

        private void OnBonkInteraction(BonkInteractionEvent e)
        {
            this.Stimulate();
            SendTelemetryEvent(e,"Bonk Interaction: ");
        }

        private void OnCarryableDropped(PickupController.DroppedEvent e)
        {
            this.Stimulate();

            // Sent straight to the wrapper rather than through SendTelemetryEvent, so it is not
            // deduplicated across components.
            TelemetryClientWrapper.ObjectInteractionEvent interactionEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            interactionEvent.SetValues("Carryable Picked Up Interaction: ", "GO: " + base.gameObject.name + " Parent GO: " + (base.transform.parent != null ? base.transform.parent.name : "No Parent"));
            TelemetryClientWrapper.FireEvent(interactionEvent);
        }

        private void OnCarryablePickedUp(PickupInteractionEvent e)
        {
            this.Stimulate();

            TelemetryClientWrapper.ObjectInteractionEvent interactionEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            interactionEvent.SetValues("Carryable Picked Up Interaction: ", "GO: " + base.gameObject.name + " Parent GO: " + (base.transform.parent != null ? base.transform.parent.name : "No Parent"));
            TelemetryClientWrapper.FireEvent(interactionEvent);
        }

        private void OnTakeDamage(DamageInteractionEvent e)
        {
            this.Stimulate();
            SendTelemetryEvent(e,"Damage Interaction: ");
        }

        protected override void ProjectSpecificReact()
        {
            #region Repel
            // Only one branch runs per stimulation; None matches nothing and does nothing. Each
            // reaction acts on PlayerController.Instance except the reward and camera ones.
            if (this._luckyReaction == LuckyReactionType.Repel)
            {
                PlayerController.Instance.RepelFrom(base.transform, SwipeResultReaction.PushBackNormal);
            }
            #endregion

            #region Jump
            else if (this._luckyReaction == LuckyReactionType.Jump)
            {
                // The velocity is the trigger's forward axis scaled by _jumpForce; forward (0,0,1)
                // with the default force 1 gives (0,0,1).
                Vector3 jumpVelocity = base.transform.forward * this._jumpForce;
                PlayerController.Instance.JumpWithVelocity(jumpVelocity, PlayerJumpType.ForcedJump, true, true);
            }
            #endregion

            #region Rewards
            else if (this._luckyReaction == LuckyReactionType.ExplodeRewards)
            {
                ExplodeRewards();
            }
            #endregion

            #region Player Teleport
            else if(this._luckyReaction == LuckyReactionType.TeleportPlayer)
            {
                TeleportPlayer();
            }
            #endregion

            #region Set Camera Priority
            else if(this._luckyReaction == LuckyReactionType.SetCameraPriority)
            {
                SetCameraPriority();
            }
            #endregion
        }

        private void SetCameraPriority()
        {
            // A missing camera logs an error and leaves priorities unchanged.
            if (this._virtualCamera == null)
            {
                DebugPlayful.LogError("SetCameraPriority failed: Virtual camera is null");
                return;
            }

            // Cinemachine puts the active virtual camera with the highest priority live, so
            // raising this value can cut to this camera.
            this._virtualCamera.Priority = this._cameraPriority;
        }

        private void TeleportPlayer()
        {
            // Warps to the target's current world position, passing on whether the camera moves
            // with the player.
            PlayerController.Instance.Warp(this._teleportPlayerTransform.position, _teleportCameraWithPlayer);
        }

        private void ExplodeRewards()
        {
            // An existing RewardDispenser on the GameObject is used with its own settings; only a
            // newly added one receives this component's values.
            if (this._rewardDispenser == null)
            {
                this._rewardDispenser = GetComponent<RewardDispenser>();

                if (this._rewardDispenser == null)
                {
                    this._rewardDispenser = base.gameObject.AddComponent<RewardDispenser>();

                    if (this._rewardDispenser != null)
                    {
                        this._rewardDispenser.SplosionsRemaining = this._splosionCount;
                        this._rewardDispenser.RewardPrefab = this._rewardPrefab;
                        this._rewardDispenser.SplosionSourceTransform = this._splosionSourceTransform;
                        this._rewardDispenser.SplosionDestinationTransform = this._splosionDestinationTransform;

                        this._rewardDispenser.SplosionSpawnRadius = this._splosionSpawnRadius;
                        this._rewardDispenser.SplosionLaunchRadius = this._splosionLaunchRadius;
                        this._rewardDispenser.SplosionMinLaunchSpeed = this._splosionMinLaunchSpeed;
                        this._rewardDispenser.RewardsPerSplosion = this._rewardsPerSplosion;

                        this._rewardDispenser.RewardSpawnSound = this._rewardSpawnSound;
                    }
                }
            }

            if (this._rewardDispenser != null)
            {
                // Each call after setup asks the dispenser for one more explosion attempt.
                this._rewardDispenser.TryExplodeRewards();
            }
        }

        /// <summary>
        /// Unity saves enum fields as integers, so inserting or reordering members changes what
        /// existing components select; None, the first member, is 0.
        /// </summary>
        private enum LuckyReactionType
        {
            None,
            Repel,
            Jump,
            ExplodeRewards,
            TeleportPlayer,
            SetCameraPriority
        }

        /// <summary>
        /// Public because the public LuckyStimulus field uses it; the same ordering rule applies to
        /// saved values.
        /// </summary>
        public enum LuckyStimulusType
        {
            OnTailSwipe,
            OnBonkInteraction,
            OnBurrowInteraction,
            OnPickupCarryable,
            OnDropCarryable,
            OnTakeDamage,
            OnSceneActivated,
            OnSceneActivatedFreshStart,
        };
    }
}
