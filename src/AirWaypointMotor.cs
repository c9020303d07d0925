/*
 * Steers a rigidbody flyer toward a waypoint each time ApplyMotor runs. The target is raised and
 * lowered by a sine bob, and the rigidbody velocity is moved toward a desired velocity at the
 * acceleration or deceleration rate. While the NPC moves, it turns toward the bobbed offset at a
 * capped rate.
 */
using Playful.SuperLucky.NPCs;
using UnityEngine;

public class AirWaypointMotor : NPCWaypointMotor
{
    public float RotationSpeed = 90;
    public float BobHeight = 0.25f;
    public float BobFrequency = 1;
    public Vector3 AccelerationDamping = new Vector3(0, 0.75f, 0);
    public bool UseForwardForVelocity = false;

    public const float MinSpeedToLook = 0.5f;

    float _sineOffset = 0;

    void Start()
    {
        // A random phase per instance keeps flyers that start together from bobbing in step.
        _sineOffset = Random.value * 100;
    }

    public override void ApplyMotor(Vector3 targetPoint, float deltaTime)
    {
        if (CanChangeVelocity)
        {
            Vector3 velocity = GetComponent<Rigidbody>().velocity;
            // The bob period is 2 / BobFrequency seconds, so the defaults swing 0.25 above and
            // below the target every 2 s.
            Vector3 bob = Vector3.up * Mathf.Sin(BobFrequency * Mathf.PI * (Time.time + _sineOffset)) * BobHeight;
            Vector3 offset = targetPoint + bob - GetComponent<Rigidbody>().position;
            Vector3 targetVelocity;

            // Clamping the offset to length 1 gives full TargetSpeed at 1 unit or more away and
            // proportionally less closer in, e.g. half speed at 0.5 away.
            if (UseForwardForVelocity)
                targetVelocity = transform.forward * TargetSpeed;
            else
                targetVelocity = Vector3.ClampMagnitude(offset, 1) * TargetSpeed;

            float acceleration = targetVelocity.sqrMagnitude > velocity.sqrMagnitude ? Acceleration : Deceleration;

            // Each damped axis keeps only (1 - factor) of this frame's change: with y at 0.75, a y
            // step of 0.4 becomes 0.1.
            Vector3 oldVelocity = velocity;
            velocity = Vector3.MoveTowards(velocity, targetVelocity, acceleration * deltaTime);

            // Apply damping to the velocity according to AccelerationDamping (i.e. increasing the acceleration along certain axes)
            velocity += Vector3.Scale((oldVelocity - velocity), AccelerationDamping);

            GetComponent<Rigidbody>().velocity = velocity;

            // MinSpeedToLook is compared with the squared speed, so turning needs a speed above
            // about 0.71.
            if (RotationEnabled && velocity.sqrMagnitude > MinSpeedToLook)
            {
                Vector3 lookVector = offset;
                if (NPC.LookRotationIsHorizontal)
                    lookVector.y = 0;
                if (lookVector.sqrMagnitude < 0.1f)
                    lookVector = transform.forward;
                Rotation = Quaternion.RotateTowards(Rotation, Quaternion.LookRotation(lookVector, NPC.UpVector), RotationSpeed * deltaTime);
            }
        }
    }
}
