/*
 * Drives how an NPC looks and sounds from its gameplay state. It listens for target, state,
 * knockback, waiting and bonk events and turns them into Animator triggers and booleans, spawned
 * effects, colour flashes and idle-sound toggling. Start must run before the rest: it finds the
 * Animator, hashes the configured parameter names into the integer IDs the Try* helpers read,
 * caches the head's rest rotation and registers the event handlers. Each LateUpdate then handles
 * the stun-end warning, the player-distance parameter, the walking sound loop, look-at targeting
 * and the knocked-back spin. UpdateAnimSpeed and RotateTowardsTarget are public, for other code to
 * turn movement into animation speed and facing.
 */
using System;
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// Reads gameplay state through the sibling NPCElement; besides its own visuals it only writes this
/// object's rotation and requests a jump on alert.
/// </summary>
public class NPCVisualElement : Element
{
    public const float MaximumHeadRotation = 45f;
    public const float HeadLerpSpeed       = 10f;

    /// <summary>
    /// Seconds of stun remaining below which LateUpdate plays the one-time stun-end warning and
    /// hides the persistent stun effect.
    /// </summary>
    public const float StunEndWarningDuration =  0.5f;
    /// <summary>
    /// The knocked-back spin starts at StartSpinSpeed degrees per second and eases down to
    /// EndSpinSpeed over SpinDecayDuration seconds along a cubic curve; see the spin step at the
    /// end of LateUpdate.
    /// </summary>
    public const float SpinDecayDuration      =  1f;
    public const float EndSpinSpeed           =  180f;
    public const float StartSpinSpeed         =  1080f;
    public const float PointOfInterestLookInterval = 0.5f;

    /// <summary>
    /// Effect names played when the matching configurable field is empty, or played directly where
    /// no field exists for that effect.
    /// </summary>
    public const string DefaultKnockbackImpactEffect   = "Enemy/Mob_Stun_Bounce_Land";
    public const string DefaultDisappearEffect         = "Enemy Death Star Impact";
    public const string DefaultAppearEffect            = "Enemy/EnemyAppear";
    public const string DefaultRunEffect               = "Enemy/EnemyRun";
    public const string DefaultSquishEffect            = "Enemy/Enemy Squish";
    public const string DefaultDeathEffect             = "EnemyDeathGeneric";
    public const string DefaultAlertEffect             = "EnemyAggroGeneric";
    public const string DefaultKickEffect              = "Enemy/Mob_Kick";
    public const string DefaultSpinEffect              = "Enemy/Mob_Spin";
    public const string DefaultPersistentStunEffect    = "Enemy/Mob_Dizzy_Offset";
    public const float ColorFlashDuration              = 0.35f;

    /// <summary>
    /// Compared against the smoothed animation speed in LateUpdate: above it the walking loop
    /// plays, at or below it the loop stops.
    /// </summary>
    public float MinimumSpeedForWalkingLoop = 0.5f;
    public float WalkingLoopFadeInDuration = 0.15f;
    public float WalkingLoopFadeOutDuration = 0.15f;
    public float BodyLerpSpeed = 10.0f;
    /// <summary>
    /// Multiplies the measured world speed in UpdateAnimSpeed; AnimationSpeedLerp scales the
    /// per-second blend factor that smooths toward the result.
    /// </summary>
    public float AnimationSpeedRatio = 1f;
    public float AnimationSpeedLerp = 4f;
    /// <summary>
    /// When true, vertical motion is dropped, so falling or jumping does not speed up the walk
    /// animation.
    /// </summary>
    public bool AnimationSpeedIsHorizontal = true;
    public string AnimationSpeedPropertyName = "Speed";
    public string AnimationDistancePropertyName = "Distance";
    public string AnimationAlertTriggerName = "Alert";
    public string AnimationAttackTriggerName = "Attack";
    public string AnimationSquishTriggerName = "Squish";
    public string AnimationTauntTriggerName = "Taunt";
    public string AnimationReactTriggerName = "React";
    public string AnimationJumpTriggerName = "Jump";
    /// <summary>
    /// Defaults to the same parameter as AnimationReactTriggerName, so unless changed
    /// TriggerSurprise and TriggerReact fire one trigger.
    /// </summary>
    public string AnimationSurpriseTriggerName = "React";
    public string AnimationWobbleTriggerName = "Wobble";
    public string AnimationBonkReactTriggerName = "Bonked";
    public string AnimationStunnedBooleanName = "Stunned";
    public string AnimationSpinningBooleanName = "Spin";
    public string AnimationHasTargetBooleanName = "HasTarget";
    /// <summary>
    /// When true, UpdateAnimSpeed hands the Animator CurrentRootAnimationSpeed instead of the
    /// measured speed.
    /// </summary>
    public bool IsRootAnimation;
    public string WalkingLoop;
    public Transform HeadTransform;
    public Transform ForcedLookTarget;
    public Transform EffectAnchor;
    public Animator Animator;

