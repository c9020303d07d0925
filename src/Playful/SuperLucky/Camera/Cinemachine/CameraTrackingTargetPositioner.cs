using Cinemachine;
using Playful.Events;
using Playful.SuperLucky.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Sequences;
using Playful.SuperLucky.Ui;
using Playful.SuperLucky.Utilities;
using Playful.Unity.Utility;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Playful.SuperLucky.Timeline;

namespace Playful.SuperLucky.Camera.Cinemachine
{
    /// <summary>
    /// A singleton point that the camera tracks. It follows the player horizontally while damping
    /// height toward the player, the ground, or the jump origin.
    /// </summary>
    [RequireComponent(typeof(SphereCollider))]
    public class CameraTrackingTargetPositioner : MonoBehaviour
    {
        public static CameraTrackingTargetPositioner Instance { get; private set;  }

        /// <summary>
        /// Distance at which a scripted smooth move counts as arrived. A smaller value means more
        /// frames are spent settling.
        /// </summary>
        private static readonly float _smoothMoveNearDistance = 0.01f;

        // the tracking target's position before the current frame's update
        private Vector3 _previousPosition;
        private PlayerController _playerController;

        [SerializeField]
        private float _recoverOffsetSmoothDampTime = 0.04f;
        [SerializeField]
        private float _normalSmoothDampTime = 0.015f;
        private float _burrowDiveSmoothDampTime = 0.25f;

        private float _maxNormalSmoothDampSpeed = 18f;
        private float _maxRecoverySmoothDampSpeed = 40f;

        // scratch ref variables
        private Vector3 _finalPosition;

        // whether the character is currently offset from their actual position
        private bool _hasOffsetFromCharacter;

        private bool _shouldTrackActualPlayerPos;

        [SerializeField]
        private CameraHint _positiveResetHint;

        [SerializeField]
        [Tooltip("Prevents the camera from jumping up a bit after jump begins before player becomes ungrounded")]
        private float _verticalDeadTimeAfterJump = 0.1f;

        [SerializeField]
        private CameraHint _cameraHintJumpViolatingTopScreenSpace;

        [SerializeField]
        private float _screenSpaceYViolationTop = 0.85f;
        [SerializeField]
        private float _screenSpaceYViolationBot = 0.15f;

        [SerializeField]
        private int _raycastUpdateStep = 4;
        [SerializeField]
        [Tooltip("When checking beneath player for elevation gain, raycast's origin will be placed this many units above the current tracking target elevation.")]
        private float _raycastMaxElevationGainDelta = 5;
        /// <summary>
        /// The values below are derived in Start. With the defaults 5 and 1.6, the ray starts 5
        /// above the previous target and is 7.1 long, reaching 2.1 below the target.
        /// </summary>
        private float _groundRaycastLength;
        private Vector3 _raycastElevationGainOffset;
        private float _playerHeight = 1.6f;
        private RaycastHit[] _rayHit;
        private Ray _playerGroundRay;
        private LayerMask _groundRayLayerMask;
        private Vector3 _playerGroundDirection;

        private bool _midViolationJump;
        private float _maxPlayerYSpeedWithCurrentOffset;
        private float _smoothDampVelRef;
        private float _lastJumpTime;
        private Vector3 _playerVelocity = Vector3.zero;

        // scratch vars for raycast update
        private int hitCount;
        private bool hasRayHit;
        private Vector3 rayStart;
        private Vector3 rayEnd;
        private bool _movementStateShouldTrackActualPlayerPosition;
        private bool _alreadySentCameraAutoPitchEventThisViolationJump;
        private System.Type _currentMovementStateType;
        private PlayerJumpType _violationJumpType;

        private ExistenceLock _positioningLock;
        /// <summary>
        /// Only one holder at a time. A second source is refused while any live lock remains.
        /// </summary>
        public bool AddPositionLock(Object source)
        {
            _positioningLock.CheckLocks();
            if (_positioningLock.IsLocked)
            {
                return false;
            }
            _positioningLock.AddLock(source);
            return true;
        }
        public void RemovePositionLock(Object source)
        {
            _positioningLock.RemoveLock(source);
        }
        private void Awake()
        {
            Instance = this;
            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.OnSpawn += SpawnPosition;
            }

