/*
 * Drives an NPC toward its chase target every DoUpdate, and falls back to UpdatePassive when there
 * is no chase target. The target-changed and state-changed events keep the trail effect and the
 * acceleration override in step with the target. The target-changed handler also stamps the chase
 * start time that the maximum chase duration is measured from. DoUpdate applies, in order, the
 * knockback freeze and its cooldown, the chase time limit, waypoint selection, the
 * burrow-avoidance jump and the hard stop for enemies ahead. A separate Unity Update keeps the
 * waypoint and facing aimed at the target while the NPC is waiting.
 */
using UnityEngine;
using Playful.Unity.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Motors.Player;

/// <summary>
/// Chasing npc with mechanism to interupt with new behavior
/// Also contains logic for changing trail FX when npc is removed from view
/// </summary>
public class NPCChasingController : NPCControllerElement
{
    public float ChaseSpeed = 5f;

    /// <summary>
    /// Value greater than zero overrides default value from waypoint motor that influences max turn rate
    /// Used by companion NPC's
    /// </summary>
    [TooltipAttribute("Value > 0 causes override of waypoint motor's acceleration")]
    public float ChaseAccelerationOverride = -1f;
    public Vector3 ChaseOffset;
    public bool CanRotateWhileWaiting = true;
    /// <summary>
    /// Squared distance: with 4, an offset target closer than 2 units makes the NPC hold its own
    /// position instead of crowding the target.
    /// </summary>
    [SerializeField] private float _desiredSqrOffsetFromTarget;
    /// <summary>
    /// Copied into _chaseCooldownRemaining on every knocked-back frame, so the countdown only
    /// starts once the knockback has ended.
    /// </summary>
    [SerializeField] private float _chaseCooldownAfterKnockback;
    public float WaitDurationAfterLosingInterest = 2f;
    private float _chaseBeginTime;
    /// <summary>
    /// Zero or less disables the chase time limit.
    /// </summary>
    public float MaximumChaseDuration;
    private float _chaseCooldownRemaining;
    public bool JumpAwayFromBurrow;
    [SerializeField] private bool _shouldUseSmokeTrailEffect = true;
    public bool TargetCharacterLastGroundY;
    private float _jumpCooldown = 0.8f;
    /// <summary>
    /// Starts well in the past so the 0.8 s jump cooldown does not block the first jump.
    /// </summary>
    private float _lastTimeJumped = -5.0f;
    [SerializeField] private float _burrowAvoidanceJumpMagnitude = 12f;
    /// <summary>
    /// Compared squared: 2 means the player must be within 2 units.
    /// </summary>
    [SerializeField] private float _burrowAvoidanceJumpPlayerProximityRequired = 2f;

    protected virtual void Start()
    {
        // Subclasses that override Start must call base.Start or these handlers are never
        // registered.
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
    }

    private void EvaluateTrailState()
    {
        if (!_shouldUseSmokeTrailEffect)
        {
            return;
        }
        // The trail shows only while the NPC both has a target and is being simulated.
        NPC.Visual.SetTrailState(NPC.Target != null && NPC.ShouldSimulate);
    }

    private void OnTargetChanged(NPCTargetChangedEvent e)
    {
        if (NPC.Target != null)
        {
            // Only positive values override, so the default of -1 leaves the motor's own
            // acceleration in place.
            if (ChaseAccelerationOverride > 0)
            {
                NPC.SetAccellerationOverride(ChaseAccelerationOverride);
            }
            // The waypoint is seeded at once, so the NPC heads for the new target before the next
            // DoUpdate.
            NPC.Waypoint = NPC.Target.transform.position;
            _chaseBeginTime = Time.time;
        }
        else
        {
            NPC.ClearAccelerationOverride();
        }

        EvaluateTrailState();
    }

    private void OnStateChange(NPCStateChangedEvent e)
    {
        EvaluateTrailState();
    }

