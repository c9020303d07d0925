/*
 * An NPC acts as a hazard platform that pulses on a clock. Update steps it from Normal into Spike,
 * then back to Normal after TimeToCalm. Normal lasts until the next pulse boundary, so platforms
 * with the same interval pulse together unless TimeOffset differs. OnAttackBegin and OnAttackEnd
 * turn damage on and off through SwitchToDamage. Start makes this the active controller with an
 * air waypoint motor and makes sure there is at least one patrol point.
 */
using LT;
using UnityEngine;

public class NPCDamagePlatformController : NPCPatrolElement
{
    public enum ControllerState
    {
        Normal,
        Angry,
        Spike
    }

    [Tooltip("Time offset so that we can get angry at a different time as something with the same pulse interval")]
    public float TimeOffset;

    public float TimeUntilDamage = 0.75f;

    public float TimeToCalm = 2.5f;

    [Tooltip("How often we should get angry")]
    public float PulseInterval = 2f;

    public ControllerState State;

    public SphereCollider DamageCollider;

    private NPCVisualElement visual;

    private ResponseKillsPlayerOnHitElement _killPlayerOnHit;

    private ResponseDiesBySquishingElement _diesBySquishing;

    private bool _diesOnTailSwipe;

    private bool _canBeStunned;

    private float _resetRadius;

    private float _nextStateChange;

    private float CalculateNextRage()
    {
        // Rounds up to the next multiple of PulseInterval. With interval 2, offset 0.5 and time
        // 5.3, ceil(2.65) is 3, giving 6.5.
        return Mathf.Ceil(Time.time / PulseInterval) * PulseInterval + TimeOffset;
    }

    private void Awake()
    {
        _killPlayerOnHit = GetComponent<ResponseKillsPlayerOnHitElement>();
        _diesBySquishing = GetComponent<ResponseDiesBySquishingElement>();
    }

    private void Start()
    {
        visual = GetComponent<NPCVisualElement>();
        AirWaypointMotor motor = GetComponent<AirWaypointMotor>();
        NPC.ActiveController = this;
        NPC.ActiveMotor = motor;
        NPC.Waypoint = base.transform.position;
        // With no patrol points, one is created at the spawn position.
        if (PatrolPoints.Length == 0)
        {
            GameObject patrolPoint = new GameObject("_enemyPatrolPoint");
            patrolPoint.transform.position = base.transform.position;
            PatrolPoints = new Transform[1];
            PatrolPoints[0] = patrolPoint.transform;
        }
        // Cached so that SwitchToDamage(false) restores the original stun setting.
        _canBeStunned = NPC.CanBeStunned;
    }

    private void Update()
    {
        // _nextStateChange starts at 0, so the first Update gets angry at once.
        if (!(Time.time > _nextStateChange))
        {
            return;
        }
        switch (State)
        {
            default:
                return;
            case ControllerState.Normal:
                GetAngry();
                return;
            case ControllerState.Angry:
                // GetAngry moves straight on to Spike. This branch runs only when State is set to
                // Angry from outside.
                DoSpikeState();
                return;
            case ControllerState.Spike:
                DoNormalState();
                return;
        }
    }

    private void GetAngry()
    {
        State = ControllerState.Angry;
        // Zeroed before DoSpikeState sets the real calm time.
        _nextStateChange = 0f;
        DoSpikeState();
    }

    private void DoSpikeState()
    {
        State = ControllerState.Spike;
        if ((bool)visual)
        {
            visual.TriggerAttack();
        }
        _nextStateChange = Time.time + TimeToCalm;
    }

    private void DoNormalState()
    {
        // As in DoSpikeState, the visual element is only used when it exists.
        if ((bool)visual)
        {
            visual.ResetTrigger("React");
            visual.ResetTrigger("Attack");
        }
        State = ControllerState.Normal;
        _nextStateChange = CalculateNextRage();
    }

    private void OnAttackBegin()
    {
        SwitchToDamage(damage: true);
    }

    private void OnAttackEnd()
    {
        SwitchToDamage(damage: false);
    }

    public void SwitchToDamage(bool damage)
    {
        // While damaging, kill-on-hit and the damage collider are on, squishing is off and stun is
        // blocked. Turning damage off reverses each of these.
        if ((bool)_killPlayerOnHit)
        {
            _killPlayerOnHit.enabled = damage;
        }
        if ((bool)_diesBySquishing)
        {
            _diesBySquishing.enabled = !damage;
        }
        if (damage)
        {
            NPC.CanBeStunned = false;
        }
        else
        {
            NPC.CanBeStunned = _canBeStunned;
        }
        if ((bool)DamageCollider)
        {
            DamageCollider.enabled = damage;
        }
    }
}
