using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using LT;

// PlatformSinkingBobbing enables bobing on sink platforms
public class PlatformSinkingBobbing : Platform
{
    //What sets player on platform
    public float RiseDelay = 0.1f;

    //How fast is bob
    public float BobSpeed = 3f;

    //Base initial delay on bounce
    public float BobDelay = 0.1f;

    //Initial bounce height
    public float BobLandHeight = 0.15f;

    //Available bob height
    public float BobSineHeight = 0.1f;

    //Lateral bob shift
    public float BobOffset = 0.1f;

    //Main Smoothes
    public float BaseLerpSpeed = 4.0f;

    //bob lerp speed
    public float BobLerpSpeed = 0.5f;

    //bob max move speed
    public float MaxBobMoveSpeed = 0.1f;

    //on Land wobble duration after bob
    public float LandWobbleDuration = 3f;

    //Wobble per landing height
    public float LandWobbleHeight = 0.2f;

    //Wobble per landing frequency
    public float LandWobbleFrequency = 2f;

    //Sinking movement
    public Vector3 SinkOffset = Vector3.down * 0.25f;

    //Just internal
    private Vector3 _initialPosition;
    private Vector3 _bobOffsetTarget;
    private Vector3 _bobOffset;
    private float _initialLand;  // Last on land time
    private float _sinkTime = -1f; // Last sink on ground time

    // Unique timing offset (so each platform sinks at different times)
    private float _timeOffset;

    protected override void Start()
    {
        base.Start();
        _initialPosition = transform.localPosition;
        _timeOffset = Random.value * BobSpeed;   // random per-platform
    }

    private void OnTouch()
    {
        // We reset _initialLand mainly when sinkTime happened earlier than initialLand with BobDelay
        // Usual platform call
        if (Time.time > Mathf.Max(_sinkTime + RiseDelay, _initialLand + BobDelay))
        {
            _initialLand = Time.time;
        }

        // Last sink on ground
        _sinkTime = Time.time;
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        OnTouch();
    }

    protected override void OnPlayerStay(PlayerController player)
    {
        OnTouch();
    }

    private void OnCollisionStay(Collision collision)
    {
        EvaluateCollisionStay(collision); // sets OnGround from base collision
    }

    protected override void Simulate(float delta)
    {
        Vector3 lastPosition = transform.localPosition;

        // sin wave offset
        Vector3 targetPosition = _initialPosition;
        // Remapped from -1..1 to 0..1, so the idle bob only rises above the start position;
        // BobSpeed 3 gives a period of 2/3 s.
        float sineValue = (Mathf.Sin(BobSpeed * (Time.time + _timeOffset) * Mathf.PI) + 1.0f) * 0.5f;
        targetPosition.y += BobSineHeight * sineValue;

        // lateral drift target
        if ((_bobOffsetTarget - _bobOffset).sqrMagnitude < 0.01f)
        {
            _bobOffsetTarget = UnityEngine.Random.insideUnitSphere * BobOffset;
            _bobOffsetTarget.y = 0f;
        }
        else
        {
            float moveDistance = (_bobOffsetTarget - _bobOffset).magnitude;
            // The drift speed is proportional to the remaining distance but capped at
            // MaxBobMoveSpeed units per second.
            moveDistance = Mathf.Min(moveDistance * BobLerpSpeed, MaxBobMoveSpeed);
            _bobOffset = Vector3.MoveTowards(_bobOffset, _bobOffsetTarget, moveDistance * Time.deltaTime);
        }
        targetPosition += _bobOffset;

        if (Time.time < _initialLand + BobDelay)
        {
            // fade runs from 0 to 1 over BobDelay seconds after landing.
            float fade = (Time.time - _initialLand) / BobDelay;
            float bobSineHeight;
            if (fade < 0.4f)
            {
                // In the first 40 percent of the bounce, sin(fade/0.8 * π) rises from 0 to 1
                // (reaching 0.4/0.8 = 0.5 of a half wave) and lifts the platform by BobLandHeight.
                fade = fade / 0.8f;
                bobSineHeight = Mathf.Sin(fade * Mathf.PI);
                targetPosition.y += BobLandHeight * bobSineHeight;
            }
            else
            {
                // The remaining 60 percent is remapped to 0..1 and eases from the bounce height
                // down to the sink depth.
                fade = (fade - 0.4f) / 0.6f;
                bobSineHeight = HelperFunctions.CalculateSineLerpProgress(fade);
                float height = Mathf.Lerp(BobLandHeight, SinkOffset.y, bobSineHeight);
                targetPosition.y += height;
            }

            // During a small jump the player's vertical velocity is zeroed for the whole bounce,
            // keeping the player on the rising platform.
            if (PlayerController.Instance.HasDonePartialJump)
            {
                var vel = PlayerController.Instance.GetComponent<Rigidbody>().velocity;
                vel.y = 0f;
                PlayerController.Instance.GetComponent<Rigidbody>().velocity = vel;
            }
            // Setting the start equal to the target during the bounce makes the lerp below snap
            // straight to it.
            lastPosition = targetPosition;
        }
        // sink
        else if (Time.time < _sinkTime + RiseDelay)
        {
            targetPosition += SinkOffset;

            float startTime = _initialLand + BobDelay;
            if (Time.time < startTime + LandWobbleDuration)
            {
                // The wobble amplitude falls linearly from full to zero over LandWobbleDuration
                // seconds after the bounce ends.
                float p = 1.0f - (Time.time - startTime) / LandWobbleDuration;
                float parameter = (Time.time - startTime) * LandWobbleFrequency * Mathf.PI;

                targetPosition.y += LandWobbleHeight * Mathf.Sin(parameter) * p;
            }
        }

        // The blend factor is BaseLerpSpeed times deltaTime; at 4 and 60 fps, each frame moves
        // about 7 percent of the way.
        Vector3 position = Vector3.Lerp(lastPosition, targetPosition, BaseLerpSpeed * Time.deltaTime);
        SetLocalPosition(position);
    }
}
