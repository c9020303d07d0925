/*
 * Drives a ground walker's rigidbody toward a waypoint on the horizontal plane. ApplyMotor can
 * first probe the ground ahead through an EdgeDetector, stopping at edges or lifting the body onto
 * low ledges. It then turns toward the target at a capped rate and moves the horizontal velocity
 * toward the desired velocity, leaving vertical velocity to physics. When the visual uses root
 * animation, the computed velocity goes to the animation instead of the rigidbody and is fed back
 * in as the next frame's starting velocity. A run particle is switched on and off from the
 * resulting speed.
 */
using Playful.SuperLucky.NPCs;
using UnityEngine;

public class GroundWaypointMotor : NPCWaypointMotor
{
    public float RotationSpeed = 270;
    public bool ClimbSmallLedges = true;
    public float LedgeClimbHeight = 1;
    public float LedgeClimbSpeed = 4;
    public float MinimumClimbYNormal = 0.707f;
    public float EdgeDetectionDistance = 1.0f;
    public float MinimumSpeedForRunParticle = 2;
    public ParticleSystem RunParticle;
    public bool DoNotSlowDownWhileChasing = false;

    EdgeDetector _edgeDetector;

    Quaternion _currentRotation;

    public bool IsCloseToEdge
    {
        // The null check covers the time before Start has created the detector.
        get { return (_edgeDetector != null && _edgeDetector.IsCloseToEdge); }
    }

    public const float ContactKeepDuration = 0.1f;
    public const float HorizontalThreshold = 0.5f;
    Vector3 _lastContactNormal = new Vector3(0, 1, 0);
    float _lastContactTime = -ContactKeepDuration;

    Vector3 _rootMotionVelocity;

    Rigidbody _body;

