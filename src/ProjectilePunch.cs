using UnityEngine;

/// <summary>
/// Punches a loose piece of an NPC (a helmet, ...) away: it gets a body if it has none and flies off
/// along the direction with an upward lift.
/// </summary>
public static class ProjectilePunch
{
    public const float PunchSpeed = 10f;
    public const float PunchLift = 5f;

    public static void PunchNPC(Component source, Component target, Vector3 direction)
    {
        if (target == null)
            return;

        Rigidbody body = target.GetComponent<Rigidbody>();
        if (body == null)
            body = target.gameObject.AddComponent<Rigidbody>();

        body.isKinematic = false;
        body.velocity = direction.normalized * PunchSpeed + Vector3.up * PunchLift;
    }
}
