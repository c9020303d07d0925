/*
 * Raises and tilts this tile's anchor toward a burrowing player inside a square region around the
 * tile, and eases it back when the player leaves. The player reference arrives through the
 * GameConfiguration.OnAllScenesLoaded subscription made in Awake, and until then Update treats the
 * player as absent. OnEnable computes the distance used to scale height and tilt, and stores the
 * anchor's starting rotation, which every tilt target builds on. Each frame, Update either
 * smooth-damps the anchor up and rotates it about an axis across the player's horizontal offset,
 * or damps both back to rest. The velocity fields carry the damping state from frame to frame.
 */
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Global;
using UnityEngine;

/// <summary>
/// This code is responsible for burrow tiles wobble behavior on burrows
/// </summary>
public class BurrowTileWobble : MonoBehaviour
{
    bool _playerUnderTile;
    [SerializeField] BoxCollider _tileSurface;
    [SerializeField] Transform _anchor;
    [SerializeField] float _maxTiltAngle = 25f;
    [SerializeField] float _maxVerticalDisplacement = 1.6f;

    PlayerController _player;

    /// <summary>
    /// Shared by both branches of Update, so switching between rising and settling continues from
    /// the current velocity instead of jumping.
    /// </summary>
    Vector3 _tileDisplacementSpeed;
    [SerializeField] Playful.SuperLucky.Utility.AnimationCurveAsset _tileDisplacementCurve;
    const float _tileEffectRadius = 0.55f;
    float _maxUnderneathDistance;
    /// <summary>
    /// Rising uses a shorter smooth time (0.22) than settling (0.34), so the tile lifts faster than
    /// it drops back.
    /// </summary>
    const float _postiveDisplacementSmoothDampTime = 0.22f;
    const float _negativeDisplacementSmoothDampTime = 0.34f;
    const float _smoothTimePlayerUnderneath = 0.08f;
    const float _smoothTimeSettling = 0.15f;
    const float _maxRangeForTilt = 2f;
    Quaternion _anchorInitialRotation;
    /// <summary>
    /// Angular velocity for SmoothDampRotate, also shared by both branches so the rotation does not
    /// snap when the player enters or leaves.
    /// </summary>
    float _angularVelocity;

    private void Awake()
    {
        GameConfiguration.OnAllScenesLoaded += AssignPlayer;
    }

    private void OnDestroy()
    {
        GameConfiguration.OnAllScenesLoaded -= AssignPlayer;
    }

    private void OnEnable()
    {
        // Only the x size is used, so the distance assumes a square region. Example: size.x 2
        // gives 1.1 and a distance of sqrt(1.1² + 1.1²) ≈ 1.556, the half-diagonal of the region.
        float newDistOffset = _tileSurface.size.x * _tileEffectRadius;
        // Distance offset incase player collider is outside of the box collider bounds (Rounded edges)
        _maxUnderneathDistance = Mathf.Sqrt(newDistOffset * newDistOffset + newDistOffset * newDistOffset);
        _anchorInitialRotation = _anchor.transform.rotation;
    }

    void AssignPlayer()
    {
        _player = PlayerController.Instance;
    }
    void Update()
    {
        // An axis-aligned rectangle in world X/Z around the tile position with half-extents of
        // size × 0.55; height and tile rotation are ignored.
        _playerUnderTile = _player != null && _player.IsBurrowing &&
        _player.transform.position.x > transform.position.x - _tileSurface.size.x * _tileEffectRadius &&
        _player.transform.position.x < transform.position.x + _tileSurface.size.x * _tileEffectRadius &&
        _player.transform.position.z > transform.position.z - _tileSurface.size.z * _tileEffectRadius &&
        _player.transform.position.z < transform.position.z + _tileSurface.size.z * _tileEffectRadius;

        if (_playerUnderTile)
        {
            // The closest point on the tile bounds, then the closest point on the player's body to
            // it, gives the part of the body nearest the tile.
            Vector3 xzCastPosition = _tileSurface.ClosestPointOnBounds(_player.transform.position);
            Vector3 copyPosition = _player.BodyCollider.ClosestPointOnBounds(xzCastPosition);
            Vector3 direction = Playful.Unity.Utility.MathUtility.GetXZOffset(transform.position, copyPosition);
            // Example: a horizontal offset of 0.78 with a distance of 1.556 gives an overlap of
            // about 0.5 and a lift of 1.6 × 0.5 = 0.8. At the centre the full 1.6 is used, and
            // past the distance the lift is 0, while tilt can still read the curve up to 2.
            float overlap = Mathf.Clamp(direction.magnitude / _maxUnderneathDistance, 0f, _maxRangeForTilt);
            Vector3 tileDisplacement = _maxVerticalDisplacement * Vector3.up * Mathf.Clamp01(1f - overlap);

            // Move position of Anchor game object to new position
            _anchor.transform.localPosition =
                Vector3.SmoothDamp(_anchor.transform.localPosition, tileDisplacement, ref _tileDisplacementSpeed, _postiveDisplacementSmoothDampTime);

            // Rotation
            Vector3 axis = Vector3.Cross(direction, Vector3.up);
            // The curve turns overlap into a fraction of the 25° maximum tilt.
            float angle = _maxTiltAngle * _tileDisplacementCurve.AnimCurve.Evaluate(overlap);
            // A zero offset would give a zero cross-product axis, so the starting rotation is used
            // instead.
            Quaternion rotation = Mathf.Approximately(direction.sqrMagnitude, 0f) ? _anchorInitialRotation : Quaternion.AngleAxis(angle, axis) * _anchorInitialRotation;
            Playful.Unity.Utility.MathUtility.SmoothDampRotate(rotation, _anchor.transform, ref _angularVelocity, _smoothTimePlayerUnderneath);
        }
        else
        {
            // Return to lerp to return to original position
            _anchor.transform.localPosition =
                Vector3.SmoothDamp(_anchor.transform.localPosition, Vector3.zero, ref _tileDisplacementSpeed, _negativeDisplacementSmoothDampTime);

            // When player not under tile, return back to original rotation
            Playful.Unity.Utility.MathUtility.SmoothDampRotate(_anchorInitialRotation, _anchor.transform, ref _angularVelocity, _smoothTimeSettling);
        }
    }
}