    public string AnimationDanceTriggerName;
    public string AnimationInteractTriggerName;
    public string AnimationKnockbackTriggerName;
    public string AnimationResetTriggerName;
    public string AnimationKickDeathTriggerName;
    public string AnimationDeathTriggerName;
    public string AnimationHasTargetFloatName;
    public string AnimationIsAliveBooleanName;
    /// <summary>
    /// Fired once by name in Start, right after the parameter IDs are hashed, when not empty.
    /// </summary>
    public string AnimationTriggerToSendOnStart;

    public bool DeathEffectEnabled = true;
    public string SquishEffect;
    public string DeathEffect;
    public string DeathEffectLayer;
    public string DeathEffectLayer2;
    public string SquishDeathBeginEffect;
    public string SquishDeathBeginEffectLayer;
    public string SquishDeathEndEffect;
    public string SquishDeathEndEffectLayer;
    public string KickDeathBeginEffect;
    public string KickDeathBeginEffectLayer;
    public string KickDeathEndEffect;
    public string KickDeathEndEffectLayer;
    public string AlertEffect;
    public string AlertEffect2;
    public string AttackEffect;
    public string StunEffect;
    public string StunEndEffect;
    public string WaitEndEffect;
    public string StunPersistentEffect;
    public string WobbleEffect;
    public string ReactEffect;
    public string ReactEffect2;
    public ConstantlyPlaySoundsWhileInRange IdleSoundController;

    public bool CanSetCurrentSpeed           = true;
    public bool PlaysRunEffect               = true;
    public bool DisableKnockbackVisuals      = false;
    /// <summary>
    /// When false, a death that comes straight out of stun keeps the Stunned animator bool true;
    /// see the end of OnStateChange.
    /// </summary>
    public bool SetStunBoolToFalseOnDeath    = false;

    /// <summary>
    /// Looked up lazily and cached; Start disables this component when no NPCElement is found, so
    /// later code reads it without null checks.
    /// </summary>
    public NPCElement NPC
    {
        get {
            if (_npc == null) {
                _npc = GetComponent<NPCElement>();
            }

            return _npc;
        }
    }

    public Transform TransformOfInterest {
        get;
        private set;
    }

    public float CurrentSpeed {
        get;
        private set;
    }

    /// <summary>
    /// Set by outside code; UpdateAnimSpeed passes it to the Animator instead of the measured speed
    /// when IsRootAnimation is true or CanSetCurrentSpeed is false.
    /// </summary>
    public float CurrentRootAnimationSpeed
    {
        get => _currentRootAnimationSpeed;
        set => _currentRootAnimationSpeed = value;
    }

    /// <summary>
    /// World-space vector from the root to the head, or zero when no head is assigned.
    /// </summary>
    public Vector3 HeadOffset {
        get {
            return (HeadTransform != null) ? (HeadTransform.position - transform.position) : Vector3.zero;
        }
    }

    private float _currentRootAnimationSpeed;

    [SerializeField]
    [Tooltip("If true, anim parameter Distance is updated to match distance to active player Target represented by range 0 (farthest / no target) to 1 (closest) based on Min/Max distance vars")]
    private bool _setTargetPlayerDistanceParam = false;

    [SerializeField]
    [Tooltip("If SetTargetDistanceParam is true, this represents the min distance squared to consider for highest value of 1")]
    private float _minTargetDistanceSqr = 40f;

    [SerializeField]
    [Tooltip("If SetTargetDistanceParam is true, this represents the max distance squared to consider for lowest value of 0")]
    private float _maxTargetDistanceSqr = 70f;

    /// <summary>
    /// Created in Start from WalkingLoop and played or stopped each LateUpdate.
    /// </summary>
    private LoopingEffect         _walkingLoop;
    private NPCElement            _npc;
    /// <summary>
    /// Created on the first SetTrailState(true) and then kept; later calls only toggle its
    /// emission.
    /// </summary>
    private ParticleSystem        _runTrail;
    /// <summary>
    /// The head's local rotation at Start; combined with the parent's current rotation it gives the
    /// rest pose that head turns are limited against.
    /// </summary>
    private Quaternion            _baseHeadRotation;
    /// <summary>
    /// The head's rotation relative to the body at Start, applied after LookRotation so the head
    /// keeps its authored offset while aiming.
    /// </summary>
    private Quaternion            _offsetRotation;
    /// <summary>
    /// Smoothed world rotation of the head, carried between frames by TryLookAt.
    /// </summary>
    private Quaternion            _currentHeadRotation;
    private Vector3               _lastPosition;
    /// <summary>
    /// Smoothed measured speed; LateUpdate compares it against MinimumSpeedForWalkingLoop.
    /// </summary>
    private float                 _currentAnimationSpeed;
    private float                 _targetAnimationSpeed;
    private FlashColorController  _flashController;
    /// <summary>
    /// Created on the first stun, parented to this object and reused by later stuns until an
    /// auto-destruct component takes it over.
    /// </summary>
    private GameObject            _persistentStunEffect;
    /// <summary>
    /// Hashed Animator parameter IDs filled in Start; they stay 0 when no Animator is found, and
    /// the Try* helpers skip an ID of 0.
    /// </summary>
    private int                   _animationSpeedPropertyID;
    private int                   _animationDistancePropertyID;
    private int                   _animationAlertTriggerID;
    private int                   _animationAttackTriggerID;
    private int                   _animationSquishTriggerID;
    private int                   _animationTauntTriggerID;
    private int                   _animationReactTriggerID;
    private int                   _animationJumpTriggerID;
    private int                   _animationDanceTriggerID;
    private int                   _animationInteractTriggerID;
    private int                   _animationKnockbackTriggerID;
    private int                   _animationSurpriseTriggerID;
    private int                   _animationWobbleTriggerID;
    private int                   _animationResetTriggerID;
    private int                   _animationKickDeathTriggerID;
    private int                   _animationDeathTriggerID;
    private int                   _animationBonkReactTriggerID;
    private int                   _animationStunnedBooleanID;
    private int                   _animationSpinningBooleanID;
    private int                   _animationHasTargetBooleanID;
    private int                   _animationHasTargetFloatID;
    private int                   _animationIsAliveBooleanID;
    private LookAtTarget          _lookAtTarget;
    /// <summary>
    /// Time.time of the current spin's first frame; _isSpinning makes sure it is taken only on that
    /// frame.
    /// </summary>
    private float                 _spinBeginTime;
    private bool                  _isSpinning;
    /// <summary>
    /// Latch so the stun-end warning plays once per stun; cleared while enough stun time remains.
    /// </summary>
    private bool                  _didStunEndWarning;