    public override void DoUpdate(float deltaTime)
    {
        // A knockback freezes chasing entirely and re-arms the cooldown every frame it lasts.
        if (NPC.KnockedBack)
        {
            NPC.SetTargetSpeed(0);
            _chaseCooldownRemaining = _chaseCooldownAfterKnockback;
            return;
        }

        if (_chaseCooldownRemaining > 0)
        {
            // Still returns early on the frame the countdown crosses zero; chasing resumes on the
            // following frame.
            _chaseCooldownRemaining -= deltaTime;
            return;
        }

        // Example: a chase begun at 10 s with a 5 s limit clears Target once Time.time passes 15
        // s, then waits 2 s if a wait is set.
        if (NPC.ChaseTarget != null && MaximumChaseDuration > 0 && Time.time > _chaseBeginTime + MaximumChaseDuration)
        {
            NPC.Target = null;
            if (WaitDurationAfterLosingInterest > 0)
            {
                NPC.WaitFor(WaitDurationAfterLosingInterest, true);
            }
        }

        if (NPC.ChaseTarget != null)
        {
            Vector3 targetPosition = NPC.ChaseTarget.transform.position;
            // Only applies when the target has a PlayerController; the NPC then aims at the height
            // of the player's last stable ground, not the player's current height.
            if (TargetCharacterLastGroundY)
            {
                PlayerController pc = NPC.ChaseTarget.GetComponent<PlayerController>();
                if (pc != null)
                {
                    targetPosition.y = pc.LastStableGroundPosition.y;
                }
            }
            targetPosition += ChaseOffset;
            // Dead zone: inside the squared radius the waypoint becomes the NPC's own position, so
            // it stops instead of jittering.
            if (Vector3.SqrMagnitude(targetPosition - transform.position) < _desiredSqrOffsetFromTarget)
            {
                targetPosition = transform.position;
            }
            NPC.Waypoint = targetPosition;
            NPC.SetTargetSpeed(ChaseSpeed);
            if (JumpAwayFromBurrow && NPC.ChaseTarget != null)
            {
                PlayerController burrower = NPC.ChaseTarget.GetComponent<PlayerController>();
                // The motor type must be exactly PlayerBurrowMotor; subclasses do not match. The
                // jump cooldown must also have elapsed.
                if ((bool) burrower && burrower.ActiveMotor.GetType() == typeof(PlayerBurrowMotor) && Time.time > _lastTimeJumped + _jumpCooldown)
                {
                    if ((transform.position - burrower.transform.position).sqrMagnitude < _burrowAvoidanceJumpPlayerProximityRequired * _burrowAvoidanceJumpPlayerProximityRequired)
                    {
                        // The landing offset is measured from the origin: a point 12 units away
                        // from the chase target, in the direction from the target to this NPC.
                        Vector3 launchVelocity = Ballistics.CalculateLaunchVelocity(Vector3.zero, Vector3.Normalize(transform.position - NPC.ChaseTarget.transform.position) * _burrowAvoidanceJumpMagnitude, -Physics.gravity.y, 10, 50.0f, false);
                        NPC.Jump(launchVelocity);
                        NPC.SetTargetSpeed(0.0f);
                        // Starts the 0.8 s window in which speed is held at zero and ApplyMotor is
                        // skipped.
                        _lastTimeJumped = Time.time;
                        
                    }
                }
            }
            float rayCastLength = 1.28f;
            RaycastHit collisionHit;
            // A 0.42-radius sphere cast from 1 unit above the NPC, reaching 1.28 units forward
            // against the Enemy layer only; a hit stops the NPC for this frame.
            bool doHardstop = Physics.SphereCast(transform.position + Vector3.up * 1, 0.42f, transform.forward, out collisionHit, rayCastLength, 1 << LayerMask.NameToLayer("Enemy"));
            if (doHardstop) 
            {
                NPC.SetTargetSpeed(0.0f);
            }
            if (Time.time < _lastTimeJumped + _jumpCooldown) 
            {
                NPC.SetTargetSpeed(0.0f);
            }
            else {
                NPC.transform.position += Vector3.up;
                NPC.transform.position += -Vector3.up;
                // Movement is applied only outside the post-jump window.
                NPC.ApplyMotor(deltaTime);
            }
        }
        else
        {
            UpdatePassive(deltaTime);
        }
    }

    private void Update()
    {
        // Runs every frame independent of DoUpdate, so the NPC keeps tracking its target during
        // WaitFor pauses unless it is stunned or dead.
        if (NPC.IsAlive && NPC.IsWaiting && NPC.ChaseTarget != null && NPC.State != NPCState.Stunned)
        {
            // The waypoint is kept current even when rotation is disabled, so movement resumes
            // toward the right spot after the wait.
            NPC.Waypoint = NPC.ChaseTarget.transform.position + ChaseOffset;

            if (NPC.Visual == null)
            {
                return;
            }

            if (!CanRotateWhileWaiting)
            {
                return;
            }

            Vector3 headingVector = NPC.Waypoint - transform.position;

            if (NPC.Visual.AnimationSpeedIsHorizontal)
            {
                // Flattening the heading keeps NPCs with horizontal animation from pitching up or
                // down toward the target.
                headingVector.y = 0;
            }

            if (NPC.ActiveMotor == null)
            {
                return;
            }

            // The 0.1 squared-length threshold skips LookRotation on a near-zero vector when the
            // NPC is almost on its waypoint.
            if (headingVector.sqrMagnitude > 0.1f)
            {
                NPC.ActiveMotor.Rotation = Quaternion.Lerp(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(headingVector), NPC.Visual.BodyLerpSpeed * Time.deltaTime);
            }
        }
    }
}
