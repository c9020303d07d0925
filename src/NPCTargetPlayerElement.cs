/*
 * Decides when an NPC starts and stops chasing the player. CheckAggro, run repeatedly through
 * DelayedWork, picks the player or camera anchor as a candidate when it is inside the aggro and
 * leash radii and passes IsTargetValid. CheckAggro also drops a current target that has left the
 * leash. Update turns the candidate into NPC.Target once it lies within the sight angle and the
 * next beat has passed, rotating the NPC toward it meanwhile under a rotation lock. Update also
 * clears the target when it becomes invalid or falls outside the lost-sight angle. _possibleTarget
 * is the state the two methods share.
 */
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.SuperLucky.Sequences;
using Playful.Unity;
using UnityEngine;

/// <summary>
/// classification:  script
/// A component for NPCs that will target the player when the player is near and visible.
/// 
/// FEEL_TAG NPC targeting
/// 
/// </summary>
public class NPCTargetPlayerElement : NPCModifier
{
    public const float CheckInterval = 0.5f;
    public const float LookRotationSpeed = 180;
    public const float LookRotationAcceleration = 180;
    public const float SightAngle = 30;
    public const float SightLostRange = 100; // larger than this, and we lose sight of the player

    public float WaitAfterLosingTargetDuration = 1.35f;
    public float AggroRadius = 10;
    public float LeashRadius = 20;

    [Tooltip("If true, this ignores the player's height when determining aggro")]
    public bool IgnoreHeight = true;

    [Tooltip("If Ignore Height is false, the NPC will consider a potential target within this offset (positive & negative)")]    
    public float HeightOffset = 1;

    public bool ChecksForTargetWhileStunned = false;

    public bool SeesBeforeTargeting = true;
    public bool RotatesBeforeTargeting = true;
    public bool LimitedSightRange = true;
    /// <summary>
    /// The two sight overrides apply only above zero, and the rotation overrides from zero up; -1
    /// keeps the constants.
    /// </summary>
    public float SightTargetRangeOverride = -1;
    public float SightLostRangeOverride = -1;
    public float RotationSpeedOverride = -1;
    public float RotationAccelerationOverride = -1;

    public bool MustHaveTouchedGroundToTarget = false;
    public bool CanSeePlayerInBurrow = false;

    /// <summary>
    /// Only positive values limit targeting by height difference.
    /// </summary>
    public float MaximumTargetVerticalOffset = -1;

    [Tooltip("Whether or not to leash to the spawn point.\nIf false, the leash point is centered around the mob as it moves.")]
    public bool LeashToSpawnPoint = false;

    public bool CanAcquireTarget = true;

    public GameObject ForcedTarget;

    GameObject _possibleTarget;
    float _lookRotationSpeed = 0;
    float _spawnTime = 0;
    float _nextBeat = 0;
    Vector3 _spawnPosition;

    public bool HasTouchedGround { get; private set; } = false;

    static bool IsTargetBurrowing(GameObject target)
    {
        if (target == null)
            return false;

        var player = target.GetComponent<PlayerController>();
        if (player == null)
            return false;

        return (player.ControllerState == PlayerControllerState.Burrowing);
    }