    /// <summary>
    /// Effects attach to the configured anchor, or to this object's transform when none is set.
    /// </summary>
    private Transform GetEffectAnchor()
    {
        return (EffectAnchor != null) ? EffectAnchor : transform;
    }

    /// <summary>
    /// Reuses a FlashColorController already on the object; only a newly added one is given the
    /// damage colour property and instant-on, so an existing one keeps its own settings.
    /// </summary>
    private void EnsureFlashController()
    {
        if (_flashController == null) {
            _flashController = gameObject.GetComponent<FlashColorController>();

            if (_flashController == null) {
                _flashController = gameObject.AddComponent<FlashColorController>();
                _flashController.FlashColorProperty = "_DamageColor";
                _flashController.InstantOn = true;
            }
        }
    }

    public void FlashColor(Color color)
    {
        EnsureFlashController();
        _flashController.FlashColor(color);
    }

    public void FlashColor()
    {
        EnsureFlashController();
        _flashController.FlashColor();
    }

    /// <summary>
    /// With lerp, the parameter is damped toward speed using lerpSpeed as the damp time, and
    /// nothing changes, not even CurrentSpeed, when the ID or Animator is missing. Without lerp,
    /// CurrentSpeed is updated in every case, the Animator only when available, and lerpSpeed is
    /// ignored.
    /// </summary>
    public void SetCurrentSpeed(float speed, bool lerp = false, float lerpSpeed = 0.35f)
    {
        if (lerp) {
            if (_animationSpeedPropertyID == 0) {
                return;
            }

            if (Animator == null) {
                return;
            }

            CurrentSpeed = speed;
            Animator.SetFloat(_animationSpeedPropertyID, speed, lerpSpeed, Time.deltaTime);
        } else {
            CurrentSpeed = speed;
            TrySetFloat(_animationSpeedPropertyID, speed);
        }
    }

    /// <summary>
    /// Plays targetEffect when set, otherwise defaultEffect when set, and returns the spawned
    /// object, or null when both are empty.
    /// </summary>
    private GameObject PlayEffectWithFallback(string targetEffect, string defaultEffect)
    {
        if (!string.IsNullOrEmpty(targetEffect)) {
            return EffectUtil.PlayEffect(GetEffectAnchor(), targetEffect);
        }

        if (!string.IsNullOrEmpty(defaultEffect)) {
            return EffectUtil.PlayEffect(GetEffectAnchor(), defaultEffect);
        }

        return null;
    }

    /// <summary>
    /// The three Try* helpers skip ID 0 and a missing or destroyed Animator, so callers may use
    /// them before Start or on NPCs without an Animator.
    /// </summary>
    private void TrySetTrigger(int triggerID)
    {
        if (triggerID == 0) {
            return;
        }

        if (Animator) {
            Animator.SetTrigger(triggerID);
        }
    }

    private void TrySetBool(int id, bool state)
    {
        if (id == 0) {
            return;
        }

        if (Animator) {
            Animator.SetBool(id, state);
        }
    }

    private void TrySetFloat(int id, float value)
    {
        if (id == 0) {
            return;
        }

        if (Animator) {
            Animator.SetFloat(id, value);
        }
    }

    /// <summary>
    /// Unlike the Try* helpers, these take a raw parameter name, which the Animator hashes on each
    /// call; an empty name is ignored.
    /// </summary>
    public void TriggerAnim(string triggerName)
    {
        if (string.IsNullOrEmpty(triggerName)) {
            return;
        }

        if (Animator) {
            Animator.SetTrigger(triggerName);
        }
    }

    public void ResetTrigger(string triggerName)
    {
        if (string.IsNullOrEmpty(triggerName)) {
            return;
        }

        if (Animator) {
            Animator.ResetTrigger(triggerName);
        }
    }

