/*
 * Holds the player's rolling ball at a fixed point and later throws it off again. A grab starts
 * either from a BounceInteractionEvent raised on this element, which is cached, or from a collider
 * entering this object's trigger. While the player is held, Update pins them to the grab point
 * each frame and releases on jump or action input. A configured shared trigger can also force a
 * release. Release unparents and unlocks the ball and hands it a bounce event, reusing the cached
 * one when the grab came from a bounce.
 */
using Playful.Unity.Events;
using Playful.Unity.Debug;

using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Gameplay.Physics;
using Playful.SuperLucky.EditorHelpers;
using Playful.SuperLucky.Interactions;

using Playful;
using Playful.Events;
using UnityEngine;

public class GhostGrab : Element
{
    [SerializeField]
    [Tooltip("If false, player placed at this gameobject's position")]
    private bool _grabPositionOverride;

    [SerializeField]
    private Transform _grabOverridePosition;

    private PlayerRollingMotor _grabbedPlayer;

    [SerializeField]
    private string _triggerToSendOnGrab;

    [SerializeField]
    private string _triggerToForceRelease;

    [SerializeField]
    private float _forceMagnitude = 12.0f;

    [SerializeField]
    private float _strongForceMagnitude = 24.0f;

    [SerializeField]
    [Tooltip("Grabs on entry to trigger on this GO. As opposed to collision with PlatformBounce GO.")]
    private bool _grabOnTrigger = true;

    private BounceInteractionEvent _cachedBounceEvent;

    private void Start()
    {
        Events.RegisterEventHandler<BounceInteractionEvent>(OnBounceInteractionEvent);

        if (!string.IsNullOrEmpty(_triggerToForceRelease))
        {
            SharedTrigger.Listen(this, Release, _triggerToForceRelease);
        }
    }

    private void OnBounceInteractionEvent(BounceInteractionEvent e)
    {
        _cachedBounceEvent = e;
        Grab(e.SourceObject);
    }

    public void Grab(GameObject other)
    {
        // Only one player is held at a time, and further grabs are ignored until Release clears
        // _grabbedPlayer.
        if (_grabbedPlayer != null)
            return;

        PlayerRollingMotor playerMotor = other.GetComponent<PlayerRollingMotor>();

        if (playerMotor != null)
        {
            playerMotor.LockBall(true);

            // The player stays a child of this object until Release sets its parent back to null.
            other.transform.parent = transform;

            _grabbedPlayer = playerMotor;

            if (!string.IsNullOrEmpty(_triggerToSendOnGrab))
            {
                SharedTrigger.Send(this, _triggerToSendOnGrab, gameObject);
            }
        }
    }

    void Update()
    {
        if (_grabbedPlayer != null)
        {
            // _grabOverridePosition is read only when _grabPositionOverride is set, so it must be
            // assigned in that case.
            _grabbedPlayer.transform.position = _grabPositionOverride ? _grabOverridePosition.position : transform.position;
            if (PlayerController.Instance.Input.JumpDown || PlayerController.Instance.Input.ActionButtonDown)
            {
                Release();
            }
        }
    }

    private void Release()
    {
        if (_grabbedPlayer == null)
            return;

        _grabbedPlayer.transform.parent = null;
        _grabbedPlayer.LockBall(false);

        // Pushes horizontally away from the ghost's centre. With no grab override the player sits
        // at that centre, so the ghost's forward is used instead.
        Vector3 direction = _grabbedPlayer.transform.position - transform.position;

        direction.y = 0;

        if (direction.sqrMagnitude < Vector3.kEpsilon)
        {
            direction = transform.forward;
            direction.y = 0;
        }

        direction.Normalize();

        // A grab that came through OnBounceInteractionEvent reuses that original event, so the
        // direction and forces computed above apply only when no bounce event was cached.
        BounceInteractionEvent bounceEvent = _cachedBounceEvent ?? new BounceInteractionEvent(this, direction, _forceMagnitude, _strongForceMagnitude);

        _grabbedPlayer.OnBounceInteraction(bounceEvent);

        // Clearing both fields lets the next Grab succeed and keeps a later trigger grab from
        // reusing this bounce event.
        _grabbedPlayer = null;
        _cachedBounceEvent = null;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (_grabOnTrigger)
        {
            Grab(other.gameObject);
        }
    }

    private void OnDrawGizmos()
    {
        VisualLinkManager.DrawOutputTrigger(_triggerToSendOnGrab, this);
        VisualLinkManager.DrawInputTrigger(_triggerToForceRelease, this);
    }
}