    void Start()
    {
        _spawnTime = Time.time;
        // CheckAggro runs on DelayedWork's NPC schedule rather than every frame.
        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckAggro), FPSTargets.NPC);

        if (LeashRadius < AggroRadius + 1)
        {
            // The leash is forced to at least AggroRadius + 1, e.g. aggro 10 with leash 5 becomes
            // 11. A player inside aggro range is then also inside a leash centred on the NPC.
            LeashRadius = AggroRadius + 1;
            Debug.LogWarning("Leash radius is less than aggro radius on " + name + "!", this);
        }

        _spawnPosition = transform.position;
    }

    bool IsTargetValid(GameObject go)
    {
        if (go == null)
            return false;

        if (CutsceneSequence.HasActiveCutscene)
            return false;

        if (!CanSeePlayerInBurrow && IsTargetBurrowing(go))
            return false;

        var player = go.GetComponent<PlayerController>();
        // Objects without a PlayerController, such as the camera anchor, are valid once past the
        // checks above.
        if (player == null)
            return true;

        // Invulnerability and dialogue block only a grounded player; an airborne player stays
        // valid.
        if (player.MoveState == PlayerMoveState.Grounded)
        {
            if (player.Health == null || player.Health.Invulnerable)
                return false;

            if (DialogueManager.Instance != null && DialogueManager.Instance.DialogueShown)
                return false;
        }

        return true;
    }

    GameObject FindValidTarget()
    {
        GameObject player = null;
        // Falls back to the camera's center anchor when there is no player instance.
        if (PlayerController.Instance != null)
            player = PlayerController.Instance.gameObject;
        else if (CameraMotor.Instance != null && CameraMotor.Instance.CenterAnchor != null)
            player = CameraMotor.Instance.CenterAnchor.gameObject;

        if (!IsTargetValid(player))
            return null;

        if (MaximumTargetVerticalOffset > 0 && player != null)
        {
            if (Mathf.Abs(player.transform.position.y - transform.position.y) > MaximumTargetVerticalOffset)
                return null;
        }

        return player;
    }

    void OnCollisionEnter()
    {
        // Any collision counts, because the contact is not inspected.
        HasTouchedGround = true;
    }

    void CheckAggro()
    {
        if (MustHaveTouchedGroundToTarget && !HasTouchedGround)
            return;

        if (Time.time < _spawnTime + CheckInterval) // wait until we touch the ground to target
            return;

        // When any of these checks fail, the else branch cancels the pending candidate.
        if (this.enabled && CanAcquireTarget && NPC != null && !NPC.IsWaiting)
        {
            GameObject player = FindValidTarget();
            if (player == null)
                return;

            if (!ChecksForTargetWhileStunned && NPC.State == NPCState.Stunned)
            {
                _possibleTarget = null; // cancel potential target
                return;
            }

            if (ForcedTarget != null)
            {
                NPC.Target = ForcedTarget;
            }
            else
            {
                // With an existing target, distances are measured to it rather than to the player
                // found above.
                Vector3 target = (NPC.Target != null) ? NPC.Target.transform.position : player.transform.position;
                Vector3 targetVector = target - transform.position;
                // When leashing to spawn, the leash distance runs from the spawn point to the
                // target; otherwise it equals the distance from the NPC.
                Vector3 awayVector = (LeashToSpawnPoint) ? target - _spawnPosition : targetVector;

                if (NPC.Target != null)
                {
                    _possibleTarget = null; // cancel potential target
                    // Leaving the leash drops both the target and any candidate.
                    if (awayVector.sqrMagnitude > LeashRadius * LeashRadius)
                        NPC.Target = _possibleTarget = null;
                }
                else if (_possibleTarget == null && targetVector.sqrMagnitude < AggroRadius * AggroRadius && awayVector.sqrMagnitude < LeashRadius * LeashRadius)
                {
                    // A new candidate is chosen only when none is pending, so one is evaluated at
                    // a time.
                    float heightDifference = Mathf.Abs(transform.position.y - player.transform.position.y);
                    // This equals IgnoreHeight or a difference within HeightOffset: with
                    // HeightOffset 1, a player 1.5 higher is skipped.
                    if ((!IgnoreHeight && heightDifference <= HeightOffset) || IgnoreHeight)
                    {
                        _possibleTarget = player;
                        // Look speed restarts from its base for each candidate and grows in
                        // Update.
                        _lookRotationSpeed = (RotationSpeedOverride >= 0) ? RotationSpeedOverride : LookRotationSpeed;

                        // Stunned NPCs skip the look phase and target at once.
                        if (!SeesBeforeTargeting || NPC.State == NPCState.Stunned)
                        {
                            // no looking process, just target
                            NPC.Target = _possibleTarget;
                        }
                    }
                }
            }
        }
        else
        {
            _possibleTarget = null; // cancel potential target
        }
    }

    void SetNextBeat()
    {
        // The beat is set only when none is pending, so the first computed time holds while the
        // candidate stays in sight.
        if (_nextBeat <= 0)
	        _nextBeat = MusicClockSubscriber.TimeToNearestBeat(Time.time);
    }

    void ClearNextBeat()
    {
        _nextBeat = 0;
    }

    bool WaitingForBeat()
    {
        if (Time.time < _nextBeat)
            return true;
        
        // Reaching the time clears it, so the next SetNextBeat call computes a fresh beat.
        _nextBeat = 0;
        return false;
    }


    void Update()
    {
		if(NPC == null)
		{
			Playful.Unity.Debug.DebugPlayful.LogError("NPCTargetPlayerElement:  Missing NPCElement on " + gameObject.name);
			// With no NPC, this logs the problem and removes the component.
			Destroy(this);
			return;
		}

        if (NPC.ShouldSimulate && NPC.ActiveMotor != null)
        {
            // While a candidate is pending, a rotation lock on the active motor leaves turning to
            // this component.
            if (_possibleTarget != null && NPC.Target == null && CanAcquireTarget)
            {
                // Quick hack, while we do this mob's rotation is not controlled by the motor
                if(NPC.ActiveMotor.RotationEnabled)
                    NPC.ActiveMotor.AddRotationLock(this);
                Vector3 targetVector = _possibleTarget.transform.position - transform.position;
                targetVector.y = 0;

                // The override is used as an angle in degrees, like SightAngle.
                float sightAngle = SightTargetRangeOverride > 0 ? SightTargetRangeOverride : SightAngle;

                // Only the horizontal angle counts, since targetVector.y was zeroed.
                if (Vector3.Angle(targetVector, NPC.transform.forward) < sightAngle)
                {
                    SetNextBeat();
                    if (!WaitingForBeat())
                    {
                        NPC.Target = _possibleTarget;
                        // do this here since we don't want the rotation lock to be fired
                        _possibleTarget = null;
                    }
                }
                else
                {
                    // Leaving the sight cone discards any pending beat, so acquisition waits for a
                    // fresh one.
                    ClearNextBeat();
                    if (RotatesBeforeTargeting)
                    {
                        // Turn speed grows each frame: starting at 180 degrees per second with the
                        // default acceleration, it reaches 360 after one second.
                        _lookRotationSpeed += (RotationAccelerationOverride >= 0 ? RotationAccelerationOverride : LookRotationAcceleration) * Time.deltaTime;
                        Quaternion newRotation = Quaternion.LookRotation(targetVector);
                        NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, newRotation, _lookRotationSpeed * Time.deltaTime);
                    }
                }
            }
            else
            {
                NPC.ActiveMotor.RemoveRotationLock(this);
                
                if (NPC.Target != null)
                {
                    if (!IsTargetValid(NPC.Target))
                    {
                        NPC.Target = null;
                        // Losing the target also makes the NPC wait for
                        // WaitAfterLosingTargetDuration.
                        NPC.WaitFor(WaitAfterLosingTargetDuration, true);
                    }
                    else if (LimitedSightRange && _possibleTarget == null)
                    {
                        // check for target loss; same as sight but we have a delay
                        Vector3 targetVector = NPC.Target.transform.position - transform.position;
                        targetVector.y = 0;

                        // SightLostRange is used as an angle in degrees: the target is lost once
                        // it lies more than 100 degrees from the NPC's horizontal forward.
                        float sightLostRange = SightLostRangeOverride > 0 ? SightLostRangeOverride : SightLostRange;

                        if (Vector3.Angle(targetVector, NPC.transform.forward) > sightLostRange)
                        {
                            NPC.Target = null;
                            NPC.WaitFor(WaitAfterLosingTargetDuration, true);
                        }
                    }
                }
            }
        }
    }

    void OnDrawGizmosSelected() 
    {
        Gizmos.color = Color.red;
        HelperFunctions.DrawGizmoWireCircle(transform.position, AggroRadius);
        Gizmos.color = Color.yellow;
        // The leash circle is drawn at the spawn point only in play mode, once _spawnPosition has
        // been recorded.
        HelperFunctions.DrawGizmoWireCircle(LeashToSpawnPoint && Application.isPlaying ? _spawnPosition : transform.position, LeashRadius);
    }

}
