/*
 * Adds a flop attack on top of chasing: after each base DoUpdate, TryFlop checks range and facing
 * and may start the Flop coroutine. Flop runs the attack animation with rotation locked, stun
 * disabled and the Rigidbody kinematic. Near the end of the attack the NPC turns squishable, then
 * plays recovery, releases any squished player and restores everything. Collisions during the
 * flop, before it turns face-down, squish a grounded player. An airborne player instead gets a
 * knockback, which is only queued and is applied on the next DoUpdate. _isFlopping blocks
 * overlapping flops, and _hitController carries the squished player from the collision handler to
 * the coroutine.
 */
using System.Collections;
using Playful.Unity.Physics;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using UnityEngine;

public class NpcChaseAndFlopController : NPCChasingController
{
    [Header("Flop Options")]
    [SerializeField] private float _flopDistance;
    [SerializeField] private AnimationClip _attackAnimationClip;
    [SerializeField] private AnimationClip _recoveryAnimationClip;
    /// <summary>
    /// Taken from the clip lengths in Start; stays 0 if a clip is unassigned.
    /// </summary>
    private float _attackAnimationDuration;
    private float _recoveryAnimationDuration;
    private bool _isFlopping;
    private bool _isFaceDown;
    [SerializeField] private bool _squishPlayer;
    [SerializeField] private float _delayBeforeRecoveryAfterFlopping = 1.0f;

    private string _attackAnimTrigger = "Attack";
    private string _resetAnimTrigger = "Reset";
    /// <summary>
    /// How far before the attack clip ends the NPC becomes face-down and squishable.
    /// </summary>
    [SerializeField] private float _faceDownTimeBeforeAnimEnd = 0.15f;
    [SerializeField] private bool _knockBackPlayer;
    [SerializeField] private float _playerKnockbackDistance = 4f;
    /// <summary>
    /// The player is first moved this far along the knockback direction, then launched.
    /// </summary>
    [SerializeField] private float _playerKnockbackTeleportDistance = 1f;
    [SerializeField] private float _playerKnockbackHeight = 1f;

    private ResponseDiesBySquishingElement _squisher;
    /// <summary>
    /// Maximum angle, in degrees, between the NPC's forward and the flat direction to the target
    /// for a flop to start.
    /// </summary>
    [SerializeField] private float _maxAlignmentOffsetAngleForSmash = 5f;
    [SerializeField] private float _playerStunReleaseDuration = 0.5f;
    /// <summary>
    /// Set by the collision handler and consumed, once, by the next DoUpdate.
    /// </summary>
    private bool _knockbackPlayer;
    private Vector3 _knockbackDirection;
    private Rigidbody _body;
    private PlayerController _hitController;

    protected override void Start()
    {
        _body = GetComponent<Rigidbody>();
        base.Start();
        if (_attackAnimationClip != null)
        {
            _attackAnimationDuration = _attackAnimationClip.length;
        }
        if (_recoveryAnimationClip != null)
        {
            _recoveryAnimationDuration = _recoveryAnimationClip.length;
        }
        _squisher = GetComponent<ResponseDiesBySquishingElement>();
        Events.RegisterEventHandler<CollisionInteractionEvent>(OnPlayerCollision);
        // Ensures the squish response starts disabled until a flop reaches face-down.
        SetFaceDown(false);
    }

    private void TryFlop()
    {
        if (_isFlopping || NPC.ChaseTarget == null)
        {
            return;
        }
        Vector3 flopVector = NPC.ChaseTarget.transform.position - transform.position;
        // The range check uses full 3D distance: with _flopDistance 3, the target must be within 3
        // units.
        if (flopVector.sqrMagnitude > _flopDistance * _flopDistance)
        {
            return;
        }
        // Height is dropped only for the angle test, so a target above or below does not spoil the
        // alignment.
        flopVector.y = 0;
        if (Vector3.Angle(flopVector, transform.forward) > _maxAlignmentOffsetAngleForSmash)
        {
            return;
        }
        // Set before the coroutine starts, so TryFlop on later frames returns immediately.
        _isFlopping = true;
        StartCoroutine(Flop());
    }

