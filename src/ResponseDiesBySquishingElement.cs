/*
 * Decides what happens when the player touches a squishable NPC. It works out whether the touch
 * counts as a stomp from above, a side hit or a burrow dive, and which bounce, damage, stun and
 * knockback follow. Before a squish, an NPCSquishAttemptEvent is sent through this element's
 * Events, and listeners can veto it or override the player's bounce velocity. TryPlayerCollision
 * returns true to leave the collision standing. It returns false on the invulnerable, kick,
 * refused-bounce, failed-dive and kill paths. When a squish kills the NPC, nearby NPCs are flung
 * away.
 */
using UnityEngine;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Character;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Utilities;

/// <summary>
/// Carries a squish attempt to listeners. Squishing starts allowed, and listeners can call Disable
/// to veto it, OverrideJumpVelocity to replace the bounce, or EnablePlayerDamage.
/// </summary>
public class NPCSquishAttemptEvent
{
    public bool ShouldOverrideJumpVelocity { get; private set; }
    public Vector3 JumpVelocityOverride { get; private set; }
    public bool CanSquish { get; private set; }
    public bool CanDamagePlayer { get;private set;  }

    public PlayerController Controller { get; private set; }
    public NPCElement NPC { get; private set; }

    public NPCSquishAttemptEvent(NPCElement npc, PlayerController controller)
    {
        NPC = npc;
        Controller = controller;
        CanSquish = true;
    }

    public void Disable()
    {
        this.CanSquish = false;
    }

    public void EnablePlayerDamage()
    {
        this.CanDamagePlayer = true;
    }

    public void OverrideJumpVelocity(Vector3 velocity)
    {
        ShouldOverrideJumpVelocity = true;
        JumpVelocityOverride = velocity;
    }
}

public class ResponseDiesBySquishingElement : ResponseKillsPlayerOnHitElement
{
    public bool OnlySquishWhileStunned = false;

    public bool CanBeSquished = true;

    public float MinYOffsetToBeSquished = 0.1f;
    public float MinYOffsetToBeSquishedOnGround = 0.5f;
    public float ExtraYOffsetForSquish = 0.0f;

    public bool ShouldOverrideJumpReaction;
    public float OverrideForwardJumpSpeed;
    public float OverrideJumpHeight;

    public bool SquishIsHarmless = false;

    public bool ShouldOverideFailedDiveReaction = false;
    public float FailedDiveHeightOverride = 0.0f;

    public bool OnlySquishFromBurrowDive = false;

    public const float SquishYNormal = 0.3f;
    public const float AirSquishYNormal = -0.1f;

    public const float KnockbackSpeed = 8.0f;
    public const float RadiusForKnockback = 2.0f;
    public const float KnockbackAngle = -30.0f;
    public const float DeathDuration = 0.35f;

    private int _lastPlayerHit = 0;

    /// <summary>
    /// Objects without an NPCElement are always squishable and send no event, leaving squishEvent
    /// null.
    /// </summary>
    bool CanSquish(out NPCSquishAttemptEvent squishEvent)
    {
        var npc = GetComponent<NPCElement>();

        if (npc == null)
        {
            squishEvent = null;
            return true;
        }
                
        squishEvent = new NPCSquishAttemptEvent(npc, PlayerController.Instance);
        Events.SendEvent(squishEvent);

        return squishEvent.CanSquish;
    }

