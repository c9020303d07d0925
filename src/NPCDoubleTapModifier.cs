/*
 * Gives an NPC a breakable helmet: a stun, damage or a squish attempt calls BreakDefense, which
 * plays an effect, punches or destroys the helmet and can launch the NPC backwards. A squish
 * attempt fails while the helmet breaks or shortly after, or when a stomp-only NPC is hit without
 * a stomp. A failed squish is cancelled, can bounce the player and fires an animation trigger.
 * Start registers the three handlers on the NPC's events.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Physics;
using UnityEngine;

[AddComponentMenu("")]
[System.Obsolete("Use NpcEnableDisableDamageResponse for Hit Points part enabling and disabling")]
public class NPCDoubleTapModifier : NPCModifier
{
	public GameObject Helmet;

	public string HelmetBreakEffect;

	public float _squishInvulnerableTime = 0.15f;

	[Tooltip("Played when a squish attempt is made, but the npc is only vulnerable to stomping.")]
	public string SquishFailedBecauseNotStompEffect;

	public float MinimumLaunchSpeed = 10f;

	public float LaunchDistanceOnHelmetBreak = 3f;

	public float StunDuration = 0.25f;

	public string SquishFailedAnimTrigger;

	public bool LaunchOnHelmetBreak;

	public bool OnlyDiesToStomp;

	public Vector3 PlayerKnockbackOffset;

	/// <summary>
	/// Time of the last helmet break; 0 means the helmet has not broken yet.
	/// </summary>
	private float _helmetBreakTime;

	/// <summary>
	/// Returns false and does nothing once Helmet is null, so the stun, damage and squish handlers
	/// together break the helmet only once.
	/// </summary>
	private bool BreakDefense()
	{
		if (Helmet == null)
		{
			return false;
		}
		EffectUtil.PlayEffect(Helmet.transform, HelmetBreakEffect);
		NPCElement helmetNpc = Helmet.GetComponent<NPCElement>();
		if (helmetNpc != null)
		{
			Vector3 dir = helmetNpc.transform.position - PlayerController.Instance.transform.position;
			dir.y = 0f;
			// Below 0.1 squared, about 0.32 units of horizontal distance, the direction is too
			// short to normalise well, so the helmet is pushed out of its back instead.
			if (dir.sqrMagnitude < 0.1f)
			{
				dir = -helmetNpc.transform.forward;
			}
			else
			{
				dir.Normalize();
			}
			ProjectilePunch.PunchNPC(this, helmetNpc, dir);
			Helmet.transform.parent = null;
		}
		else
		{
			Object.Destroy(Helmet);
		}
		Helmet = null;
		_helmetBreakTime = Time.time;
		if (LaunchOnHelmetBreak)
		{
			NPC.KnockedBack = true;
			// The target point is LaunchDistanceOnHelmetBreak behind the NPC, 3 units by default.
			Vector3 target = base.transform.position - base.transform.forward * LaunchDistanceOnHelmetBreak;
			HelperFunctions.LaunchAt(base.transform, target, useGravity: true, MinimumLaunchSpeed);
		}
		return true;
	}

	private void OnStateChanged(NPCStateChangedEvent e)
	{
		NPC.MostlyHarmless = (e.NPC.State == NPCState.Stunned);
		if (e.NPC.State == NPCState.Stunned)
		{
			BreakDefense();
		}
	}

	private void TakeDamage()
	{
		BreakDefense();
		if (NPC.IsAlive && NPC.Target == null && PlayerController.Instance != null)
		{
			NPC.Target = PlayerController.Instance.gameObject;
		}
	}

	private void OnDamage(Playful.SuperLucky.Interactions.DamageInteractionEvent e)
	{
		TakeDamage();
	}

	private void OnSquishAttempt(NPCSquishAttemptEvent e)
	{
		// squishFailed marks a failed squish. Causes are a non-stomp on a stomp-only NPC, a helmet
		// breaking now, or a squish within 0.15s of the break.
		bool squishFailed = false;
		if (!e.Controller.AttackController.IsStomping && OnlyDiesToStomp)
		{
			squishFailed = true;
			EffectUtil.PlayEffectAt(this, SquishFailedBecauseNotStompEffect, e.Controller.transform.position);
		}
		if (Helmet != null && BreakDefense())
		{
			squishFailed = true;
			NPC.StunFor(StunDuration);
		}
		// This is also true right after a break earlier in this same call, because BreakDefense
		// stamps _helmetBreakTime with the current time.
		if (_helmetBreakTime > 0f && Time.time < _helmetBreakTime + _squishInvulnerableTime)
		{
			squishFailed = true;
		}
		// A stomp on a stomp-only NPC never fails, even when the helmet or the timing checks above
		// marked it as failed.
		if (squishFailed && OnlyDiesToStomp && e.Controller.AttackController.IsStomping)
		{
			squishFailed = false;
		}
		if (squishFailed)
		{
			e.Disable();
			if (PlayerKnockbackOffset.sqrMagnitude > 0f)
			{
				Vector3 position = PlayerController.Instance.transform.position;
				// The offset is rotated into the NPC's facing, and gravity is passed as a positive
				// magnitude, e.g. 9.81 for a gravity y of -9.81.
				Vector3 value = Ballistics.CalculateLaunchVelocity(position, position + base.transform.rotation * PlayerKnockbackOffset, 0f - Physics.gravity.y, 1f);
				e.OverrideJumpVelocity(value);
			}
			if (NPC.Visual != null)
			{
				NPC.Visual.TriggerAnim(SquishFailedAnimTrigger);
			}
		}
		TakeDamage();
	}

	private void Start()
	{
		base.Events.RegisterEventHandler<NPCSquishAttemptEvent>(OnSquishAttempt);
		base.Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChanged);
		base.Events.RegisterEventHandler<Playful.SuperLucky.Interactions.DamageInteractionEvent>(OnDamage);
	}
}