            // Locks are dropped by CheckLocks, which Update and AddPositionLock call before the
            // lock is used.
            _positioningLock = new ExistenceLock(null);
        }

        private void Start()
        {
            _rayHit = new RaycastHit[1];
            _raycastElevationGainOffset = Vector3.up * _raycastMaxElevationGainDelta;
            _groundRaycastLength = _raycastMaxElevationGainDelta + _playerHeight + 0.5f;
            // The mask is built from layer names. A missing layer name returns -1, which shifts
            // into an unintended bit.
            _groundRayLayerMask = (1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("DefaultAndCamera"));
            _collider = GetComponent<SphereCollider>();
            _cameraCollision = CameraManager.Instance.FreeLookCameraModifier.CinemachineCollider.m_CollideAgainst;
        }

        private void Update()
        {
            if (_playerController == null)
            {
                _playerController = PlayerController.Instance;
            }
            if (_playerController == null)
            {
                return;
            }
            _positioningLock.CheckLocks();
            
            // Velocity is per second. A zero deltaTime frame would produce infinity or NaN here.
            _playerVelocity = (_playerController.Position - _playerController.LastPlayerPosition) / Time.deltaTime;
        }

        private void SpawnPosition()
        {
            _playerController = PlayerController.Instance;
            if (_playerController == null)
            {
                return;
            }
            transform.position = _playerController.transform.position;
        }

        public bool PlayerViolatingBotScreenBounds()
        {
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            if (cam == null)
            {
                return false;
            }

            if (_playerController == null)
            {
                return false;
            }
            // scratch update
            Vector3 PlayerPos = _playerController.transform.position + Vector3.up * _playerHeight;
            // the position, on the screen, of the player
            Vector2 playerScreenSpacePos = cam.WorldToScreenPoint(PlayerPos);
            // player position relative to the screen, i.e. if player is at bottom of screen, player's elevation relative to screen = 0
            float playerScreenSpaceRelativeYPos = playerScreenSpacePos.y / cam.pixelHeight;

            // relative screen space coordinates range 0..1
            // if the player is within twice the bottom violation band of the screen
            bool playerViolatingBot = playerScreenSpaceRelativeYPos < _screenSpaceYViolationBot * 2;
            if (playerViolatingBot)
            {
                return true;
            }

            return false;
        }

