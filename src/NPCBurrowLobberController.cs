/*
 * An NPC burrows and pops up near its target to lob projectiles. It runs a four-state cycle:
 * AboveGround fires when it can see the target, Burrowing plays the dig-in animation, Burrowed
 * hides it and looks for a landing spot, and Unburrowing brings it back up. The CurrentState
 * setter calls OnStateChanged. That method resets the per-state flags and arc radius, freezes the
 * rigidbody, sets visibility, and schedules _nextAction, which each Update method waits on. Being
 * stunned forces Burrowing. A mound object exists from Start or Unburrowing until Burrowed or
 * death.
 */
using System.Collections.Generic;
using LT;
using UnityEngine;

public class NPCBurrowLobberController : NPCControllerElement
{
    public enum State
    {
        AboveGround,
        Unburrowing,
        Burrowing,
        Burrowed
    }

    public const float EdgeTraceHeight = 1f;

    public const float EdgeTraceDistance = 2f;

    public GameObject Projectile;

    public Collider BodyCollider;

    public Transform ProjectileLaunchAnchor;

    public GameObject MoundPrefab;

    public string BurrowAnimTrigger = "BurrowNoDive";

    public string UnburrowAnimTrigger = "UnburrowNoTarget";

    public float UnburrowDuration = 1f;

    public float AlertDurationWhileUnburrowing = 0.5f;

    public float ProjectileLaunchDelay = 0.25f;

    public float BurrowBeginDelayAfterProjectileLaunch = 0.5f;

    public float BurrowFinishDelay = 1.65f;

    public float BurrowDuration = 2f;

    public float BurrowFinishDuration = 0.35f;

    public float RotationSpeed = 720f;

    public float MinSpawnDistanceFromPlayer = 8f;

    public float MaxSpawnDistanceFromTarget = 16f;

    public float SpawnArcRadius = 45f;

    public float SpawnArcRadiusGrowthOnFailure = 1f;

    public float MaximumSpawnArcRadius = 80f;

    public float TraceHeight = 6f;

    public float TraceDistance = 10f;

    public int EdgeTraces = 6;

    public float MinimumSurfaceNormal = 0.707f;

    public float MaximumWaitDurationWhenTargetIsHidden = 3f;

    public float MinimumLaunchSpeed = 20f;

    public Vector3 RayToTargetTraceOffset = Vector3.up;

    public float MinimumSurfaceRadius = 1f;

    private List<Renderer> _renderers = new List<Renderer>();

    private float _currentSpawnArcRadius;

    private float _lastStateChange;

    private float _nextAction;

    private bool _launchedProjectile;

    private bool _beganBurrowAnim;

    private bool _readyToBeAboveGround;

    private bool _failedToSeeTarget;

    private float _failTime;

    private State _currentState;

    private GameObject _currentMound;

