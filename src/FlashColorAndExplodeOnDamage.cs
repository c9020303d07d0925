/*
 * A fuse-style explosive. Gameplay events or shared triggers prime it with a slow or fast
 * countdown, during which it flashes faster and faster and may swell before Explode runs. Explode
 * frees kinematic child rigidbodies as timed debris, damages and pushes everything in range, plays
 * effects and sends OutboundExplosionTrigger. It then kills the NPC on this object, or destroys
 * the object if there is none. The state shared across methods is _primed, _exploded and
 * _explodeTime: one ExplodeRoutine coroutine runs the countdown, and Update reads the same clock
 * to start the swell.
 */
using Playful.Events;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.Unity.Events;
using UnityEngine;
using System.Collections;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Effects;

public class FlashColorAndExplodeOnDamage : Element
{
	/// <summary>
	/// _primed is true while a countdown runs and after the explosion; _exploded is set once and
	/// then blocks every further prime or explosion.
	/// </summary>
	private bool _primed, _exploded;
	private GoTween _scaleTween;
	/// <summary>
	/// The absolute Time.time at which the countdown ends; ResetDuration can move it while
	/// ExplodeRoutine is running.
	/// </summary>
	private float _explodeTime;

	public FlashColorController FlashController;
	[SharedTrigger(VisualLinkType.Trigger, false)] public string SlowPrimeTrigger;
	[SharedTrigger(VisualLinkType.Trigger, false)] public string FastPrimeTrigger;
	[SharedTrigger(VisualLinkType.Trigger, true)] public string OutboundExplosionTrigger;
	public float SlowPrimeDuration = 2;
	public float FastPrimeDuration = 0.5f;
	public float FlashDurationRatio = 0.75f;
	public float MinimumFlashInterval = 0.2f;
	public float DebrisLifeTime = 4;
	public string ExplosionEffect = "GenericExplosion";
	public EffectData ExplosionEffectAsset;
	public float DamageRadius = 3;
	public DamageType DamageType = DamageType.Default;
	public float Force = 8;
	public float ForceRadius = 8;
	public float UpwardsModifier = 0;
	public float SplitPieceRotationalVelocity = 180;
	public bool DamagePlayer = true;
	public bool SlowTime = true;
	public float SlowTimeScale = 0.25f;
	public float SlowTimeDuration = 1.5f;
	public bool TriggerOnGroundContact;
	public bool TriggerOnDamage = true;
	public bool TriggerOnContact = true;
	public bool TriggerOnAlert = true;
	public bool TriggerOnKnockbackHit = true;
    public bool TriggerOnDeathBegin = true;
    public bool TriggerOnBallHit = true;
    public bool TriggerInstantOnContact;
    public bool PrimeSlowOnStart;
    public bool PrimeFastOnStart;
    public bool ScaleBeforeExplosion;
    public float ScaleDurationBeforeExplosion = 0.35f;
    public bool WaitUntilScaleForFlash;
    public bool ScaleOutDebrisObjects = true;
    public float ExplodedScale = 1.5f;

	/// <summary>
	/// Gives 0 when not primed, and a negative value once the deadline has passed but the coroutine
	/// has not yet noticed.
	/// </summary>
	private float TimeRemaining
	{
		get
		{
			if (_primed)
			{
				return _explodeTime - Time.time;
			}

			return 0;
		}
	}

	#region public
    public void PrimeForDuration(float duration)
    {
		if (_exploded)
			return;

        // Return early if the new time is longer than the remaining time
        if (_primed && duration > TimeRemaining)
            return;
        
		_primed = true;

        // Stopping the old routine keeps a single countdown. For example, a slow 2 s prime with
        // 1.5 s left, followed by a fast 0.5 s prime, restarts the countdown at 0.5 s, while a new
        // 2 s prime would be ignored.
        StopAllCoroutines();
        StartCoroutine(ExplodeRoutine(duration));
    }

