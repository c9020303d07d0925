using UnityEngine;

/// <summary>
/// Passive controller that wanders around where the NPC started: it picks a new point within
/// WanderRadius TwitchSpeed times a second and walks to it at WanderSpeed.
/// </summary>
public class NPCGroundWanderingController : NPCControllerElement
{
    public float WanderRadius = 3f;
    public float WanderSpeed = 2f;
    public float TwitchSpeed = 0.5f;

    private Vector3 _home;
    private float _nextTwitch;

    private void Start()
    {
        _home = transform.position;
        NPC.Waypoint = _home;
    }

    public override void DoUpdate(float deltaTime)
    {
        if (!enabled)
            return;

        if (Time.time >= _nextTwitch)
        {
            Vector2 offset = Random.insideUnitCircle * WanderRadius;
            NPC.Waypoint = _home + new Vector3(offset.x, 0f, offset.y);
            _nextTwitch = Time.time + (TwitchSpeed > 0f ? 1f / TwitchSpeed : float.PositiveInfinity);
        }

        NPC.SetTargetSpeed(WanderSpeed);
        NPC.ApplyMotor(deltaTime);
    }
}