    protected override bool TryPlayerCollision(PlayerController controller, Vector3 hitNormal)
    {
        if (!this.enabled || _npc == null)
            return true;

        var immuneComp = _npc.GetComponent<CharacterHealth>();

        if (immuneComp != null && immuneComp.Invulnerable)
			return false;

		// A dead NPC, an NPC on interaction cooldown, or a player who cannot squish enemies leaves
		// the collision standing.
		bool canFixCollision = !_npc.IsAlive || _npc.IsPlayerInteractionOnCooldown || !PlayerController.Instance.CanSquishEnemies();

		if (canFixCollision)
			return true;

		if (OnlySquishWhileStunned && _npc.State != NPCState.Stunned)
            return true;
        
        // Unsquishable NPCs are treated as if the player were not above, which skips the height
        // checks below.
        bool playerNotAbove = !CanBeSquished;        

        bool wasBurrowDiving = controller.WasBurrowDiving;

		// True only on the first burrowing contact, not when the player was already burrow diving.
		bool isBurrowDiving = controller.ControllerState == PlayerControllerState.Burrowing && !wasBurrowDiving;

		// Example: an airborne player, an NPC at y 1 and no extra offset; the controller position
		// needs a y of at least 1.1 to count as above.
		float minOffset = (controller.MoveState == PlayerMoveState.Grounded ? MinYOffsetToBeSquishedOnGround : MinYOffsetToBeSquished);
        minOffset += ExtraYOffsetForSquish;

        Vector3 cp = controller.GetControllerPosition();

        // Check if we're just accidentally landing on the head without actually damaging it
        if (!playerNotAbove && !controller.AttackController.IsStomping && !isBurrowDiving && !wasBurrowDiving)
        {
            // Large NPCs need both a steep enough contact normal, with y of at least 0.3, and the
            // height.
            if (_npc.IsLarge)
            {
                if (hitNormal.y < SquishYNormal || cp.y < transform.position.y + minOffset)
                    playerNotAbove = true;
            }
            else
            {
                if (cp.y < transform.position.y + minOffset)
                    playerNotAbove = true;
                else if (controller.IsOrWasInMoveState(PlayerMoveState.InAir))
                {
                    // While in or just out of the air, only knockback jumps need a contact normal
                    // y of at least 0.3. Outside the air, normals with y below -0.1 reject the
                    // stomp.
                    if (controller.JumpType == PlayerJumpType.Knockback)
                    {
                        if (hitNormal.y < SquishYNormal)
                            playerNotAbove = true;
                    }
                }
                else if (hitNormal.y < AirSquishYNormal)
                    playerNotAbove = true;
            }
        }

        // Forgive players who hit burrow on top of the enemy
        if (isBurrowDiving)
            playerNotAbove = true;

        // A stunned NPC hit by a living, non-burrowing player who is not above is kicked along the
        // direction from player to NPC. A successful kick ends handling with false.
        bool knockbackKill = false;
        if (playerNotAbove)
        {
            if (controller.Health.CurrentHealth > 0)
            {
                if (_npc.State == NPCState.Stunned)
                {
                    knockbackKill = true;
                }
            }

            if (knockbackKill && controller.ControllerState != PlayerControllerState.Burrowing)
			{
				if (controller.AttackController.Kick(_npc, _npc.transform.position - cp))
				{
					return false;
				}
			}

			// npc is above, player collision ok
			return true;
        }

        NPCSquishAttemptEvent attemptEvent = null;

        if (_npc != null && _npc.IsMotorInvulnerable())
            return true;

        bool canSquish = CanSquish(out attemptEvent);

        // Matters only when OnlySquishFromBurrowDive is set: a stomp that was neither a dive nor a
        // burrow attempt fails.
        bool burrowFailed = OnlySquishFromBurrowDive && !controller.WasBurrowDiving && !controller.IsTryingToBurrow;

        BounceInteractionEvent squashEvent;

        DamageType type = isBurrowDiving ? DamageType.DiveIntoEnemy : DamageType.Stomped;

        // Bounce priority is the listener override, then the failed-dive height, then the
        // configured jump override, then a default 3-unit jump. A zero or negative override height
        // returns false with no bounce.
        if (attemptEvent != null && attemptEvent.ShouldOverrideJumpVelocity)
        {
            squashEvent = new BounceInteractionEvent(this, attemptEvent.JumpVelocityOverride, true);
        }
        else if (burrowFailed && ShouldOverideFailedDiveReaction)
        {
            if (FailedDiveHeightOverride <= 0)
                return false;

            squashEvent = new BounceInteractionEvent(this, Vector3.up * PlayerController.CalculateJumpSpeed(FailedDiveHeightOverride), false);
        }
        else if (ShouldOverrideJumpReaction)
        {
            if (OverrideJumpHeight <= 0)
                return false;

            // The forward speed runs along the NPC's forward and is added to the upward speed for
            // the set height.
            squashEvent = new BounceInteractionEvent(this, transform.forward * OverrideForwardJumpSpeed + Vector3.up * PlayerController.CalculateJumpSpeed(OverrideJumpHeight), true);
        }
        else
        {
            squashEvent = new BounceInteractionEvent(this, Vector3.up * PlayerController.CalculateJumpSpeed(3.0f), false);
        }

        // Stomping players get no bounce event here.
        if (controller.ActionState != PlayerActionState.Stomping)
        {
            controller.Events.SendEvent(squashEvent);
        }

        // A vetoed or failed-dive squish may already have bounced the player above; only the
        // effects on the NPC are skipped.
        if (!canSquish)
            return true;

        if (burrowFailed)
            return false;

        // Harmless squishes only play the squish visual; the stun, knockback and cooldown below
        // are sent either way.
        if (SquishIsHarmless)
        {
            _npc.Visual.TriggerSquish();
        }
        else
        {
            _npc.Events.SendEvent(new DamageInteractionEvent(controller, type, 1, DeathType.Squished, Vector3.zero, DeathDuration, false, NPCElement.EnemyType.Unknown));
        }
        _npc.Events.SendEvent(new StunInteractionEvent(controller, 1, DamageType.Squished, DeathType.Damage));
        _npc.Events.SendEvent(new KnockbackInteractionEvent(controller, 1, -transform.forward, DeathType.Squished));
        _npc.CooldownPlayerInteraction();

        // The NPC survived, so the collision stands.
        if (_npc.IsAlive)
            return true;

        // Turns off the dead NPC's colliders and makes its body kinematic before flinging
        // neighbours within RadiusForKnockback.
        HelperFunctions.ToggleAllColliders(_npc.transform, false, true);
        _npc.GetComponent<Rigidbody>().isKinematic = true;
        Collider[] cols = Physics.OverlapSphere(transform.position, RadiusForKnockback);
        foreach( Collider col in cols )
        {
            NPCElement npc = HelperFunctions.FindComponentUpwards<NPCElement>(col, true);
            if (npc != null && npc != _npc && npc.KnockedBackNearSquish && !npc.KnockedBack && npc.GetComponent<Rigidbody>() != null && !npc.GetComponent<Rigidbody>().isKinematic)
            {
                Vector3 dir = npc.transform.position - transform.position;
                dir.y = 0.0f;
                // Horizontal direction away from the dead NPC, tilted up 30 degrees; at speed 8
                // that is about 6.9 horizontal and 4 vertical.
                Quaternion q = Quaternion.LookRotation(dir) * Quaternion.AngleAxis(KnockbackAngle, Vector3.right);
                npc.GetComponent<Rigidbody>().velocity = q * Vector3.forward * KnockbackSpeed;

                npc.WaitFor(0.5f, true);

                // The flag keeps the same NPC from being flung again.
                npc.KnockedBack = true;
            }
        }

        return false;
    }
}