    /// <summary>
    /// The first alert effect falls back to the default; the second plays only when configured.
    /// </summary>
    public void TriggerAlert()
    {
        TrySetTrigger(_animationAlertTriggerID);
        PlayEffectWithFallback(AlertEffect, DefaultAlertEffect);
        PlayEffectWithFallback(AlertEffect2, null);
    }

    public void TriggerAttack()
    {
        TrySetTrigger(_animationAttackTriggerID);
        PlayEffectWithFallback(AttackEffect, null);
    }

    public void TriggerReset()
    {
        TrySetTrigger(_animationResetTriggerID);
    }

    /// <summary>
    /// With no enabled Animator a tween flattens the object to a scale of 1.25 by 0.15 by 1.25 over
    /// 0.15 seconds with a sine-out ease.
    /// </summary>
    public void TriggerSquish()
    {
        if (Animator != null && Animator.enabled) {
            TrySetTrigger(_animationSquishTriggerID);
        } else {
            Go.to(transform, 0.15f,
                new GoTweenConfig()
                    .scale(new Vector3(1.25f, 0.15f, 1.25f), false)
                    .setEaseType(GoEaseType.SineOut));
        }
    }

    public void TriggerTaunt()
    {
        TrySetTrigger(_animationTauntTriggerID);
    }

    public void TriggerReact()
    {
        TrySetTrigger(_animationReactTriggerID);
        EffectUtil.PlayEffect(GetEffectAnchor(), ReactEffect);
        EffectUtil.PlayEffect(GetEffectAnchor(), ReactEffect2);
    }

    public void TriggerDance()
    {
        TrySetTrigger(_animationDanceTriggerID);
    }

    public void TriggerJump()
    {
        TrySetTrigger(_animationJumpTriggerID);
    }

    public void TriggerInteract()
    {
        TrySetTrigger(_animationInteractTriggerID);
    }

    public void TriggerKnockback()
    {
        TrySetTrigger(_animationKnockbackTriggerID);
    }

    public void TriggerSurprise()
    {
        TrySetTrigger(_animationSurpriseTriggerID);
    }

    public void TriggerWobble()
    {
        TrySetTrigger(_animationWobbleTriggerID);
        EffectUtil.PlayEffect(GetEffectAnchor(), WobbleEffect);
    }

    public void SetSpinning(bool state)
    {
        TrySetBool(_animationSpinningBooleanID, state);
    }

    /// <summary>
    /// Turning on spawns the run effect once and keeps its ParticleSystem; emission then follows
    /// state, and stays off whenever PlaysRunEffect is false.
    /// </summary>
    public void SetTrailState(bool state)
    {
        if (PlaysRunEffect && state && _runTrail == null) {
            var effect = EffectUtil.PlayEffect(GetEffectAnchor(), DefaultRunEffect);

            if (effect != null) {
                _runTrail = effect.GetComponent<ParticleSystem>();
            }
        }

        if (_runTrail != null) {
            _runTrail.enableEmission = state && PlaysRunEffect;
        }
    }

    /// <summary>
    /// Gaining a target plays the alert, jumps if configured and mutes the idle sounds; losing it
    /// plays surprise and re-enables them. Both target parameters are then set to match: bool true
    /// and float 1 when a target exists, false and 0 when not.
    /// </summary>
    private void OnTargetChange(NPCTargetChangedEvent e)
    {
        if (NPC.Target != null) {
            TriggerAlert();

            // Comparing with LastJumpFrame keeps a jump already made this frame from being
            // repeated.
            if (NPC.JumpsOnAlert && Time.frameCount != NPC.LastJumpFrame) {
                NPC.Jump(1f);
            }
         
            if (IdleSoundController != null)
            {
                IdleSoundController.enabled = false;
            }
        } 
        else {
            TriggerSurprise();

            if (IdleSoundController != null)
            {
                IdleSoundController.enabled = true;
            }
        }

        TrySetBool(_animationHasTargetBooleanID, NPC.Target != null);

        TrySetFloat(_animationHasTargetFloatID, NPC.Target != null ? 1 : 0);
    }

    private void OnFinishedWaiting(NPCFinishedWaitingEvent e)
    {
        EffectUtil.PlayEffect(GetEffectAnchor(), WaitEndEffect);
    }

    /// <summary>
    /// Hides rather than destroys the persistent stun effect, so LateUpdate or a later stun can
    /// show it again, then plays the stun-end effect.
    /// </summary>
    private void PlayStunEndWarning()
    {
        if (_persistentStunEffect != null) {
            _persistentStunEffect.SetActive(false);
        }

        EffectUtil.PlayEffect(GetEffectAnchor(), StunEndEffect);
    }