    private void SetFaceDown(bool state)
    {
        _isFaceDown = state;
        if (_squisher != null)
        {
            // The NPC can only be squished while face-down.
            _squisher.CanBeSquished = _isFaceDown;
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        base.DoUpdate(deltaTime);
        TryFlop();

        if (_knockbackPlayer)
        {
            // Cleared even when the player is grounded, so a player who has landed by now receives
            // neither damage nor launch.
            _knockbackPlayer = false;

            if (PlayerController.Instance.MoveState != PlayerMoveState.Grounded)
            {
                PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Detonation, 1, DeathType.Damage));
                PlayerController.Instance.MovePosition(PlayerController.Instance.transform.position + _knockbackDirection * _playerKnockbackTeleportDistance);
                // Launch the player
                Vector3 origin = PlayerController.Instance.transform.position;
                Vector3 knockbackTarget = origin + _knockbackDirection * _playerKnockbackDistance + Vector3.up * _playerKnockbackHeight;
                // The launch aims at a point 4 units further along the direction and 1 unit up
                // from the post-teleport position.
                Vector3 launchVelocity = Ballistics.CalculateLaunchVelocity(origin, knockbackTarget, -Physics.gravity.y, 5, 20.0f, true);
                PlayerController.Instance.ForceJumpWithVelocity(launchVelocity, PlayerJumpType.Knockback);
            }
        }
    }

    IEnumerator Flop()
    {
        // Clearing a pending reset trigger first keeps it from cancelling the attack that is
        // triggered next.
        NPC.Visual.ResetTrigger(NPC.Visual.AnimationResetTriggerName);
        NPC.Visual.TriggerAttack();
        NPC.ActiveMotor.AddRotationLock(this);
        // The previous stun setting is saved so the end of the flop restores it, not a hard-coded
        // true.
        bool canBeStunned = NPC.CanBeStunned;
        NPC.CanBeStunned = false;
        if (_body != null)
        {
            _body.isKinematic = true;
        }
        // Example: a 1.0 s attack with 0.15 lead turns face-down at 0.85 s, resets at 1.85 s and
        // releases the player at 2.35 s. With a 1.2 s recovery clip it finishes at 3.05 s.
        yield return new WaitForSeconds(_attackAnimationDuration - _faceDownTimeBeforeAnimEnd);
        SetFaceDown(true);
        yield return new WaitForSeconds(_delayBeforeRecoveryAfterFlopping);
        NPC.Visual.TriggerReset();
        yield return new WaitForSeconds(_playerStunReleaseDuration);

        if (_hitController != null)
        {
            _hitController.Unsquish(this);
            _hitController = null;
        }
        // Together with the previous wait, this spans the whole recovery clip after the reset
        // trigger.
        yield return new WaitForSeconds(_recoveryAnimationDuration - _playerStunReleaseDuration);
        SetFaceDown(false);
        NPC.ActiveMotor.RemoveRotationLock(this);
        _isFlopping = false;
        if (_body != null)
        {
            _body.isKinematic = false;
        }
        NPC.CanBeStunned = canBeStunned;
    }

    private void OnPlayerCollision(CollisionInteractionEvent e)
    {
        // Collisions count only during the attack part of a flop; once face-down, the NPC is the
        // one that can be squished.
        if (!_isFlopping || _isFaceDown)
        {
            return;
        }

        if (e.HitCollider == null || !NPC.IsAlive)
        {
            return;
        }

        PlayerController player = e.Player;
        if (player == null || player.IsBurrowing)
        {
            return;
        }

        // A player in the air gets a forward knockback instead of a squish, and the NPC's
        // animation resets.
        if (player.MoveState == PlayerMoveState.InAir)
        {
            //hit by player who is flying above us
            NPC.Visual.TriggerReset();
            KnockbackPlayerForDamage(transform.forward);
            return;
        }

        // Stored before the damage event is sent, whether or not it is accepted, so the coroutine
        // later calls Unsquish on this player.
        _hitController = e.Player;
        DamageInteractionEvent newEvent = new DamageInteractionEvent(this, DamageType.Default, 1, DeathType.Damage);
        player.Events.SendEvent(newEvent);
        // The squish happens only if the player accepted the damage.
        if (newEvent.IsAccepted)
        {
            player.Squish(this);
        }
    }

    private void KnockbackPlayerForDamage(Vector3 direction)
    {
        // Only records the request; DoUpdate performs the teleport and launch.
        _knockbackPlayer = true;
        _knockbackDirection = direction;
    }
}