    /// <summary>
    /// Assigning the current value does nothing, so timers and flags reset only on a real change.
    /// </summary>
    public State CurrentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            if (_currentState != value)
            {
                PreviousState = _currentState;
                _currentState = value;
                OnStateChanged();
            }
        }
    }

    public State PreviousState { get; private set; }

    /// <summary>
    /// Returns false with no visual or animator, so burrowing then ends without waiting for an
    /// animation.
    /// </summary>
    private bool CheckIfIsTransitioning()
    {
        NPCVisualElement visual = NPC.Visual;
        if (visual == null)
        {
            return false;
        }
        Animator animator = NPC.Visual.Animator;
        if (animator == null)
        {
            return false;
        }
        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Transitioning"))
        {
            return true;
        }
        return false;
    }

    private void SetRenderState(bool state)
    {
        // Renderers collected in Start. Destroyed ones are skipped.
        for (int i = 0; i < _renderers.Count; i++)
        {
            Renderer renderer = _renderers[i];
            if ((bool)renderer)
            {
                renderer.enabled = state;
            }
        }
    }

    private void OnNPCStateChanged(NPCStateChangedEvent e)
    {
        if (NPC.State == NPCState.Dead)
        {
            ClearMound();
        }
    }

    public void CreateMound()
    {
        ClearMound();
        if ((bool)MoundPrefab)
        {
            _currentMound = Object.Instantiate(MoundPrefab, base.transform.position, Quaternion.identity);
        }
    }

    public void ClearMound()
    {
        if ((bool)_currentMound)
        {
            // The mound gets a SelfDestruct component turned on, and the reference is dropped so a
            // later CreateMound does not touch it.
            HelperFunctions.EnsureComponent<SelfDestruct>(_currentMound).enabled = true;
            _currentMound = null;
        }
    }

    private void LaunchProjectile()
    {
        if (!NPC.Target)
        {
            return;
        }
        if (!ProjectileLaunchAnchor)
        {
            // With no anchor set, the NPC's own transform is used and kept for later launches.
            ProjectileLaunchAnchor = base.transform;
        }
        GameObject projectile = Object.Instantiate(Projectile, ProjectileLaunchAnchor.position, ProjectileLaunchAnchor.rotation);
        HelperFunctions.LaunchAt(projectile.transform, NPC.Target.transform.position, true, MinimumLaunchSpeed);
    }

    private void OnAttack()
    {
        LaunchProjectile();
    }

    private void Start()
    {
        // The renderer list is built once, so renderers added as children later are not hidden
        // while burrowed.
        _renderers.AddRange(GetComponentsInChildren<Renderer>());
        CreateMound();
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
    }

    private void OnStateChanged()
    {
        _launchedProjectile = false;
        _beganBurrowAnim = false;
        _readyToBeAboveGround = false;
        _failedToSeeTarget = false;
        _currentSpawnArcRadius = SpawnArcRadius;
        _lastStateChange = Time.time;
        Rigidbody body = NPC.GetComponent<Rigidbody>();
        if ((bool)body)
        {
            // Freezes every position and rotation axis, so physics never moves the NPC. Placement
            // goes through the motor or the transform in MoveToNewSpawnLocation.
            body.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ;
        }
        if ((bool)BodyCollider)
        {
            // The body collider and renderers are off only while Burrowed.
            BodyCollider.enabled = CurrentState != State.Burrowed;
        }
        SetRenderState(CurrentState != State.Burrowed);
        switch (CurrentState)
        {
            default:
                return;
            case State.AboveGround:
                // Each state waits a set delay before its first step. AboveGround waits
                // ProjectileLaunchDelay before it first tries to fire.
                _nextAction = Time.time + ProjectileLaunchDelay;
                return;
            case State.Unburrowing:
                _nextAction = Time.time + UnburrowDuration;
                CreateMound();
                return;
            case State.Burrowing:
                _nextAction = Time.time + BurrowFinishDelay;
                return;
            case State.Burrowed:
                _nextAction = Time.time + BurrowDuration;
                ClearMound();
                return;
        }
    }

    private void OnTargetChanged(NPCTargetChangedEvent e)
    {
        // A target that arrives before the shot pushes the launch back by ProjectileLaunchDelay
        // again.
        if ((bool)e.NPC.Target && CurrentState == State.AboveGround && !_launchedProjectile)
        {
            _nextAction = Time.time + ProjectileLaunchDelay;
        }
    }

    private void UpdateAboveGround(float deltaTime)
    {
        if (!NPC.Target)
        {
            return;
        }
        if (_launchedProjectile)
        {
            // After the shot, or after giving up on a hidden target, it burrows once _nextAction
            // passes.
            if (Time.time > _nextAction)
            {
                CurrentState = State.Burrowing;
            }
            return;
        }
        Vector3 toTarget = NPC.Target.transform.position - NPC.transform.position;
        if (NPC.LookRotationIsHorizontal)
        {
            toTarget.y = 0f;
        }
        // Keeps turning toward the target while it waits for the launch delay.
        NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(toTarget), RotationSpeed * Time.deltaTime);
        if (!(Time.time > _nextAction))
        {
            return;
        }
        Vector3 traceStart = NPC.Target.transform.position + RayToTargetTraceOffset;
        Vector3 from = base.transform.position + RayToTargetTraceOffset;
        Vector3 toSelf = from - traceStart;
        float magnitude = toSelf.magnitude;
        // Line of sight runs from the target toward this NPC, both points raised by
        // RayToTargetTraceOffset. It counts as clear when nothing is hit or the first hit is this
        // NPC. TriggerAttack starts the animation, and the projectile itself leaves through
        // OnAttack.
        if (!Physics.Raycast(traceStart, toSelf, out var hitInfo, magnitude, -1) || hitInfo.transform == base.transform)
        {
            _launchedProjectile = true;
            _nextAction = Time.time + BurrowBeginDelayAfterProjectileLaunch;
            NPC.Visual.TriggerAttack();
        }
        else if (_failedToSeeTarget)
        {
            if (Time.time > _failTime)
            {
                // Gives up without firing. _nextAction is already in the past, so Burrowing starts
                // on the next update. For example, first blocked at t=10, it stops trying after
                // t=13.
                _launchedProjectile = true;
            }
        }
        else
        {
            _failedToSeeTarget = true;
            _failTime = Time.time + MaximumWaitDurationWhenTargetIsHidden;
        }
    }

    private bool ValidateHitForLanding(RaycastHit hit, bool checkRadius = true)
    {
        // The hit surface's normal.y must be at least MinimumSurfaceNormal; 0.707 allows slopes up
        // to about 45°.
        if (hit.normal.y < MinimumSurfaceNormal)
        {
            return false;
        }
        if (!(hit.collider is MeshCollider))
        {
            return false;
        }
        // Moving rigidbodies and Platforms are rejected as landing ground.
        if ((bool)hit.rigidbody)
        {
            if (!hit.rigidbody.isKinematic)
            {
                return false;
            }
            if ((bool)hit.rigidbody.GetComponent<Platform>())
            {
                return false;
            }
        }
        if (checkRadius)
        {
            for (int i = 0; i < EdgeTraces; i++)
            {
                // Spaces the edge probes by i/(EdgeTraces-1) of a full turn. With 6 probes the
                // angles are 0, 72, 144, 216, 288 and 360°.
                float f = (float)i / (float)(EdgeTraces - 1);
                f *= 360f;
                Vector3 edgePoint = hit.point + Quaternion.AngleAxis(f, Vector3.up) * Vector3.forward * MinimumSurfaceRadius + Vector3.up * EdgeTraceHeight;
                // Each probe starts MinimumSurfaceRadius out and EdgeTraceHeight up, and casts
                // down EdgeTraceDistance, ignoring the NPC's own layer. A miss or an unsuitable
                // hit rejects the spot.
                if (Physics.Raycast(edgePoint, Vector3.down, out var hitInfo, EdgeTraceDistance, ~(1 << base.gameObject.layer)))
                {
                    if (!ValidateHitForLanding(hitInfo, checkRadius: false))
                    {
                        return false;
                    }
                    continue;
                }
                return false;
            }
        }
        return true;
    }

    private bool MoveToNewSpawnLocation()
    {
        if ((bool)NPC.Target)
        {
            // Picks a point MinSpawnDistanceFromPlayer to MaxSpawnDistanceFromTarget from the
            // target, in a direction within ±_currentSpawnArcRadius degrees of world forward.
            Quaternion spread = Quaternion.AngleAxis(UnityEngine.Random.Range(-_currentSpawnArcRadius, _currentSpawnArcRadius), Vector3.up);
            float distance = UnityEngine.Random.Range(MinSpawnDistanceFromPlayer, MaxSpawnDistanceFromTarget);
            Vector3 spawnPoint = NPC.Target.transform.position + spread * Vector3.forward * distance;
            if (Physics.Raycast(spawnPoint + Vector3.up * TraceHeight, Vector3.down, out var hitInfo, TraceDistance, ~(1 << base.gameObject.layer)) && ValidateHitForLanding(hitInfo))
            {
                if ((bool)NPC.ActiveMotor)
                {
                    NPC.ActiveMotor.Position = hitInfo.point;
                }
                else
                {
                    base.transform.position = hitInfo.point;
                }
                return true;
            }
        }
        else
        {
            // With no target it reports success without moving, so it unburrows in place.
            return true;
        }
        // Each failure widens the arc by SpawnArcRadiusGrowthOnFailure, up to
        // MaximumSpawnArcRadius. Three failures from 45 give 48. OnStateChanged resets it.
        _currentSpawnArcRadius = Mathf.Min(_currentSpawnArcRadius + SpawnArcRadiusGrowthOnFailure, MaximumSpawnArcRadius);
        return false;
    }

    private void UpdateUnburrowing(float deltaTime)
    {
        if (!(Time.time > _nextAction))
        {
            return;
        }
        if (_readyToBeAboveGround)
        {
            CurrentState = State.AboveGround;
        }
        else
        {
            // A two-step wait. After UnburrowDuration, an NPC with a target plays its alert for
            // AlertDurationWhileUnburrowing. Without a target, _nextAction stays in the past and
            // it goes above ground on the next update.
            _readyToBeAboveGround = true;
            if ((bool)NPC.Target)
            {
                _nextAction = Time.time + AlertDurationWhileUnburrowing;
                NPC.Visual.TriggerAlert();
            }
        }
    }

    private void UpdateBurrowing(float deltaTime)
    {
        if (!(Time.time > _nextAction))
        {
            return;
        }
        if (_beganBurrowAnim)
        {
            // After BurrowFinishDuration it also waits for any animator state tagged Transitioning
            // to finish.
            if (!CheckIfIsTransitioning())
            {
                CurrentState = State.Burrowed;
            }
        }
        else
        {
            _beganBurrowAnim = true;
            _nextAction = Time.time + BurrowFinishDuration;
            // The burrow animation starts only after BurrowFinishDelay has passed in the Burrowing
            // state.
            NPC.Visual.TriggerAnim(BurrowAnimTrigger);
        }
    }

    private void UpdateBurrowed(float deltaTime)
    {
        // After BurrowDuration it tries one spawn spot per update until one passes, then starts
        // unburrowing.
        if (Time.time > _nextAction && MoveToNewSpawnLocation())
        {
            CurrentState = State.Unburrowing;
            NPC.Visual.TriggerAnim(UnburrowAnimTrigger);
        }
    }

    private void Update()
    {
        if (NPC.State == NPCState.Stunned)
        {
            // While stunned, each frame restarts burrowing at its first step with no delay.
            CurrentState = State.Burrowing;
            _beganBurrowAnim = false;
            _nextAction = Time.time;
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        switch (CurrentState)
        {
            case State.AboveGround:
                UpdateAboveGround(deltaTime);
                break;
            case State.Unburrowing:
                UpdateUnburrowing(deltaTime);
                break;
            case State.Burrowing:
                UpdateBurrowing(deltaTime);
                break;
            case State.Burrowed:
                UpdateBurrowed(deltaTime);
                break;
        }
    }
}