    /// <summary>
    /// The branches are exclusive and tested in order: Dying, Dead with death effects enabled,
    /// Stunned, then leaving stun. A Dead state with DeathEffectEnabled false therefore falls
    /// through to the later tests. The Stunned and IsAlive animator bools are refreshed after every
    /// change.
    /// </summary>
    private void OnStateChange(NPCStateChangedEvent e)
    {
        if (NPC.State == NPCState.Dying) {
            switch (NPC.DeathType) {
                case DeathType.Squished: {
                    PlayEffectWithFallback(SquishEffect, DefaultSquishEffect);
                    var anchor = GetEffectAnchor();
                    // The squish-begin effects keep the anchor's height but take the killer's x
                    // and z, e.g. anchor (2, 1, 5) and killer (3, 4, 6) give (3, 1, 6).
                    var position = anchor.position;

                    if (NPC.Killer != null) {
                        var killerPos = NPC.Killer.transform.position;
                        position.x = killerPos.x;
                        position.z = killerPos.z;
                    }

                    EffectUtil.PlayEffectAt(anchor, SquishDeathBeginEffect, position);
                    EffectUtil.PlayEffectAt(anchor, SquishDeathBeginEffectLayer, position);
                    TriggerSquish();
                } break;

                case DeathType.Kicked: {
                    EffectUtil.PlayEffect(GetEffectAnchor(), KickDeathBeginEffect);
                    EffectUtil.PlayEffect(GetEffectAnchor(), KickDeathBeginEffectLayer);
                    TrySetTrigger(_animationKickDeathTriggerID);
                } break;

                default: {
                    TrySetTrigger(_animationDeathTriggerID);
                } break;
            }

            // Dark red flash for every death type.
            FlashColor(new Color(0.5f, 0f, 0f));
        }

        else if (NPC.State == NPCState.Dead && DeathEffectEnabled) {
            // Death-type end effects play first, then the two optional layers, then the main death
            // effect with its fallback.
            switch (NPC.DeathType) {
                case DeathType.Squished: {
                    EffectUtil.PlayEffect(GetEffectAnchor(), SquishDeathEndEffect);
                    EffectUtil.PlayEffect(GetEffectAnchor(), SquishDeathEndEffectLayer);
                } break;

                case DeathType.Kicked: {
                    EffectUtil.PlayEffect(GetEffectAnchor(), KickDeathEndEffect);
                    EffectUtil.PlayEffect(GetEffectAnchor(), KickDeathEndEffectLayer);
                } break;
            }

            PlayEffectWithFallback(DeathEffectLayer, null);
            PlayEffectWithFallback(DeathEffectLayer2, null);

            var effect = PlayEffectWithFallback(DeathEffect, DefaultDeathEffect);

            if (effect != null) {
                // The death sound's pitch rises by 0.25 per combo step, e.g. a combo of 3 adds
                // 0.75 to its PitchShift.
                var playSound = effect.GetComponent<PlaySoundOnStart>();

                if (playSound != null) {
                    playSound.PitchShift += NPC.Combo * 0.25f;
                }
            }
        }

        else if (NPC.State == NPCState.Stunned) {
            // The persistent stun effect is created only once and reused on later stuns while the
            // reference is kept.
            if (_persistentStunEffect == null) {
                _persistentStunEffect = PlayEffectWithFallback(StunPersistentEffect, DefaultPersistentStunEffect);

                if (_persistentStunEffect != null) {
                    // Parenting keeps the effect with the NPC; resetting position and local
                    // rotation centres it on the root whatever the anchor is.
                    _persistentStunEffect.transform.parent = transform;
                    _persistentStunEffect.transform.position = transform.position;
                    _persistentStunEffect.transform.localRotation = Quaternion.identity;
                }
            }

            if (_persistentStunEffect != null) {
                _persistentStunEffect.SetActive(true);
            }

            // Zeroes the speed at once; the lerp argument is false, so the third value has no
            // effect.
            if (CanSetCurrentSpeed) {
                SetCurrentSpeed(0f, false, ColorFlashDuration);
            }

            EffectUtil.PlayEffect(GetEffectAnchor(), StunEffect);

            if (NPC.SpinsWhenStunned) {
                var effect = EffectUtil.PlayEffect(GetEffectAnchor(), DefaultSpinEffect);

                if (effect != null) {
                    var particle = effect.GetComponent<ParticleSystem>();
                    if (particle != null) {
                        // Scales the spin particles by the object's z scale so larger NPCs get
                        // larger particles.
                        particle.startSize *= transform.localScale.z;
                    }
                }
            }

            FlashColor(Color.grey);
        }

        else if (NPC.PreviousState == NPCState.Stunned) {
            // Reached only when leaving stun for a state the branches above did not handle.
            if (_persistentStunEffect != null) {
                _persistentStunEffect.SetActive(false);
                
                // With an auto-destruct component the effect is told to finish and the reference
                // is dropped, so the next stun creates a new one; without it the hidden effect is
                // kept for reuse.
                var autoDestruct = _persistentStunEffect.GetComponent<CFX_AutoDestructShuriken>();
                if (autoDestruct != null) {
                    autoDestruct.NotifyDone();
                    _persistentStunEffect = null;
                }
            }

            TriggerTaunt();
            SetSpinning(false);
        }

        // Stunned but knocked back reads as not stunned, so the spin can show instead. A death
        // straight out of stun keeps the bool true unless SetStunBoolToFalseOnDeath is set, e.g.
        // Stunned to Dying with IsAlive false gives true.
        var isStunned = NPC.State == NPCState.Stunned && !NPC.KnockedBack;
        if (!isStunned && !SetStunBoolToFalseOnDeath && NPC.PreviousState == NPCState.Stunned && !NPC.IsAlive) {
            isStunned = true;
        }

        TrySetBool(_animationStunnedBooleanID, isStunned);
        TrySetBool(_animationIsAliveBooleanID, NPC.IsAlive);
    }

