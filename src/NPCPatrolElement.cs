using UnityEngine;

/// <summary>
/// Controller that walks an NPC around its patrol points in order, turning back to the first after the last.
/// </summary>
public class NPCPatrolElement : NPCControllerElement
{
    public Transform[] PatrolPoints = new Transform[0];
    public float PatrolSpeed = 2f;
    public const float ArrivalDistance = 0.5f;

    private int _patrolIndex;

    public override void DoUpdate(float deltaTime)
    {
        if (PatrolPoints == null || PatrolPoints.Length == 0)
            return;

        _patrolIndex %= PatrolPoints.Length;
        Transform point = PatrolPoints[_patrolIndex];
        if (point == null)
            return;

        Vector3 offset = point.position - transform.position;
        offset.y = 0f;
        if (offset.sqrMagnitude < ArrivalDistance * ArrivalDistance)
            _patrolIndex = (_patrolIndex + 1) % PatrolPoints.Length;

        NPC.Waypoint = PatrolPoints[_patrolIndex].position;
        NPC.SetTargetSpeed(PatrolSpeed);
        NPC.ApplyMotor(deltaTime);
    }
}