    public void Diffuse()
    {
        if (!_primed)
            return;

        _primed = false;

        StopAllCoroutines();
    }
    #endregion

    #region eventhandlers
    private void OnSlowPrimeTrigger()
    {
        PrimeForDuration(SlowPrimeDuration);
    }

    private void OnFastPrimeTrigger()
    {
		PrimeForDuration(FastPrimeDuration);
    }
    #endregion

    #region monobehaviour
    void Update()
	{
		if(!_primed)
		{
			return;
		}

        if (!ScaleBeforeExplosion)
            return;

        if (_scaleTween != null)
            return;

        // The swell starts once the countdown enters its final ScaleDurationBeforeExplosion
        // seconds and tweens over exactly the time left, so full scale lands on the explosion;
        // because _scaleTween is then set, only one swell tween is ever started.
        if (TimeRemaining > ScaleDurationBeforeExplosion)
            return;

        _scaleTween = Go.to(transform, TimeRemaining, new GoTweenConfig().scale(transform.localScale * ExplodedScale).setEaseType(GoEaseType.SineIn));

        if (FlashController != null)
            FlashController.FlashColor();
	}

    void OnDisable()
    {
        if (_scaleTween != null)
        {
            Go.removeTween(_scaleTween);
            _scaleTween = null;
        }
    }

	void OnNPCKnockbackHit(NPCKnockbackImpactEvent e)
	{
		if(!TriggerOnKnockbackHit)
		{
			return;
		}

		OnFastPrimeTrigger();
	}

	void OnNPCTargetChanged(NPCTargetChangedEvent e)
	{
		if(!TriggerOnAlert)
		{
			return;
		}

		if(e.NPC.Target != null)
		{
			OnSlowPrimeTrigger();
		}
	}

	void OnDamage(DamageInteractionEvent e)
	{
		if(!TriggerOnDamage)
		{
			return;
		}

		OnFastPrimeTrigger();
    }

	void OnPlayerCollision(PlayerCollisionEvent e)
	{
        // Instant contact skips the fuse entirely and takes precedence over TriggerOnContact.
        if (TriggerInstantOnContact)
        {
            Explode();
            return;
        }

		if(!TriggerOnContact)
		{
			return;
		}

		OnFastPrimeTrigger();
	}

    void OnNPCStateChanged(NPCStateChangedEvent e)
    {
        if (!TriggerOnDeathBegin)
            return;

        if (e.NPC.State != NPCState.Dying)
            return;

        OnFastPrimeTrigger();
    }

    void OnBallHit(BallHitEvent e)
    {
        if (!TriggerOnBallHit)
            return;

        OnFastPrimeTrigger();
    }

	void OnCollisionEnter()
	{
		if (!TriggerOnGroundContact)
		{
			return;
		}

		OnFastPrimeTrigger();
	}
    #endregion

    #region public
    public void Explode()
	{
		if (_exploded)
			return;

		// Setting both flags first makes any repeat call, from the countdown or from contact,
		// return at once.
		_primed = _exploded = true;

		// Seperate into dismembered pieces if we are a group of debris (ex. door)
		foreach (Rigidbody rigidbody in GetComponentsInChildren<Rigidbody>())
		{
			// Only kinematic children are treated as attached pieces: each one is unparented, made
			// physical, spun in a random direction at SplitPieceRotationalVelocity and given a
			// SelfDestruct that removes it after DebrisLifeTime seconds.
			if (rigidbody.isKinematic)
			{
				rigidbody.isKinematic = false;
				rigidbody.transform.parent = null;
                rigidbody.angularVelocity = Random.onUnitSphere * SplitPieceRotationalVelocity;
				Collider collider = rigidbody.GetComponent<Collider>();
				if (collider != null && collider.isTrigger == false)
				{
					collider.enabled = true;
				}
				SelfDestruct selfDestruct = rigidbody.gameObject.AddComponent<SelfDestruct>();
				
				if (ScaleOutDebrisObjects)
                    selfDestruct.ScaleOut = true;

				selfDestruct.Delay = DebrisLifeTime;
			}
		}

		HelperFunctions.DamageInRadius(gameObject, DamageRadius, DamagePlayer, DamageType, gameObject);
		HelperFunctions.ForceInRadius(transform.position, ForceRadius, Force, gameObject, UpwardsModifier);

		EffectUtil.PlayEffectAt(this, ExplosionEffect, transform.position, false);

        if(ExplosionEffectAsset != null)
        {
            ExplosionEffectAsset.DoEffects(transform.position, transform.rotation, true);
        }

        SharedTrigger.Send(this, OutboundExplosionTrigger, gameObject);

		// An NPC dies through its own Die call instead of being destroyed directly; any later
		// prime request returns early because _exploded is set.
		var npc = GetComponent<NPCElement>();
		if (npc != null)
		{
			npc.Die(DeathType.Self, DamageType.Default);
		}
		else
		{
		    Destroy(gameObject);
		}
	}

