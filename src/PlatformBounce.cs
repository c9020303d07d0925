/*
 * Turns a platform into a bounce pad that launches whatever lands on it or bonks it, and can also
 * replace a player's normal jump taken nearby. Collision and bonk interactions both go through
 * DoBounceInteraction. It builds a launch velocity, sends it back to the source as a
 * BounceInteractionEvent and, only if the source accepts, runs animation, audio, effects, triggers
 * and staggered trinket collection. The jump path goes through BouncePlayer instead, which
 * enforces a cooldown and defers the launch through Simulate while the player is stomping. Start
 * registers the handlers and hooks scene loading so the trinket list is sorted by distance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LT;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Gameplay.Trinkets;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Gameplay;
using Playful.Unity.Physics;
using Playful.Unity.Events;
using Playful.Unity.Audio;
using Playful.SuperLucky.EditorHelpers;

public class PlatformBounce : Platform
{
    /// <summary>
    /// Cooldown in seconds between launches through BouncePlayer; the collision path does not read
    /// _lastBounce.
    /// </summary>
    private const float MinBounceDelay = 1f;
    /// <summary>
    /// Minimum dot product between a solid contact's normal and the platform's up axis; 0.25
    /// accepts contacts up to roughly 75 degrees off the top face, so side hits are ignored.
    /// </summary>
    private const float NormalThresholdForUp = 0.25f;
    /// <summary>
    /// Seconds that collisions between a bounced object and this platform stay disabled after an
    /// accepted bounce.
    /// </summary>
    private const float IgnoreCollisionDurationAfterBounce = 0.5f;

    public const float DefaultBounceHeight = 1;
    public const float DefaultStrongBounceHeight = 8;
    
    public const float ModerateInputThreshold = 0.1f;
    /// <summary>
    /// Input volatility at or above this value zeroes horizontal steering; the gizmo preview also
    /// uses it as a horizontal speed cap.
    /// </summary>
    private const float _inputCorrectionThreshold = 10f;
    /// <summary>
    /// Cubing the linear falloff makes steering drop quickly: volatility 5 gives (1 - 5/10)^3 =
    /// 0.125 of walk speed.
    /// </summary>
    private const float _inputCorrectionExponent = 3f;

    public bool BounceWorldVertical;
    public bool CenterBeforeBounce;
    public bool GrabBeforeBounce;
    public Transform BounceTarget;
    public float DelayGravity;

    /// <summary>
    /// Objects already handled this frame, so one object reporting several contacts in the same
    /// frame bounces once; CleanUpFrameInteractors clears it at the end of the frame.
    /// </summary>
    private readonly List<GameObject> _interactorsThisFrame = new List<GameObject>();
    
    public bool OverrideHorizontalVelocity = true;
    public bool UnidirectionalBounce = true;
    
    [Tooltip("Particle that is emitted when Lucky bounces on this.")]
    public ParticleSystem Particle;

    public ParticleSystem LowParticle;
    public Transform CenterAnchor;
    public EffectData BounceEffect;
    public bool OnlyTriggersOnJump;
    /// <summary>
    /// Seconds between successive trinket collections after a bounce; also sets the delayed Destroy
    /// time in SelfDestruct.
    /// </summary>
    private static float _collectOnBounceTime = 0.0625f;

    [SerializeField] private string _bounceSoundLow = "BounceBlock";
    [SerializeField] private string _bounceSoundHigh = "BounceBlock";
    public bool ShouldOverrideBounceHeight;

    [Tooltip("If true, will destruct after being bounced upon. Uses SelfDestruct component if available")]
    [SerializeField] private bool _destroyOnBounce;
    [SerializeField] private bool _ignoreCollisionNormalCheck;
    private bool _destroying;

    [SerializeField] private Animator _animator;
    public string ActionAnimationTrigger = "Action";
    public string LowActionAnimationTrigger = "LowAction";
    public string ResetAnimationTrigger = "Reset";
    public float ResetDelay = 1f;

    /// <summary>
    /// Trinkets collected one by one on each accepted bounce, in list order, which is sorted
    /// nearest first once all scenes load.
    /// </summary>
    private List<Trinket> _collectOnBounce = new List<Trinket>();
    
    /// <summary>
    /// Player whose launch was deferred because they were stomping; Simulate keeps retrying while
    /// this is set.
    /// </summary>
    private PlayerController _controllerToBounce;
    private float _lastBounce;

    public Vector3 CenterPosition
    {
        get
        {
            if (CenterAnchor != null)
            {
                return CenterAnchor.position;
            }
            else
            {
                return transform.position;
            }
        }
    }

    public float Height = 1;
    public float MaximumJumpTriggerRadius = 1;
    /// <summary>
    /// Both height properties return BounceHeightOverride when ShouldOverrideBounceHeight is set,
    /// so normal and strong bounces then match.
    /// </summary>
    public float BounceHeight
    {
        get
        {
            if (ShouldOverrideBounceHeight)
            {
                return BounceHeightOverride;
            }

            return DefaultBounceHeight;
        }
    }

    public float StrongBounceHeight
    {
        get
        {
            if (ShouldOverrideBounceHeight)
            {
                return BounceHeightOverride;
            }
            return DefaultStrongBounceHeight;
        }
    }

    public float BounceHeightOverride = 7;


    [SerializeField]
    [SharedTrigger(VisualLinkType.Trigger, true)] 
    private string _triggerToSendOnBounce;

    [SerializeField] private bool _reverseAutomatedDirectionOnBounce = false;

    [Header("Camera Hints")]
    [SerializeField] [Tooltip("If this is true, the camera will go back to default pitch only when player is grounded AND has a Y position beneath the Y Threshold")]
    private bool _waitForPlayerToBeGroundedBelowYThresholdToReset = false;
    [SerializeField] private float _yThreshold = 0f;

    private void OnDisable()
    {
        if (_interactorsThisFrame.Count > 0)
        {
        }
        _interactorsThisFrame.Clear();
    }
    
    /// <summary>
    /// Replaces a normal jump with a strong bounce when OnlyTriggersOnJump is set and the player
    /// stands within MaximumJumpTriggerRadius of CenterPosition horizontally; other jump types pass
    /// through.
    /// </summary>
    private void OnPlayerJump(PlayerControllerAttemptingJumpEvent e)
    {
        if (!OnlyTriggersOnJump)
        {
            return;
        }
        if (e.AttemptedJumpTyped != PlayerJumpType.Normal)
        {
            return;
        }

        Vector3 deltaPosition = e.Controller.transform.position - CenterPosition;
        // The vertical offset is dropped so only horizontal distance counts: with radius 1, an
        // offset of (0.6, 5, 0.7) gives 0.36 + 0.49 = 0.85 < 1, so the player bounces.
        deltaPosition.y = 0f;
        if (deltaPosition.sqrMagnitude < MaximumJumpTriggerRadius * MaximumJumpTriggerRadius)
        {
            e.Cancel();
            BouncePlayer(e.Controller, true);
        }
    }
    
    /// <summary>
    /// Every nearby jump attempt is cancelled, with no distance or flag check.
    /// </summary>
    private void OnNearbyPlayerJump(NearbyPlayerControllerAttemptingJumpEvent e)
    {
        e.Cancel();
    }

    /// <summary>
    /// Returns a velocity that reaches the bounce height under the given gravity, scaled by
    /// speedScalar. It is aimed at BounceTarget when one is set, otherwise straight along the
    /// platform's up axis.
    /// </summary>
    public Vector3 CalculateLaunchVelocity(Vector3 origin, float gravity, float speedScalar = 1)
    {
        // Falls back to the player prefab's bounce height when BounceHeight is zero or negative,
        // which can only come from a non-positive override.
        float height = BounceHeight > 0 ? BounceHeight : PlayerController.PrefabReference.PlatformBounceHeight;
        float verticalSpeed = Ballistics.CalculateVerticalSpeed(height, gravity) * speedScalar;

        if (BounceTarget != null)
        {
            return Ballistics.CalculateLaunchVelocity(origin, BounceTarget.position, gravity, verticalSpeed);
        }
        return transform.up * verticalSpeed;
    }
    
    /// <summary>
    /// Waiting for the end of the frame lets every interaction in this frame see the same list.
    /// </summary>
    private IEnumerator CleanUpFrameInteractors()
    {
        yield return new WaitForEndOfFrame();
        _interactorsThisFrame.Clear();
    }
    
    /// <summary>
    /// Shared handler for collision and bonk interactions. It consumes the event, builds a velocity
    /// and sends a BounceInteractionEvent back to the source, which decides whether to accept it.
    /// </summary>
    private void DoBounceInteraction(InteractionEvent e)
    {
        if (!enabled) return;

        e.Consume();
        // The first interactor of a frame schedules the end-of-frame clear; repeats of an object
        // already in the list are dropped.
        if (_interactorsThisFrame.Count == 0)
        {
            StartCoroutine(CleanUpFrameInteractors());
        }
        else if (_interactorsThisFrame.Contains(e.SourceObject))
        {
            return;
        }
        _interactorsThisFrame.Add(e.SourceObject);

        BounceInteractionEvent bounceInteractionEvent;


        // Source position in the platform's local space, where Height marks the top surface.
        Vector3 previousSourcePos = transform.InverseTransformPoint(e.SourceComponent.transform.position);
        float verticalDiff = Height - previousSourcePos.y;
        // World distance the source sits below the top, added to the bounce height so the apex is
        // measured from the top: Height 1, local y 0.6 and y scale 2 give 0.8 extra.
        float bounceMinimum = verticalDiff*transform.lossyScale.y;
        PlayerController playerController = e.SourceObject.GetComponent<PlayerController>();

        if(BounceTarget != null)
        {
            float weight = 1;
            // Gravity for the arc is scaled by the source's GravityModifier when it has one; the
            // weight class ratio then scales the launch speed.
            GravityModifier gravityModifier = e.SourceObject.GetComponent<GravityModifier>();
            if(gravityModifier)
            {
                weight = gravityModifier.Modifier;
            }

            bounceInteractionEvent = new BounceInteractionEvent(this, CalculateLaunchVelocity(e.SourceComponent.transform.position, -Physics.gravity.y* weight, WeightClassHelpers.GetWeightRatio(WeightClass.Get(e.SourceComponent))));            
        }
        else
        {
            // Sets the public flag on every untargeted bounce, whatever its inspector value.
            OverrideHorizontalVelocity = true;
            
            Vector3 modifiedVelocity;
            if (playerController != null)
            {
                // Players use their own default gravity modifier when the strong bounce speed is
                // computed.
                modifiedVelocity = transform.up *
                                          Ballistics.CalculateVerticalSpeed(StrongBounceHeight + bounceMinimum, -Physics.gravity.y * playerController.DefaultGravityModifier);
                // With enough stick input, the horizontal part is replaced by input direction
                // times walk speed, damped by volatility, and the vertical speed is kept.
                if (playerController.Input.WorldSpaceInput.sqrMagnitude > ModerateInputThreshold)
                {
                    float storedY = modifiedVelocity.y;
                    // Volatility 0 gives full walk speed, and 10 or more gives none.
                    float correctionScalar = Mathf.Pow(Mathf.Clamp01(1 - playerController.Input.InputVolatility / _inputCorrectionThreshold), _inputCorrectionExponent);
                    modifiedVelocity = playerController.Input.WorldSpaceInput * playerController.DefaultWalkSpeed * correctionScalar;
                    modifiedVelocity.y = storedY;
                }
            }
            else
            {
                modifiedVelocity = transform.up *
                                      Ballistics.CalculateVerticalSpeed(StrongBounceHeight+ bounceMinimum, -Physics.gravity.y);
            }
            
            bounceInteractionEvent = new BounceInteractionEvent(this,
                modifiedVelocity,
                true,
                PlayerJumpType.PlatformBounce,
                _waitForPlayerToBeGroundedBelowYThresholdToReset,
                _yThreshold);
        }
        
        // The receiver sets IsAccepted and AcceptedStrongBounce, and everything below depends on
        // that reply.
        e.SendBack(bounceInteractionEvent);

        if (bounceInteractionEvent.IsAccepted)
        {
            TriggerCycle(bounceInteractionEvent.AcceptedStrongBounce);

	        if (BounceEffect != null)
	        {
		        BounceEffect.DoEffects(transform.TransformPoint(Vector3.up * Height*0.5f), transform.rotation);
	        }

            // Collision with the launched object is ignored so it cannot hit the platform again
            // while leaving; a delayed action restores it after
            // IgnoreCollisionDurationAfterBounce.
            HelperFunctions.ToggleIgnoreCollision(e.SourceObject.transform, transform, true, true);
            HelperFunctions.DelayAction(this, () => { HelperFunctions.ToggleIgnoreCollision(e.SourceObject.transform, transform, false, false); }, IgnoreCollisionDurationAfterBounce);

            if (_triggerToSendOnBounce != null)
            {
                SharedTrigger.Send(this, _triggerToSendOnBounce, gameObject, ClockworkTriggerType.Manual);
            }

            StartCoroutine(CollectOnBounce());
            if (_reverseAutomatedDirectionOnBounce && playerController != null)
            {
                playerController.Input.ReverseAutomatedInput();
            }

            // Stored on a static that all PlayerController instances share.
            if (playerController != null && _waitForPlayerToBeGroundedBelowYThresholdToReset)
            {
                PlayerController.GroundedYCameraResetThreshold = _yThreshold;
            }
        }

        // Runs whether or not the bounce was accepted.
        if (_destroyOnBounce)
        {
            SelfDestruct();
        }
    }

    /// <summary>
    /// Collects one trinket per step and waits _collectOnBounceTime after each; destroyed entries
    /// are skipped but still take a step.
    /// </summary>
    private IEnumerator CollectOnBounce()
    {
        for (int i = 0; i < _collectOnBounce.Count; i++)
        {
            if (_collectOnBounce[i] != null)
            {
                _collectOnBounce[i].TriggerCollect();
            }
            yield return new WaitForSeconds(_collectOnBounceTime);
        }
    }

    /// <summary>
    /// Prefers enabling a SelfDestruct component on this object or a parent. Otherwise it destroys
    /// after count times interval, e.g. 4 trinkets give 0.25 s, which outlasts the staggered
    /// collection.
    /// </summary>
    private void SelfDestruct()
    {
        _destroying = true;
        SelfDestruct destruct = HelperFunctions.FindComponentUpwards<SelfDestruct>(gameObject);
        if (destruct != null)
        {
            destruct.enabled = true;
        }
        else
        {
            Destroy(gameObject, _collectOnBounce.Count * _collectOnBounceTime);
        }
    }

    /// <summary>
    /// Trigger colliders always bounce; solid contacts need a normal close enough to the platform's
    /// up axis unless _ignoreCollisionNormalCheck is set.
    /// </summary>
    private void OnCollisionInteraction(CollisionInteractionEvent e)
    {
	    if (!e.HitCollider.isTrigger && !_ignoreCollisionNormalCheck && Vector3.Dot(e.Normal, transform.up) < NormalThresholdForUp)
	    {
		    return;
	    }
	    DoBounceInteraction(e);
    }
    
    private void OnBonkInteraction(BonkInteractionEvent e)
    {
        DoBounceInteraction(e);    
    }

    /// <summary>
    /// Both the strong and the low trigger are gated on ActionAnimationTrigger being non-empty.
    /// </summary>
    private void TriggerAction(bool strongBounce = false)
    {
        if (_animator == null) return;
        if (string.IsNullOrEmpty(ActionAnimationTrigger)) return;
        if (strongBounce)
        {
            _animator.SetTrigger(ActionAnimationTrigger);
        }
        else
        {
            _animator.SetTrigger(LowActionAnimationTrigger);
        }
    }

    private void TriggerReset()
    {
        if (_animator == null) return;
        if (string.IsNullOrEmpty(ResetAnimationTrigger)) return;
        _animator.SetTrigger(ResetAnimationTrigger);
    }

    /// <summary>
    /// Plays the action animation, schedules the reset animation after ResetDelay, and posts the
    /// high or low bounce sound attached to this transform.
    /// </summary>
    public void TriggerCycle(bool strongBounce = false)
    {
        TriggerAction(strongBounce);
        HelperFunctions.DelayAction(this, TriggerReset, ResetDelay);
        PlayfulAudio.PostEventAttached(strongBounce ? _bounceSoundHigh : _bounceSoundLow, transform);
    }

    /// <summary>
    /// Jump-path launch, ignored while paused or within MinBounceDelay of the last launch. The
    /// particle plays even when the launch is deferred.
    /// </summary>
    private void BouncePlayer(PlayerController controller, bool strongBounce = false)
    {
        if (!Paused && Time.time > _lastBounce + MinBounceDelay)
        {
            if (Particle != null)
            {
                Particle.Play();
            }

            // A stomping player is stored and retried from Simulate; _lastBounce stays unchanged
            // so the retry passes the cooldown.
            if (controller.ActionState != PlayerActionState.Stomping)
            {
                _lastBounce = Time.time;
                _controllerToBounce = null;
                // Clearing the pending player first ends Simulate's retries.
                controller.ForceJumpWithVelocity(HelperFunctions.CalculateLaunchVelocity(this,
                    controller.transform.position, true, 5f), PlayerJumpType.PlatformBounce);
                TriggerCycle(strongBounce);
            }
            else
            {
                _controllerToBounce = controller;
            }
        }
    }

    private void OnPlayerTrigger(PlayerTriggerEvent e)
    {
    }
    
    /// <summary>
    /// Retries a deferred launch on each step; the retry uses the low bounce variant because
    /// strongBounce defaults to false.
    /// </summary>
    protected override void Simulate(float deltaTime)
    {
        if (_controllerToBounce != null)
        {
            BouncePlayer(_controllerToBounce);
        }
    }

    /// <summary>
    /// Pausing drops any deferred launch.
    /// </summary>
    protected override void OnPauseChange(bool state)
    {
        base.OnPauseChange(state);
        if (state)
        {
            _controllerToBounce = null;
        }
    }

    protected override void Start()
    {
        base.Start();
        Events.RegisterEventHandler<CollisionInteractionEvent>(OnCollisionInteraction);
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
        Events.RegisterEventHandler<PlayerControllerAttemptingJumpEvent>(OnPlayerJump);
        Events.RegisterEventHandler<NearbyPlayerControllerAttemptingJumpEvent>(OnNearbyPlayerJump);

        if (_animator == null)
        {
            _animator = HelperFunctions.FindComponentInChildren<Animator>(this);
        }

        // Sorting is deferred until all scenes have loaded; OnDestroy removes this subscription.
        GameConfiguration.OnAllScenesLoaded += SortCollectOnBounce;
    }

    private void OnDestroy()
    {
        GameConfiguration.OnAllScenesLoaded -= SortCollectOnBounce;
    }

    private void SortCollectOnBounce()
    {
        _collectOnBounce.Sort(SortListByDistance);
    }

    /// <summary>
    /// Orders trinkets nearest first by squared distance to the platform's pivot, not to
    /// CenterPosition.
    /// </summary>
    private int SortListByDistance(Trinket a, Trinket b)
    {
        float firstDistanceSqrMagnitude = (a.transform.position - transform.position).sqrMagnitude;
        float secondDistanceSqrMagnitude = (b.transform.position - transform.position).sqrMagnitude;
        return firstDistanceSqrMagnitude.CompareTo(secondDistanceSqrMagnitude);
    }

    /// <summary>
    /// Draws a preview arc from the top surface in 0.1 s steps: 15 steps plus DelayGravity / 0.1
    /// more. Gravity of 9.8 applies only after DelayGravity seconds, and horizontal speed is capped
    /// at _inputCorrectionThreshold; a green square marks the top.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;

        Vector3 lastPos = transform.position + transform.up * Height;
        Vector3 previous = lastPos;
        Vector3 velocity = transform.up.normalized * BounceHeight;

        const float logStep = 0.1f;
        for (int i = 0; i < 15f + DelayGravity*(1/logStep); i++)
        {
            if (i*logStep >= DelayGravity)
            {
                velocity += Vector3.down * 9.8f * logStep;
            }
            float height = velocity.y;
            velocity.y = 0f;
            velocity = Vector3.ClampMagnitude(velocity, _inputCorrectionThreshold);
            velocity.y = height;
            Vector3 shootTo = lastPos + velocity * logStep;
            Gizmos.DrawLine(lastPos, shootTo);
            lastPos = shootTo;
        }
        
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.green;
        Gizmos.DrawWireCube(Vector3.up * Height, new Vector3(1f, 0f, 1f));
    }

    /// <summary>
    /// Prunes destroyed entries before adding; the same trinket added twice stays in the list
    /// twice.
    /// </summary>
    public void SetBounceOnCollectObjects(Trinket collectable)
    {
        _collectOnBounce.RemoveAll(o => o == null);
        _collectOnBounce.Add(collectable);
    }
}
