/*
 * Chooses where to land. Sense gathers colliders in a capsule reaching down from the origin and
 * keeps those whose rigidbody carries an enabled, valid LandingTarget. It takes each target's
 * landing point closest to the origin, filters it by the player's current state, and stores the
 * winner of IsBestTargetYet, nearest by default, in BestTarget and BestLandingPoint.
 */
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;
using UnityEngine.Serialization;

namespace Playful.SuperLucky.Gameplay.Interactables
{
    public class LandingTargetSensor : MonoBehaviour
    {
        /// <summary>
        /// Returns true when toCheck should replace currentBest; with the default IsNearest, ties
        /// keep the earlier target.
        /// </summary>
        public delegate bool TargetQualityComparison(LandingTarget toCheck, LandingTarget currentBest);

        [SerializeField] private float _minInputDot;

        public TargetQualityComparison IsBestTargetYet;
        private int _layerMaskNotPlayer;
        private Vector3 _senseOrigin;
        /// <summary>
        /// Static, so all sensors share one buffer; Sense fills and reads it within one call, and
        /// colliders beyond 300 are not reported.
        /// </summary>
        private static Collider[] _potentialTargets = new Collider[300];

       
        private RaycastHit[] _diveCheckRaycastHits = new RaycastHit[120];

        // A line cast destined for the head of a target might miss while another target's head is hit, so
        // rays are cast short and checked with a little bit of padding to avoid that.
        private const float _obstructorCheckRayLengthOffset = 0.9f;
        private const float _minInitialVerticalOffsetForDiveTarget = -2f; // Negative for pointing down.

        public LandingTarget BestTarget { get; private set; }
        public Vector3 BestLandingPoint { get; private set; }

        [SerializeField]
        private float _distanceModifierForDot = -3f;
        [HideInInspector]
        public Vector3 OriginOffset = Vector3.zero;
        
        [FormerlySerializedAs("_maxDistanceForLanding")]
        public float MaxDistanceForLanding = 4f;
        [SerializeField] private float _maxVerticalDistanceForLanding = 8f;

        void Awake()
        {
            IsBestTargetYet = IsNearest;
            // Mask of every layer except Player, used by the dive obstruction ray.
            _layerMaskNotPlayer = ~(1 << LayerMask.NameToLayer("Player"));
        }

        private bool DefaultChecksPass(Vector3 worldPoint, Vector3 worldspaceInput)
        {
            // Points from the landing point back to the origin, so a negative y means the point is
            // above the origin and is rejected, as is one more than 8 units below.
            Vector3 originToPoint = _senseOrigin - worldPoint;
            if (originToPoint.y < 0f || originToPoint.y > _maxVerticalDistanceForLanding)
            {
                return false;
            }
            // The squared distance is compared with the squared limit. With the default of 4,
            // points farther than 4 units are rejected.
            if (originToPoint.sqrMagnitude > MaxDistanceForLanding * MaxDistanceForLanding)
            {
                return false;
            }
            originToPoint.y = 0;
            float magnitudeInXZPlane = originToPoint.magnitude;
            if (magnitudeInXZPlane > Mathf.Epsilon)
            {
                originToPoint /= magnitudeInXZPlane;
                // Rejects points behind the input: with _minInputDot at 0 and input (1, 0, 0), a
                // point on +x gives a dot of -1 and passes, while one on -x gives 1 and fails. The
                // input isn't normalised, so its length scales the dot.
                if (worldspaceInput.sqrMagnitude > Mathf.Epsilon && Vector3.Dot(worldspaceInput, originToPoint) > _minInputDot)
                {
                    return false;
                }
            }
            else if(worldspaceInput.sqrMagnitude > Mathf.Epsilon)
            {
                // A point straight below passes only when there is no input.
                return false;
            }
            return true;
        }
        private bool DiveChecksPass(Vector3 worldPoint, Vector3 worldspaceInput, LandingTarget target)
        {
            Vector3 originToPoint = _senseOrigin - worldPoint;
            // Rejects points more than 2 units above the origin.
            if (originToPoint.y < _minInitialVerticalOffsetForDiveTarget)
            {
                return false;
            }
            // The ray starts 1 unit toward the point and runs the distance minus 0.9, so for a
            // point 5 away it covers 1 to 5.1 units from the origin; triggers and the Player layer
            // are ignored.
            var length = UnityEngine.Physics.RaycastNonAlloc(
                new Ray(_senseOrigin - originToPoint.normalized, -originToPoint),
                _diveCheckRaycastHits, originToPoint.magnitude - _obstructorCheckRayLengthOffset, _layerMaskNotPlayer, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < length; i++)
            {
                // Any hit outside the target's own hierarchy counts as an obstruction.
                if (!HelperFunctions.EqualsOrIsDeepChildOf(target.transform, _diveCheckRaycastHits[i].collider.transform) &&
                    !_diveCheckRaycastHits[i].collider.transform.IsChildOf(target.transform))
                {
                    return false;
                }
            }
            return true;
        }

        public void Sense(Vector3 worldspaceInput)
        {
            // BestTarget is cleared each call, but BestLandingPoint keeps its old value when
            // nothing qualifies.
            BestTarget = null;
            _senseOrigin = transform.position + OriginOffset;
            
            var layerMask = ~0; //Collide with everything


            var length = UnityEngine.Physics.OverlapCapsuleNonAlloc(
                _senseOrigin, 
                _senseOrigin + Vector3.down * _maxVerticalDistanceForLanding, 
                MaxDistanceForLanding, 
                _potentialTargets, 
                layerMask, 
                QueryTriggerInteraction.Collide);

            for (int i = 0; i < length; i++)
            {
                // Colliders without a rigidbody are skipped, and the LandingTarget must sit on the
                // rigidbody's object.
                var toCheck = _potentialTargets[i].attachedRigidbody;
                if (toCheck == null) continue;
                var targetToCheck = toCheck.GetComponent<LandingTarget>();
                if (targetToCheck == null || !targetToCheck.IsValid || !targetToCheck.enabled)
                {
                    continue;
                }
                
                var checkPosition = targetToCheck.GetLandingPosition(_senseOrigin);

                // Dive checks apply while burrow diving and default checks in the Default
                // controller state; other states skip both.
                if (PlayerController.Instance.IsBurrowDiving && 
                    !DiveChecksPass(checkPosition, worldspaceInput, targetToCheck))
                {
                    continue;
                }

                if (PlayerController.Instance.ControllerState == PlayerControllerState.Default 
                    && !DefaultChecksPass(checkPosition, worldspaceInput))
                {
                    continue;
                }

                UnityEngine.Debug.DrawLine(_senseOrigin, checkPosition, Color.cyan, 1f);

                if (BestTarget != null)
                {
                    if (IsBestTargetYet(targetToCheck, BestTarget))
                    {
                        BestTarget = targetToCheck;
                        BestLandingPoint = checkPosition;
                    }
                    continue;
                }
                BestTarget = targetToCheck;
                BestLandingPoint = checkPosition;
            }

            if (BestTarget != null)
            {
                UnityEngine.Debug.DrawLine(_senseOrigin, BestLandingPoint, Color.green, 1f);
            }
        }

        private bool IsNearest(LandingTarget toCheck, LandingTarget currentBest)
        {
            if ((toCheck.GetLandingPosition(_senseOrigin) - _senseOrigin).sqrMagnitude < (currentBest.GetLandingPosition(_senseOrigin) - _senseOrigin).sqrMagnitude)
            {
                return true;
            }

            return false;
        }
    }
}