	/// <summary>
	/// Moves the deadline without restarting the coroutine; the running loop picks up the new time
	/// on its next pass.
	/// </summary>
	public void ResetDuration(float duration)
	{
		_explodeTime = Time.time + duration;
	}
    #endregion

    #region private
    IEnumerator ExplodeRoutine(float duration)
	{
		_explodeTime = Time.time + duration;

		float timeRemaining = TimeRemaining;
		while (timeRemaining > 0)
		{
			timeRemaining = TimeRemaining;
            
            // With this flag set, the loop only polls each frame and does no flashing, which
            // leaves the flash to the swell in Update.
            if(WaitUntilScaleForFlash)
            {
                yield return null;
                continue;
            }

            if (FlashController != null)
            {
                FlashController.FlashColor();
            }

            // With ratio 0.75, each wait is a quarter of the time left, raised to at least
            // MinimumFlashInterval and capped at the time left: with 2 s left it waits 0.5 s, at
            // 1.5 s it waits 0.375 s, and near the end 0.2 s, so the flashes speed up.
            float nextFlash = timeRemaining * FlashDurationRatio;

			yield return new WaitForSeconds(
				Mathf.Min(
					Mathf.Max(timeRemaining - nextFlash, MinimumFlashInterval), timeRemaining
				));
		}

		Explode();

        // Time slows only after the explosion; with the defaults, the time scale is 0.25 for
        // SlowTimeDuration.
        if (SlowTime)
        {
            TimeController.SlowTime(SlowTimeScale, SlowTimeDuration);
        }
	}
    #endregion

    #region monobehaviour and event handlers
    void Start ()
	{
		Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
		Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
		Events.RegisterEventHandler<NPCTargetChangedEvent>(OnNPCTargetChanged);
		Events.RegisterEventHandler<NPCKnockbackImpactEvent>(OnNPCKnockbackHit);
		Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
        Events.RegisterEventHandler<BallHitEvent>(OnBallHit);

		SharedTrigger.Listen(this, OnSlowPrimeTrigger, SlowPrimeTrigger);
		SharedTrigger.Listen(this, OnFastPrimeTrigger, FastPrimeTrigger);

        // If both start flags are set, the fast prime with the default durations replaces the slow
        // one, because its shorter duration passes the check in PrimeForDuration.
        if (PrimeSlowOnStart)
            OnSlowPrimeTrigger();

        if (PrimeFastOnStart)
            OnFastPrimeTrigger();
	}

	void OnDrawGizmos()
	{
        VisualLinkManager.DrawInput(SlowPrimeTrigger, this, VisualLinkType.Trigger);
        VisualLinkManager.DrawInput(FastPrimeTrigger, this, VisualLinkType.Trigger);
        VisualLinkManager.DrawOutput(OutboundExplosionTrigger, this, VisualLinkType.Trigger);
        Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, DamageRadius);
		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(transform.position, ForceRadius);
	}
    #endregion
}