    /// <summary>
    /// The impact effect plays only while stunned and when knockback visuals are on, but the
    /// Stunned bool is refreshed to the current state in either case.
    /// </summary>
    private void OnKnockbackImpact(NPCKnockbackImpactEvent e)
    {
        if (NPC.State == NPCState.Stunned && !DisableKnockbackVisuals) {
            EffectUtil.PlayEffect(GetEffectAnchor(), DefaultKnockbackImpactEffect);
        }

        TrySetBool(_animationStunnedBooleanID, NPC.State == NPCState.Stunned);
    }

    private void OnBonkInteraction(BonkInteractionEvent e)
    {
        TrySetTrigger(_animationBonkReactTriggerID);
    }

    /// <summary>
    /// Aims the head at target and returns true only when the direction lies within
    /// MaximumHeadRotation of the rest pose. When it is outside and lookAsCloseAsYouCan is set, the
    /// goal is first rotated from the rest pose toward the target by at most that angle. When the
    /// head moves, it is smoothed toward the goal at HeadLerpSpeed and then clamped again to the
    /// limit, so smoothing cannot carry it past 45 degrees.
    /// </summary>
    private bool TryLookAt(Vector3 target, bool lookAsCloseAsYouCan)
    {
        if (HeadTransform != null && HeadTransform.parent != null) {
            var currentRotation = Quaternion.LookRotation(target - HeadTransform.position, NPC.UpVector) * _offsetRotation;
            bool atMaxRange = false;

            // A target 30 degrees off the rest pose sets the flag; one 60 degrees off leaves it
            // false and turns the head only with lookAsCloseAsYouCan.
            if (Quaternion.Angle(currentRotation, HeadTransform.parent.rotation * _baseHeadRotation) < MaximumHeadRotation) {
                atMaxRange = true;
            }

            else if (lookAsCloseAsYouCan) {
                currentRotation = Quaternion.RotateTowards(HeadTransform.parent.rotation * _baseHeadRotation, currentRotation, MaximumHeadRotation);
            }

            if (atMaxRange || lookAsCloseAsYouCan) {
                _currentHeadRotation = Quaternion.Lerp(_currentHeadRotation, currentRotation, HeadLerpSpeed * Time.deltaTime);
                _currentHeadRotation = Quaternion.RotateTowards(HeadTransform.parent.rotation * _baseHeadRotation, _currentHeadRotation, MaximumHeadRotation);
                HeadTransform.rotation = _currentHeadRotation;
            }

            return atMaxRange;
        }

        return false;
    }

    /// <summary>
    /// Aims at a point one unit ahead along the rest pose with lookAsCloseAsYouCan set, so the head
    /// eases back to rest.
    /// </summary>
    private bool TryLookAtDefault()
    {
        if (HeadTransform != null && HeadTransform.parent != null) {
            var target = HeadTransform.position + HeadTransform.parent.rotation * _baseHeadRotation * Vector3.forward;
            return TryLookAt(target, true);
        }

        return false;
    }