    void Start()
    {
        _edgeDetector = HelperFunctions.EnsureComponent<EdgeDetector>(this);
        _body = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Keeps, for up to ContactKeepDuration, the most horizontal contact normal from a collision
    /// with a non-kinematic body at least as heavy as this one.
    /// </summary>
    void ProcessCollision(Collision collision)
    {
        // clear contact normal after time
        if (Time.time > _lastContactTime + ContactKeepDuration)
            _lastContactNormal.Set(0, 1, 0);

        if (collision.rigidbody != null && !collision.rigidbody.isKinematic && collision.rigidbody.mass >= GetComponent<Rigidbody>().mass)
        {
            // collided with a masky thing, mark it for counter movement
            // prefer horizontal contacts
            bool foundSomething = false;
            for (int i = 0; i < collision.contacts.Length; ++i)
            {
                ContactPoint cp = collision.contacts[i];
                float verticalCheck = Mathf.Abs(cp.normal.y);
                // The stored normal starts straight up, so a contact replaces it only if its
                // absolute y is under 0.5 and lower than the stored one; the most sideways contact
                // wins.
                if (verticalCheck < HorizontalThreshold && verticalCheck < Mathf.Abs(_lastContactNormal.y))
                {
                    _lastContactNormal = cp.normal;
                    _lastContactTime = Time.time;
                    foundSomething = true;
                }
            }

            // Adding or subtracting transform.right pushes the normal further toward the side it
            // already leans.
            if (foundSomething)
            {
                // push the contact normal to the right or left of our direction
                if (Vector3.Dot(transform.right, _lastContactNormal) < 0)
                    _lastContactNormal -= transform.right;
                else
                    _lastContactNormal += transform.right;
            }
        }
    }

    public override void ApplyMotor(Vector3 targetPoint, float deltaTime)
    {
        if (_body == null)
            return;

        if (CanChangeVelocity)
        {
            Vector3 velocity = _body.velocity;
            if (NPC.Visual.IsRootAnimation)
                velocity = _rootMotionVelocity;
            velocity.y = 0;

            Vector3 targetVector = targetPoint - Position;
            // This is measured before the edge adjustments below, so turning and slowing still
            // follow the original waypoint.
            targetVector.y = 0;

            // edge detection

            bool isCloseToEdge = false;
            if (NPC.CaresAboutFallingAllTheTime || (NPC.CaresAboutFallingWithTarget && NPC.Target != null))
            {
                // The probe point lies EdgeDetectionDistance ahead along the current facing, not
                // toward the target.
                _edgeDetector.Evaluate(Position + Rotation * Vector3.forward * EdgeDetectionDistance);
                if (_edgeDetector.IsCloseToEdge)
                {
                    // We are close to an edge and we care about such things
                    targetPoint = _edgeDetector.GroundPosition;
                    NPC.SetTargetSpeed(0);

                    isCloseToEdge = true;
                }
                else if (_edgeDetector.GroundNormal.y > MinimumClimbYNormal)
                {
                    // Not close to an edge, the ahead pos is ok, but slope might be higher
                    if (_edgeDetector.GroundPosition.y > Position.y)
                    {
                        // It's higher alright
                        if (_edgeDetector.GroundPosition.y - Position.y < LedgeClimbHeight)
                        {
                            // It's climbable. Pooof!
                            targetPoint.y = _edgeDetector.GroundPosition.y;

                            // The climb branch runs only when the ground ahead has a normal y
                            // above 0.707 (about a 45-degree slope) and is higher, but by less
                            // than LedgeClimbHeight.
                            float maxDistToMove = LedgeClimbSpeed * deltaTime;
                            // The lift is capped per frame: a 0.5 rise with LedgeClimbSpeed 4 and
                            // deltaTime 0.02 moves up 0.08 each frame until level.
                            Position += Vector3.up * Mathf.Min(_edgeDetector.GroundPosition.y - Position.y, maxDistToMove);
                        }
                    }
                }
            }

            NPC.IsCloseToEdge = isCloseToEdge;

            // rotation
            Quaternion rotation;
            if (RotationEnabled)
            {
                Quaternion targetRotation = targetVector.sqrMagnitude > 0.1f ? Quaternion.LookRotation(targetVector, NPC.UpVector) : Rotation;
                rotation = Quaternion.RotateTowards(Rotation, targetRotation, RotationSpeed * deltaTime);
            }
            else
            {
                rotation = Rotation;
            }

            // velocity
            Vector3 forward = isCloseToEdge ? (targetPoint - Position).normalized : rotation * Vector3.forward;

            float speedModMagnitude;
            if (NPC.Target != null && DoNotSlowDownWhileChasing)
            {
                speedModMagnitude = 1;
            }
            else
            {
                // The factor slows the NPC within 1 unit of the waypoint, so at 0.4 away it gets
                // 40% of TargetSpeed. At an edge the heading points at the detected ground
                // position and the factor stays 1.
                speedModMagnitude = isCloseToEdge ? 1 : Mathf.Min(targetVector.magnitude, 1);
            }

            // speed adjustment check
            Vector3 targetVelocity = forward * TargetSpeed * speedModMagnitude;

            float acceleration = targetVelocity.sqrMagnitude > velocity.sqrMagnitude ? Acceleration : Deceleration;
            velocity = Vector3.MoveTowards(velocity, targetVelocity, acceleration * deltaTime);
            
            // set desired moving speed
            velocity.y = _body.velocity.y;

            // velocity.y was just restored from the rigidbody, so gravity and falls are not
            // overwritten by the horizontal steering.
            if (!NPC.Visual.IsRootAnimation)
            {
                _body.velocity = velocity;
            }
            else
            {
                // This speed includes the vertical component restored above.
                NPC.Visual.CurrentRootAnimationSpeed = velocity.magnitude;
                _rootMotionVelocity = velocity;
            }

            // set rotation
            if (RotationEnabled)
            {
                Rotation = rotation;
            }
        }

        if (RunParticle != null)
        {
            var emission = RunParticle.emission;
            Vector3 velocity = _body.velocity;
            if (NPC.LookRotationIsHorizontal) // hack to catch NPCs that probably don't want the run particle
                velocity.y = 0;
            // Squared values are compared, so the default threshold of 2 means a squared speed of
            // 4.
            emission.enabled = velocity.sqrMagnitude >= MinimumSpeedForRunParticle * MinimumSpeedForRunParticle;
        }
    }

    void OnDrawGizmos() 
    {
        if (!Application.isPlaying)
            return;

        if (NPC == null)
            return;

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, NPC.Waypoint);
        Gizmos.DrawWireSphere(NPC.Waypoint, 1);
    }
}