        private void LateUpdate()
        {
            if (_playerController == null)
            {
                _playerController = PlayerController.Instance;
                if (_playerController != null)
                {
                    // The first frame the player exists snaps to the feet position without head
                    // height, then returns. Smoothing starts on the next frame.
                    transform.position = _playerController.transform.position;
                }
                return;
            }
            UnityEngine.Camera cam = UnityEngine.Camera.main;
            if (cam == null)
            {
                return;
            }

            if (_playerController == null
                || _playerController.IsDead)
            {
                return;
            }
            if (UIScreenCostume.Instance.isActiveAndEnabled)
            {
                return;
            }
            if (CutsceneSequence.HasActiveCutscene)
            {
                return;
            }
            if (_positioningLock.IsLocked)
            {
                return;
            }

            // scratch update
            Vector3 PlayerPos = _playerController.transform.position + Vector3.up * _playerHeight;
            if (GameConfiguration.ShouldLeadCinemachineCamera)
            {
                PlayerPos -= CameraManager.Instance.GetFlatScreenCamera().GetLeadOffset();
            }
            _finalPosition = PlayerPos;

            // track previous position
            _previousPosition = transform.position;


            #region Determine Camera Track Target Elevation
            // we're currently tracking the player's elevation with some amount of damping 
            float currentHeight = transform.position.y;
            // we'll update this value to reroute the camera target to the actual player's elevation

            #region Determine current screen space position of the character
            float targetElevation = PlayerPos.y;
            // the position, on the screen, of the player
            Vector2 PlayerScreenSpacePos = (Vector2)cam.WorldToViewportPoint(PlayerPos);
            // Clamping keeps off-screen positions in 0..1, so the bottom check still fires when
            // the player leaves the screen.
            PlayerScreenSpacePos = new Vector2(Mathf.Clamp01(PlayerScreenSpacePos.x), Mathf.Clamp01(PlayerScreenSpacePos.y));
            // player position relative to the screen, i.e. if player is at bottom of screen, player's elevation relative to screen = 0
            // screen space coordinates range 0..1
            bool playerViolatingScreenSpaceYRadius = PlayerScreenSpacePos.y > _screenSpaceYViolationTop || PlayerScreenSpacePos.y < _screenSpaceYViolationBot;
            #endregion

            // the player has dropped below the current tracking elevation
            bool playerDidFall = targetElevation < currentHeight;

            // calculate the known distance between the target tracker and the camera,
            // and use the world space height of the screen at that distance as a projection tolerance for the player's Y position
            // - reflects that true focal length of the camera changes per focal angle
            float distToCam = Vector3.Distance(transform.position, cam.transform.position);
            // This is the world-space height of the view at the target's distance. A rise bigger
            // than one full screen height forces direct tracking.
            float projectedWorldDistAtPlayer
                = Vector3.Distance(
                cam.ViewportToWorldPoint(new Vector3(0, 0, distToCam)), // Bottom of screen
                cam.ViewportToWorldPoint(new Vector3(0, 1, distToCam))); // Top of screen

            bool playerElevationDeltaViolation = targetElevation > currentHeight + projectedWorldDistAtPlayer;

            // Determines whether to use actual player position for Y tracking, or whether to use damped movement because player
            // the few cases that use it are
            // 1. player has just been grounded

            bool stateExemptFromBulletTimeElevationGainDamp
                = Playful.SuperLucky.Gameplay.Player.PlayerController.Instance.ControllerState == PlayerControllerState.Climbing;
            _movementStateShouldTrackActualPlayerPosition = stateExemptFromBulletTimeElevationGainDamp;

            // Only a player out of its jump, on non-bouncy ground, counts as landed, and only after
            // the dead time following the jump.
            bool playerHadJustBeenGrounded = _playerController.GroundTracker.OnAnyGround
                                             && Time.time - _playerController.LastJump > _verticalDeadTimeAfterJump
                                             && _playerController.JumpType == PlayerJumpType.None
                                             && !_playerController.GroundTracker.IsLastContactBouncy();

            // i.e. if falling, track down to where player's actual position is
            _shouldTrackActualPlayerPos = playerDidFall && _playerController.JumpType != PlayerJumpType.PlatformBounce
                                          || (playerElevationDeltaViolation || playerViolatingScreenSpaceYRadius
                                                  || playerHadJustBeenGrounded 
                                                  || _movementStateShouldTrackActualPlayerPosition);

            // reset the camera's extra danglage when the player has dropped out of the bottom of the screen
            if (playerViolatingScreenSpaceYRadius && PlayerScreenSpacePos.y < _screenSpaceYViolationBot)
            {
                // The reset hint stays only while the player is not grounded.
                CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _positiveResetHint, PlayerController.PlayerExistsAndNotGrounded));
            }

            // compensation for player violating screen 
            if (_midViolationJump)
            {
                // The && binds first. Landing, or falling back inside the screen band, ends a
                // violation jump.
                if (playerHadJustBeenGrounded || _playerController.Velocity.y < Mathf.Epsilon && !playerViolatingScreenSpaceYRadius)
                {
                    _midViolationJump = false;
                    _alreadySentCameraAutoPitchEventThisViolationJump = false;
                }
            }
            if (_shouldTrackActualPlayerPos || _midViolationJump)
            {
                if (!playerHadJustBeenGrounded && playerViolatingScreenSpaceYRadius && _playerController.Velocity.y > Mathf.Epsilon)
                {
                    _midViolationJump = true;
                }
                if (_playerController.JumpType != PlayerJumpType.None)
                {
                    // Jumps hold the target at the jump origin while above it, unless
                    // mid violation or burrow diving. In that case they request the pitch hint
                    // instead. Nothing sets the already-sent flag to true, so the request repeats
                    // every frame.
                    if (_playerController.transform.position.y > _playerController.JumpOrigin.y)
                    {
                        if (!_midViolationJump && !_playerController.IsBurrowDiving)
                        {
                            targetElevation = _playerController.JumpOrigin.y;
                        }
                        else if (!_alreadySentCameraAutoPitchEventThisViolationJump)
                        {
                            CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _cameraHintJumpViolatingTopScreenSpace, 
                                PlayerController.PlayerExistsAndNotGrounded));
                        }
                    }
                }
                _finalPosition.y = targetElevation;
            }
            else
            {
                // when not tracking Y velocity vs jumps, examine physics raycast that follows the player position to the ground
                // and create a soft adjustment to follow that movement, which is smoother than near/far clip plane velocity 
                // boundary clipping
                hasRayHit = false;
                hitCount = 0;
                // If a raycast hasn't happened for the frame, or the movement state wants to update at intervals,
                // Then update physics raycast that fires from player position to physics geometry below them
                if ((Time.frameCount % _raycastUpdateStep == 0))
                {
                    _playerGroundRay.direction = -1 * Vector3.up;
                    _playerGroundRay.origin = _previousPosition + _raycastElevationGainOffset;
                    rayStart = _playerGroundRay.origin;
                    rayEnd = rayStart + -1 * Vector3.up * _groundRaycastLength;
                    hitCount = Physics.RaycastNonAlloc(_playerGroundRay, _rayHit, _groundRaycastLength, _groundRayLayerMask);
                    if (hitCount > 0)
                    {
                        // A hit is accepted only if it lies within one player height of the
                        // previous target in either direction. This ignores distant floors and
                        // ceilings.
                        if (_rayHit[0].point.y > _previousPosition.y - _playerHeight)
                        {
                            if (_rayHit[0].point.y < _playerController.Position.y + _playerHeight)
                            {
                                hasRayHit = true;
                                _finalPosition.y = _rayHit[0].point.y + _playerHeight;
                            }
                        }
                    }
                }
                // otherwise, just re-apply last tracking target elevation
                if (!hasRayHit)
                {
                    _finalPosition.y = _previousPosition.y;
                }
            }
            if (_playerVelocity.y < 0)
            {
                // The fastest fall speed is tracked while descending, but nothing here reads it.
                _maxPlayerYSpeedWithCurrentOffset = Mathf.Max(Mathf.Abs(_playerVelocity.y), _maxPlayerYSpeedWithCurrentOffset);
            }
            else
            {
                _maxPlayerYSpeedWithCurrentOffset = 0;
            }

            float maxSpeed = _shouldTrackActualPlayerPos ? _maxRecoverySmoothDampSpeed : _maxNormalSmoothDampSpeed;
            float smoothTime = _playerController.IsBurrowDiving ? _burrowDiveSmoothDampTime : _normalSmoothDampTime;
            if (_playerController.IsBurrowDiving)
            {
                // While burrow diving, the target sinks straight to the player's feet whenever it
                // sits above targetElevation. It also requests the positive reset hint.
                if (transform.position.y > targetElevation)
                {
                    CameraManager.Instance.FreeLookCameraModifier.transform.SendEvent(new CameraHintEvent(this, _positiveResetHint, PlayerController.PlayerExistsAndNotGrounded));
                    _finalPosition.y = _playerController.transform.position.y;
                }
            }
            // This skips SmoothDamp on zero-delta frames, where it would divide by zero.
            if (!MathUtility.IsZero(Time.deltaTime))
            {
                _finalPosition.y = Mathf.SmoothDamp(currentHeight, _finalPosition.y,
                    ref _smoothDampVelRef, smoothTime, maxSpeed);
            }
            #endregion

            // The z clamp comes from the active camera hint's limit, and it is unbounded when no
            // hint is active.
            _finalPosition.z = Mathf.Min(_finalPosition.z, CameraManager.Instance.FreeLookCameraModifier.GetMaxTargetTrackerZPos());

            // write update
            transform.position = _finalPosition;
            transform.rotation = _playerController.transform.rotation;
        }


        #region Camera Collision
        [SerializeField]
        [Range(0, 1)]
        private float _collisionResolutionStrength = 0.8f;
        Collider[] _collisionResults = new Collider[2];
        SphereCollider _collider;
        LayerMask _cameraCollision;

        private const int _maxCollisionResolution = 2;

        /// <summary>
        /// Pushes the target out of camera-collision geometry for at most _maxCollisionResolution
        /// steps. It then blends from the previous position by _collisionResolutionStrength, on x
        /// and z only.
        /// </summary>
        private void ResolveCollisions()
        {
            // cache the player character capsule collider
            CapsuleCollider col = PlayerController.Instance.BodyCollider;

            // test whether the player body is potentially in range of the camera
            if (Physics.OverlapSphereNonAlloc(col.transform.position + col.center, col.radius - 0.01f,
                _collisionResults, _cameraCollision) == 0)
            {
                return;
            }

            // check whether the sphere collider placed at final position (where the camera is going) would collide with anything 
            int collisions = 0;
            Vector3 newPosition = _finalPosition;
            while (Physics.OverlapSphereNonAlloc(newPosition, _collider.radius,
                _collisionResults, _cameraCollision) > 0 && collisions < _maxCollisionResolution)
            {
                // if so, calculate the penetration vector between the collider
                Physics.ComputePenetration(_collider, newPosition + _collider.center, Quaternion.identity,
                    _collisionResults[0], _collisionResults[0].transform.position, _collisionResults[0].transform.rotation, out Vector3 resolutionVector, out float resDist);
                // resolve the penetration so that the collider does not include the other collider
                if (resDist > 0)
                {
                    // The direction is scaled by the depth. When the depth is not positive, the
                    // raw direction is applied as a fixed nudge.
                    newPosition += resolutionVector * resDist;
                }
                else
                {
                    newPosition += resolutionVector;
                }
                collisions++;
            }
            // then lerp between the previous and current position of the camera expressing how much warm should be maintained and how much penetration should be forbidden
            if (collisions > 0)
            {
                // apply the appropriate amount of lag / contact position correction here
                newPosition = Vector3.Lerp(_previousPosition, newPosition, _collisionResolutionStrength);
                _finalPosition.x = newPosition.x;
                _finalPosition.z = newPosition.z;
            }
        }
        #endregion

        #region Smooth move on timeline
        Coroutine _lerpToCoroutine;
        /// <summary>
        /// A new move replaces any running one, and the old move's position lock is released
        /// before the new move starts.
        /// </summary>
        public void SmoothMoveTo(Vector3 targetLocation, float moveSpeed, bool removeOverrideAtDestination = true)
        {
            if (_lerpToCoroutine != null)
            {
                StopCoroutine(_lerpToCoroutine);
            }
            RemovePositionLock(this);
            _lerpToCoroutine = StartCoroutine(DampedMove(targetLocation, moveSpeed, removeOverrideAtDestination));
        }

        IEnumerator DampedMove(Vector3 targetLocation, float moveSpeed, bool removeOverrideAtDestination = true)
        {
            if (!AddPositionLock(this))
            {
                yield break;
            }
            Vector3 moveVelocity = Vector3.zero;
            while (Vector3.Distance(transform.position, targetLocation) > _smoothMoveNearDistance)
            {
                // moveSpeed sets the smooth time as 1/moveSpeed, so 4 gives 0.25 s. A zero speed
                // would give an infinite time.
                transform.position = Vector3.SmoothDamp(transform.position, targetLocation, ref moveVelocity, 1 / moveSpeed);
                yield return null;
            }
            // Passing false keeps the target locked at its destination until CancelSmoothMove is
            // called.
            if (removeOverrideAtDestination)
            {
                RemovePositionLock(this);
            }
        }
        public void CancelSmoothMove()
        {
            if (_lerpToCoroutine != null)
            {
                StopCoroutine(_lerpToCoroutine);
            }
            CameraManager.Instance.GetFlatScreenCamera().ResetLeadOffset(smoothReset: true);
            RemovePositionLock(this);
        }
        #endregion


        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(rayStart, rayEnd);
        }
    }
}
