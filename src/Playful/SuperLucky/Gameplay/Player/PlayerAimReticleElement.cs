/*
 * Drives the companion aim reticle for the player. On its first Update it creates an
 * AimReticleState, broadcasts it in an initialization event and listens for companion collection
 * to finish. While the alternate action is held and the companion needs a reticle, it creates the
 * arrow and target indicators from prefabs, computes a launch direction and speed, draws a short
 * predicted arc and moves the target indicator to the reticle position. When the action button is
 * pressed, it sends either a go-to event for a companion interact target under the reticle or a
 * fire event at the stored reticle position.
 */
using Playful.SuperLucky.Gameplay.Npc.Companion;
using Playful.Unity.Physics;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
    using Camera = UnityEngine.Camera;
    public class PlayerAimReticleElement : Element
    {
        public enum AimType
        {
            TransformForward,
            LookDirection,
            LookTarget
        }
        public const int ArcSegments = 5;
        public const float ArcStepInterval = .05f;
        public const float XNormalMultiplier = 4f;
        public const float YNormalMultiplier = 2f;
        public const float XAngleOffset = -30f;
        public const float SpeedStep = 5f;
        /// <summary>
        /// Layer mask shared by every instance and built once on first use; zero means it has not
        /// been built yet.
        /// </summary>
        static int _traceLayer = 0;
        public AimType LookType = AimType.LookTarget;
        public float LaunchSpeed = 25f;
        public float MaximumLaunchSpeed = 60f;
        public float MaxTraceDistance = 60f;
        public Transform AimArrow;
        public Transform TargetIndicator;
        public bool HighArc;
        public bool HideAllIndicators;
        public bool HidePathToTarget;
        /// <summary>
        /// Transform hit by the latest view raycast, or null after a miss; Update uses it to decide
        /// between go-to and fire.
        /// </summary>
        public Transform LastLookTargetTransform { get; private set; }
        public Vector3 LastForward { get; private set; }
        public float LastSpeed { get; private set; }
        private AimType _baseLookType;
        private AimReticleState _reticleState;
        /// <summary>
        /// Set when the companion is sent to a collectable; it hides the reticle until the
        /// collection-completed event clears it.
        /// </summary>
        private bool _companionCollectableInProgress;

        /// <summary>
        /// Each indicator is created only while its reference is null, so repeated calls from
        /// Update create at most one of each. Both are parented to this object and start inactive
        /// so Update controls their visibility.
        /// </summary>
        private void CreateIndicators()
        {
            if (AimArrow == null)
            {
                GameObject go = GameDB.CreatePrefab("AimLineIndicator", transform.position, transform.rotation);
                if (go != null)
                {
                    AimArrow = go.transform;
                    AimArrow.parent = transform;
                    go.SetActive(false);
                }
            }

            if (TargetIndicator == null)
            {
                GameObject go = GameDB.CreatePrefab("LookTargetIndicator", transform.position, transform.rotation);
                if (go != null)
                {
                    TargetIndicator = go.transform;
                    TargetIndicator.parent = transform;
                    go.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Splits the offset to the point into horizontal distance and height, and passes gravity
        /// as a positive magnitude. While Ballistics returns NaN (no arc at this speed), the speed
        /// rises by SpeedStep up to MaximumLaunchSpeed. With 25, a step of 5 and a maximum of 60,
        /// it tries 25, 30 and so on up to 60. It returns false only if 60 still fails, leaving
        /// speed at the maximum.
        /// </summary>
        private bool CalculateLaunchAngleAndSpeed(Vector3 point, out float angle, out float speed)
        {
            Vector3 delta = point - transform.position;
            float dy = delta.y;
            delta.y = 0;
            float dx = delta.magnitude;
            speed = LaunchSpeed;
            while (float.IsNaN(angle = Ballistics.CalculateLaunchAngle(dx, dy, speed, -UnityEngine.Physics.gravity.y, HighArc)) && speed < MaximumLaunchSpeed)
            {
                speed = Mathf.Min(speed + SpeedStep, MaximumLaunchSpeed);
            }
            return !float.IsNaN(angle);
        }

        /// <summary>
        /// Casts from the main camera along its forward direction and ignores triggers. Both
        /// outcomes write the reticle position as a side effect.
        /// </summary>
        private bool GetLookTarget(out Vector3 target)
        {
            if (_traceLayer == 0)
            {
                _traceLayer |= 1 << LayerMask.NameToLayer("Default");
                _traceLayer |= 1 << LayerMask.NameToLayer("DetailSmall");
                _traceLayer |= 1 << LayerMask.NameToLayer("DetailLarge");
                _traceLayer |= 1 << LayerMask.NameToLayer("Enemy");
                _traceLayer |= 1 << LayerMask.NameToLayer("CompanionTarget");
                _traceLayer |= 1 << LayerMask.NameToLayer("Water");
            }

            Vector3 forward = Camera.main.transform.forward;

            RaycastHit hit;
            if (UnityEngine.Physics.Raycast(Camera.main.transform.position, forward, out hit, MaxTraceDistance, _traceLayer, QueryTriggerInteraction.Ignore))
            {
                _reticleState.ReticleWorldPosition = target = hit.point;

                LastLookTargetTransform = hit.transform;

                return true;
            }

            // On a miss the reticle sits at full trace distance along the view ray and
            // LastLookTargetTransform is cleared.
            _reticleState.ReticleWorldPosition = target = Camera.main.transform.position + forward * MaxTraceDistance;
            LastLookTargetTransform = null;
            return false;
        }

        /// <summary>
        /// Always sets LastForward and LastSpeed. The switch reads the LookType field, and
        /// LastSpeed defaults to LaunchSpeed unless the ballistic branch replaces it.
        /// </summary>
        private Vector3 CalculateForward(AimType aimType)
        {
            LastSpeed = LaunchSpeed;

            switch (LookType)
            {
                case AimType.LookDirection:
                    Vector3 forward = Camera.main != null ? Camera.main.transform.forward : transform.forward;
                    // Scales x by 4 and y by 2 but leaves z unchanged, so after normalizing,
                    // sideways and vertical camera tilt count for more than depth.
                    forward.x *= XNormalMultiplier;
                    forward.y *= YNormalMultiplier;
                    forward.Normalize();
                    if (HighArc)
                    {
                        // A rotation of -30 degrees about the local right axis pitches the
                        // direction 30 degrees upward for the high arc.
                        LastForward = Quaternion.LookRotation(forward) * Quaternion.AngleAxis(XAngleOffset, Vector3.right) * Vector3.forward;
                    }
                    else
                    {
                        LastForward = forward;
                    }
                    break;

                case AimType.LookTarget:
                    Vector3 target;
                    GetLookTarget(out target);
                    float angle;
                    float speed;
                    // Only the horizontal offset sets the heading; the ballistic angle is then
                    // applied as a pitch about the left axis, and the angle is converted with
                    // Rad2Deg.
                    Vector3 delta = target - transform.position;
                    delta.y = 0;
                    bool isHit = CalculateLaunchAngleAndSpeed(target, out angle, out speed);
                    if (isHit)
                    {
                        LastSpeed = speed;
                        LastForward = Quaternion.LookRotation(delta) * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, Vector3.left) * Vector3.forward;
                    }
                    else
                    {
                        // When no arc is found, the speed is the capped maximum left by
                        // CalculateLaunchAngleAndSpeed, and the camera's view direction is used
                        // instead.
                        LastSpeed = speed;
                        LastForward = Camera.main.transform.forward;
                    }
                    break;

                case AimType.TransformForward:
                default:
                    Vector3 fwd = transform.forward;
                    if (HighArc)
                    {
                        LastForward = Quaternion.LookRotation(fwd) * Quaternion.AngleAxis(XAngleOffset, Vector3.right) * Vector3.forward;
                    }
                    else
                    {
                        LastForward = fwd;
                    }
                    break;
            }

            return LastForward;
        }

        private Vector3 CalculateForward()
        {
            return CalculateForward(LookType);
        }

        /// <summary>
        /// Must run after CalculateForward within the same call, because the arc uses the LastSpeed
        /// it sets and the target indicator uses the reticle position that GetLookTarget writes.
        /// </summary>
        private void OrientArrowTowardsPath()
        {
            Vector3 forward = CalculateForward();

            if (AimArrow != null)
            {
                AimArrow.transform.rotation = Quaternion.LookRotation(forward);
                StaticLineRenderer line = AimArrow.GetComponent<StaticLineRenderer>();

                if (line != null)
                {
                    line.PositionCount = 3;

                    Vector3 gravity = UnityEngine.Physics.gravity;
                    Vector3 position = transform.position;
                    Vector3 velocity = forward * LastSpeed;

                    line[0] = transform.position;
                    // Two 0.1 second steps update velocity before position. For example, forward
                    // (0,0,1) at speed 25 with gravity -9.81 gives points at z 2.5, y -0.098 and z
                    // 5.0, y -0.294.
                    for (int i = 1; i < 3; i++)
                    {
                        velocity += gravity * 0.1f;
                        position += velocity * 0.1f;
                        line[i] = position;
                    }
                }
            }

            if (TargetIndicator != null)
            {
                TargetIndicator.transform.position = _reticleState.ReticleWorldPosition;
            }
        }

        private void OnCompanionCollectionCompleted(PlayerCompanionCollectionCompletedEvent e)
        {
            _companionCollectableInProgress = false;
        }

        private void Update()
        {
            // The state object is created lazily, so the initialization event and the handler
            // registration happen only on the first Update.
            if (_reticleState == null)
            {
                _reticleState = new AimReticleState();
                Events.SendEvent(new PlayerAimReticleInitializationEvent(_reticleState));

                Events.RegisterEventHandler<PlayerCompanionCollectionCompletedEvent>(OnCompanionCollectionCompleted);
            }

            bool animate = PlayerController.Instance.PerformAlternateAction &&
                !_companionCollectableInProgress &&
                PlayerController.Instance.CompanionManager.DoesCompanionNeedReticle();

            if (animate)
            {
                CreateIndicators();
                OrientArrowTowardsPath();
            }

            // Hiding is applied after the orientation step, so the reticle position and
            // LastLookTargetTransform keep updating while the indicators stay off.
            if (HideAllIndicators)
            {
                animate = false;
            }

            bool aimArrowEnabled = animate && !HidePathToTarget;
            // SetActive is called only when the desired state differs from the current one.
            if (AimArrow != null && AimArrow.gameObject.activeSelf != aimArrowEnabled)
            {
                AimArrow.gameObject.SetActive(aimArrowEnabled);
            }

            bool targetIndicatorEnabled = animate && LookType == AimType.LookTarget;
            if (TargetIndicator != null && TargetIndicator.gameObject.activeSelf != targetIndicatorEnabled)
            {
                TargetIndicator.gameObject.SetActive(targetIndicatorEnabled);
            }

            if (PlayerController.Instance.Input.ActionButtonPressed && PlayerController.Instance.PerformAlternateAction)
            {
                // If we're looking at an interactable object, send that instead of the "active" event.
                if (LastLookTargetTransform != null && LastLookTargetTransform.GetComponent<CompanionInteractTarget>() != null)
                {
                    Events.SendEvent(new PlayerCompanionGoToEvent(LastLookTargetTransform));

                    // Don't show the user the reticle if we're collecting an object.
                    if (LastLookTargetTransform.GetComponent<CompanionInteractTarget>().isCollectable)
                    {
                        _companionCollectableInProgress = true;
                    }
                }
                else
                {
                    // Uses the last stored reticle position, which is updated only while aiming in
                    // LookTarget mode.
                    Events.SendEvent(new PlayerCompanionFireEvent(_reticleState.ReticleWorldPosition));
                }
            }

            // Written every frame, so listeners holding the shared state see it follow the
            // alternate action input.
            _reticleState.IsReticleActive = PlayerController.Instance.PerformAlternateAction;
        }
    }
}
