/*
 * Moves an NPC by discrete hops instead of steering. ApplyMotor launches a hop toward a clamped
 * point whenever CanHop allows; otherwise it only turns the body toward the target. Hop sets the
 * launch velocity, and DoHopEffects marks the NPC airborne and starts effects and a looping sound.
 * Collision callbacks detect the landing, clear the airborne flag, play landing effects and
 * schedule the next hop through SetNextHop. Update separately tilts an optional visual transform
 * along the flight velocity.
 */
using Playful.SuperLucky.Gameplay;
using Playful.SuperLucky.NPCs;
using Playful.Unity.Physics;
using UnityEngine;


public class NPCHopperWaypointMotorElement : NPCWaypointMotor
{
    const float _playerRadius = 0.36f;
    const float MinTimeSinceLaunchToConsiderLanded = 0.15f;

    /// <summary>
    /// A hop needs both conditions: the NPC is not airborne, and the scheduled hop time has passed.
    /// </summary>
    bool CanHop { get { return !_launched && Time.time > _nextHop; } }

    float _lastLaunch;
    float _lastLand = float.NaN;
    bool _launched;
    float _nextHop;
    public float MinimumHopSpeed = 6;
    public float MinDelayBetweenHops = 0.35f;
    Collider _collider;
    LoopingEffect _loopingSound;

    Vector3 _hopTargetPosition;

    void SetNextHop()
    {
        // Before any landing _lastLand is NaN, so the current time is passed; afterwards the
        // landing time plus MinDelayBetweenHops is passed, and the result becomes the earliest
        // next hop.
        _nextHop = MusicClockSubscriber.TimeToNearestBeat(float.IsNaN(_lastLand) ? Time.time : _lastLand + MinDelayBetweenHops);
    }

    Rigidbody _body;

    public bool MakeFirstBounceVerticalOnly = false;
    public float VerticalOnlyBounceHeight = 4;
    bool _bounceVerticalOnlyNext = false;

    void Start()
    {
        _collider = GetComponentInChildren<Collider>();
        _body = GetComponent<Rigidbody>();


        SetNextHop();

        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnNPCTargetChanged);
    }

    void OnNPCTargetChanged(NPCTargetChangedEvent e)
    {
        // Each target change rearms the vertical-only bounce when MakeFirstBounceVerticalOnly is
        // set; Hop consumes it.
        _bounceVerticalOnlyNext = MakeFirstBounceVerticalOnly;
    }

    void OnCollisionEnter(Collision collision)
    {
        OnCollisionStay(collision);
    }

    void OnCollisionStay(Collision collision)
    {
        // Contacts in the first 0.15 s after launch are ignored, so touching the launch surface
        // does not count as landing.
        if (!_launched || Time.time < _lastLaunch + MinTimeSinceLaunchToConsiderLanded)
            return;

        bool touchedGround = false;
        for (int i = 0; i < collision.contacts.Length; ++i)
        {
            // Any contact whose normal points upward at all counts as ground.
            if (collision.contacts[i].normal.y > 0)
            {
                touchedGround = true;
                break;
            }
        }

        if (touchedGround)
        {
            _launched = false;
            _lastLand = Time.time;
            SetNextHop();
            if (NPC.Visual != null)
                NPC.Visual.TriggerAnim(LandTrigger);

            // play effects if visible
            if (_collider != null && _collider.IsVisible())
            {
                EffectUtil.PlayEffect(this, LandEffect);
                EffectUtil.PlayEffect(this, LandEffect2);
                EffectUtil.PlayEffect(this, LandEffect3);
            }

            // stop looping sound
            if (_loopingSound != null)
                _loopingSound.Stop();
        }
    }

    public string HopEffect;
    public string HopEffect2;
    public string LandEffect;
    public string LandEffect2;
    public string LandEffect3;
    public string LoopingAirborneSound;
 
    public string HopTrigger;
    public string LandTrigger;

    public Transform TransformToRotateWithVelocity;
    public float RotationLerpSpeed = 4;

    public void DoHopEffects()
    {
        _launched = true;
        EffectUtil.PlayEffect(this, HopEffect);
        EffectUtil.PlayEffect(this, HopEffect2);
        if (NPC.Visual != null)
        {
            // Clearing a pending land trigger stops it from firing after the hop trigger.
            NPC.Visual.ResetTrigger(LandTrigger);
            NPC.Visual.TriggerAnim(HopTrigger);
        }

        if (_loopingSound == null)
            _loopingSound = LoopingEffect.Create(LoopingAirborneSound, transform);
        _loopingSound.Play();
    }

    public bool InstantRotateOnHop = true;
    public float BodyLerpSpeed = 8;

    void Hop(Vector3 landingPosition)
    {
        if (_body == null)
            return;

        _lastLaunch = Time.time;

        _hopTargetPosition = landingPosition;

        // start looking at the landing point
        if (NPC.ActiveMotor.RotationEnabled && InstantRotateOnHop)
        {
            Vector3 vectorToTarget = landingPosition - transform.position;
            if (vectorToTarget.sqrMagnitude > 0.1f)
            {
                Quaternion rotToTarget = Quaternion.LookRotation(vectorToTarget);
                NPC.ActiveMotor.Rotation = rotToTarget;
            }
        }

        // calculate and launch at the position
        if (_bounceVerticalOnlyNext)
        {
            _bounceVerticalOnlyNext = false;
            // This velocity is purely upward, sized from VerticalOnlyBounceHeight and gravity's
            // magnitude, so the landing position is ignored.
            _body.velocity = Vector3.up * Ballistics.CalculateVerticalSpeed(VerticalOnlyBounceHeight, -Physics.gravity.y);
        }
        else
            HelperFunctions.LaunchAt(_body, landingPosition, true, MinimumHopSpeed);

        DoHopEffects();
    }

    public float HopDistance = 2;

    public override void ApplyMotor(Vector3 targetPoint, float deltaTime)
    {
        Vector3 direction = targetPoint - transform.position;
        direction.y = 0;

        if (CanHop)
        {
            // Hop length is capped at HopDistance on the horizontal plane.
            direction = Vector3.ClampMagnitude(direction, HopDistance);

            // The landing point is pulled back by _playerRadius toward the NPC: a target 5 away
            // with HopDistance 2 gives a landing 1.64 away.
            Hop(transform.position + direction - direction.normalized * _playerRadius);
        }
        else
        {
            if (direction.sqrMagnitude > 0.1f)
            {
                // Between hops the body only turns, blending BodyLerpSpeed times frame time toward
                // the target each frame.
                NPC.ActiveMotor.Rotation = Quaternion.Lerp(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(direction), BodyLerpSpeed * Time.deltaTime);
            }
        }
    }


    void Update()
    {
        if (TransformToRotateWithVelocity == null)
            return;

        Quaternion targetRotation;

        // Zero velocity is excluded because LookRotation then has no direction to face.
        if (_launched && _body.velocity != Vector3.zero)
        {
            targetRotation = Quaternion.LookRotation(_body.velocity);
        }
        else
        {
            // On the ground the visual eases back to the body's own rotation.
            targetRotation = transform.rotation;
        }

        TransformToRotateWithVelocity.rotation = Quaternion.Lerp(TransformToRotateWithVelocity.rotation, targetRotation, RotationLerpSpeed * Time.deltaTime);
    }


    void OnDrawGizmosSelected()
    {
        Gizmos.DrawLine(transform.position, _hopTargetPosition);
    }
}