    /// <summary>
    /// Accepts only camera, player and enemy points, and rejects any point that belongs to this
    /// NPC.
    /// </summary>
    private bool PointOfInterestFilter(PointOfInterest p)
    {
        if (p.Type != PointOfInterestType.Camera && p.Type != PointOfInterestType.Player && p.Type != PointOfInterestType.Enemy) {
            return false;
        }

        var otherNPC = p.FindComponentUpwards<NPCElement>();
        if (otherNPC != null && otherNPC == NPC) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs on the repeating schedule set in Start; outside visual range it does nothing, so
    /// TransformOfInterest keeps its last value.
    /// </summary>
    private void FindPointOfInterest()
    {
        if (NPC.InVisualSimulationRange) {
            // Searches from one unit ahead of the NPC along its facing.
            var p = PointOfInterest.CalculateNearest(transform.position + transform.forward, transform.forward, HeadLerpSpeed, false, PointOfInterestFilter, null);

            if (p != null) {
                TransformOfInterest = p.transform;
            }

            else {
                TransformOfInterest = null;
            }

            // With no matching point, the main camera becomes the point of interest.
            if (TransformOfInterest == null && Camera.main != null) {
                TransformOfInterest = Camera.main.transform;
            }
        }
    }

    private void Start()
    {
        // Without an NPCElement every other method would fail on NPC, so the component is switched
        // off and nothing is registered.
        if (NPC == null) {
            enabled = false;
            return;
        }

        _walkingLoop = LoopingEffect.Create(WalkingLoop, transform);
        // Points of interest are refreshed on a repeating delay rather than every frame.
        DelayedWork.AddRepeated(new DelayedWorkAction(this, FindPointOfInterest, null), 200);

        _lookAtTarget = GetComponent<LookAtTarget>();

        if (HeadTransform != null) {
            _currentHeadRotation = HeadTransform.rotation;
            _baseHeadRotation = HeadTransform.localRotation;
            // Captured once from the starting pose, so later body turns do not change the head's
            // offset.
            _offsetRotation = Quaternion.Inverse(NPC.transform.rotation) * HeadTransform.rotation;
        } else {
            _currentHeadRotation = _baseHeadRotation = Quaternion.identity;
        }

        _lastPosition = transform.position;

        // Falls back to the first Animator in the children when none is assigned.
        if (Animator == null) {
            Animator = GetComponentInChildren<Animator>();
        }

        if (Animator != null) {
            _animationSpeedPropertyID = Animator.StringToHash(AnimationSpeedPropertyName);
            _animationDistancePropertyID = Animator.StringToHash(AnimationDistancePropertyName);
            _animationAlertTriggerID = Animator.StringToHash(AnimationAlertTriggerName);
            _animationAttackTriggerID = Animator.StringToHash(AnimationAttackTriggerName);
            _animationSquishTriggerID = Animator.StringToHash(AnimationSquishTriggerName);
            _animationTauntTriggerID = Animator.StringToHash(AnimationTauntTriggerName);
            _animationReactTriggerID = Animator.StringToHash(AnimationReactTriggerName);
            _animationJumpTriggerID = Animator.StringToHash(AnimationJumpTriggerName);
            _animationDanceTriggerID = Animator.StringToHash(AnimationDanceTriggerName);
            _animationInteractTriggerID = Animator.StringToHash(AnimationInteractTriggerName);
            _animationKnockbackTriggerID = Animator.StringToHash(AnimationKnockbackTriggerName);
            _animationSurpriseTriggerID = Animator.StringToHash(AnimationSurpriseTriggerName);
            _animationWobbleTriggerID = Animator.StringToHash(AnimationWobbleTriggerName);
            _animationResetTriggerID = Animator.StringToHash(AnimationResetTriggerName);
            _animationKickDeathTriggerID = Animator.StringToHash(AnimationKickDeathTriggerName);
            _animationDeathTriggerID = Animator.StringToHash(AnimationDeathTriggerName);
            _animationBonkReactTriggerID = Animator.StringToHash(AnimationBonkReactTriggerName);
            _animationStunnedBooleanID = Animator.StringToHash(AnimationStunnedBooleanName);
            _animationSpinningBooleanID = Animator.StringToHash(AnimationSpinningBooleanName);
            _animationHasTargetBooleanID = Animator.StringToHash(AnimationHasTargetBooleanName);
            _animationHasTargetFloatID = Animator.StringToHash(AnimationHasTargetFloatName);
            _animationIsAliveBooleanID = Animator.StringToHash(AnimationIsAliveBooleanName);

            if (!string.IsNullOrEmpty(AnimationTriggerToSendOnStart)) {
                Animator.SetTrigger(AnimationTriggerToSendOnStart);
            }

            // Syncs the alive bool at once instead of waiting for the first state change.
            TrySetBool(_animationIsAliveBooleanID, NPC.IsAlive);
        }

        // Handlers are registered last, after the IDs and head data they use are ready.
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChange);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
        Events.RegisterEventHandler<NPCKnockbackImpactEvent>(OnKnockbackImpact);
        Events.RegisterEventHandler<NPCFinishedWaitingEvent>(OnFinishedWaiting);
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
    }

    /// <summary>
    /// On the first disable, adds a primed PlayEffectOnEnable with the appear effect so re-enabling
    /// the NPC plays it; an existing component is left unchanged.
    /// </summary>
    private void OnDisable()
    {
        var onEnable = GetComponent<PlayEffectOnEnable>();

        if (onEnable == null) {
            onEnable = gameObject.AddComponent<PlayEffectOnEnable>();
            onEnable.Effect = DefaultAppearEffect;
            onEnable.Primed = true;
        }
    }

    /// <summary>
    /// Blends this object's rotation toward facing target by lerpSpeed times the frame time. With
    /// flat, both points are moved to height 0 so the turn ignores height differences; target is a
    /// struct copy, so the caller's vector is unchanged.
    /// </summary>
    public void RotateTowardsTarget(Vector3 target, float lerpSpeed, bool flat)
    {
        var currentPosition = transform.position;
        var currentRotation = transform.rotation;

        if (flat) {
            currentPosition.y = target.y = 0f;
        }

        // Skipped when the points coincide, since LookRotation needs a nonzero direction.
        if (target != currentPosition) {
            currentRotation = Quaternion.Lerp(currentRotation, Quaternion.LookRotation(target - currentPosition, NPC.UpVector), lerpSpeed * Time.deltaTime);
        }

        transform.rotation = currentRotation;
    }

    /// <summary>
    /// Turns toward the NPC's current waypoint.
    /// </summary>
    public void RotateTowardsTarget(float lerpSpeed, bool flat)
    {
        RotateTowardsTarget(NPC.Waypoint, lerpSpeed, flat);
    }

    /// <summary>
    /// Measures velocity from the position change since the last call, smooths it and sends it to
    /// the Animator. E.g. moving 0.1 units in 0.02 seconds gives 5 units per second; with ratio 1
    /// and AnimationSpeedLerp 4 the blend factor is 0.08, so a current speed of 0 becomes 0.4.
    /// </summary>
    public void UpdateAnimSpeed()
    {
        var position = transform.position;
        var distanceDelta = position - _lastPosition;
        var speed = distanceDelta / Time.deltaTime;

        if (AnimationSpeedIsHorizontal) {
            speed.y = 0f;
        }

        // Stored before any early exit, so the next call measures only one frame's movement.
        _lastPosition = position;

        _targetAnimationSpeed = speed.magnitude * AnimationSpeedRatio;
        _currentAnimationSpeed = Mathf.Lerp(_currentAnimationSpeed, _targetAnimationSpeed, AnimationSpeedLerp * Time.deltaTime);

        // The measured speed is sent only when allowed and not root-driven; otherwise the
        // externally set root speed is sent.
        if (CanSetCurrentSpeed && !IsRootAnimation) {
            SetCurrentSpeed(_currentAnimationSpeed, false, ColorFlashDuration);
        }
        else {
            SetCurrentSpeed(_currentRootAnimationSpeed, false, ColorFlashDuration);
        }
    }

    /// <summary>
    /// Runs after movement so visuals reflect this frame's final state.
    /// </summary>
    private void LateUpdate()
    {
        // Nothing is updated while delta time is zero or negative, e.g. while paused.
        if (Time.deltaTime <= 0f) {
            return;
        }

        if (NPC.State == NPCState.Stunned) {
            // Below the warning window the warning plays once; while more time remains the latch
            // re-arms and the persistent effect is shown again, covering a stun that is extended.
            if (NPC.StunRemaining < StunEndWarningDuration) {
                if (!_didStunEndWarning) {
                    _didStunEndWarning = true;
                    PlayStunEndWarning();
                }
            } else {
                _didStunEndWarning = false;

                if (_persistentStunEffect != null) {
                    _persistentStunEffect.SetActive(true);
                }
            }
        }

        if (_setTargetPlayerDistanceParam) {
            float distParam = 0;

            if (NPC.Target != null && NPC.Target.GetComponent<PlayerController>() != null) {
                var distSqr = (NPC.Target.transform.position - transform.position).sqrMagnitude;
                // Maps squared distance into 1 at the minimum down to 0 at the maximum. With 40
                // and 70, a squared distance of 55 becomes 15 after clamping and subtracting,
                // 15/30 = 0.5, so the parameter is 0.5; 30 gives 1 and 100 gives 0.
                distSqr = Mathf.Clamp(distSqr, _minTargetDistanceSqr, _maxTargetDistanceSqr) - _minTargetDistanceSqr;
                distParam = 1f - (distSqr / (_maxTargetDistanceSqr - _minTargetDistanceSqr));
            }

            Animator.SetFloat(_animationDistancePropertyID, distParam);
        }

        // Out of visual range only the walking loop is stopped; look-at and spin are left as they
        // were.
        if (NPC == null || !NPC.InVisualSimulationRange) {
            _walkingLoop.Stop(0f);
        }

        else if (NPC.ShouldSimulate) {
            if (_currentAnimationSpeed > MinimumSpeedForWalkingLoop) {
                _walkingLoop.Play();
            }
            else {
                _walkingLoop.Stop(0f);
            }

            if (_lookAtTarget != null) {
                if (ForcedLookTarget != null) {
                    _lookAtTarget.LookTarget = ForcedLookTarget;
                }

                // The final look target is the player's head when the target is the player and a
                // head exists, else the target's transform, else the point of interest.
                if (NPC.Target != null) {
                    _lookAtTarget.LookTarget = NPC.Target.transform;

                    if (NPC.Target.GetComponent<Playful.SuperLucky.Gameplay.Player.PlayerController>() != null 
                        && Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.HeadTransform != null) 
                    {
                        _lookAtTarget.LookTarget = Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.HeadTransform;
                    }
                } else {
                    _lookAtTarget.LookTarget = TransformOfInterest;
                }
            }
        }

        else {
            // When in range but not simulating, the head stops looking, the walking loop stops
            // and, for spinning NPCs, the knocked-back spin runs unless the player is holding this
            // object.
            if (_lookAtTarget != null) {
                _lookAtTarget.LookTarget = null;
            }

            if (NPC.SpinsWhenStunned) {
                var scale = NPC.State == NPCState.Stunned && NPC.KnockedBack && !PlayerController.IsHolding(transform);

                if (scale && !_isSpinning) {
                    _spinBeginTime = Time.time;
                }

                if (scale) {
                    _isSpinning = true;
                    // t falls from 1 to 0 over SpinDecayDuration and is cubed, e.g. 0.5 seconds in
                    // gives t = 0.125 and 180 + 0.125 × 900 = 292.5 degrees per second; from one
                    // second on it stays at 180.
                    var t = 1f - Mathf.Min(SpinDecayDuration, Time.time - _spinBeginTime);
                    t *= t * t;
                    transform.rotation *= Quaternion.AngleAxis(Mathf.Lerp(EndSpinSpeed, StartSpinSpeed, t) * Time.deltaTime, Vector3.up);
                } else {
                    _isSpinning = false;
                }

                SetSpinning(_isSpinning);
            }

            _walkingLoop.Stop(0f);
        }
    }
}
