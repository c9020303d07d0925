using UnityEngine;
using LT;

/// <summary>
/// A platform object which smoothly swings back and forth along a specified rotational axis using Mathf.Sin.
/// </summary>
public class PlatformSineSwinging : Platform
{
    /// <summary>
    /// The angle in which the swingging object will rotate, measured in degrees.
    /// </summary>
    [SerializeField]
    private float _angleRange = 60f;

    /// <summary>
    /// The number of seconds it will take to rotate in either direction.
    /// </summary>
    [SerializeField]
    private float _interval = 2f;

    /// <summary>
    /// The axis about which the object will rotate.
    /// </summary>
    [SerializeField]
    private Vector3 _localAxis = Vector3.right;

    /// <summary>
    /// The effect to show when the swinging object reverses its rotational direction.
    /// </summary>
    [SerializeField]
    private string _effectOnDirectionChange;

    /// <summary>
    /// The distance in which the effect will play near the player.
    /// </summary>
    [SerializeField]
    private float _maximumDistanceToPlaySound = 30f;
    /// <summary>
    /// The transform where the effect will be attached to and played at.
    /// </summary>
    [SerializeField]
    private Transform _effectAnchor;
    /// <summary>
    /// Whether or not to attach the effect to the anchor.
    /// </summary>
    [SerializeField]
    private bool _effectAttached;

    /// <summary>
    /// The original rotation of the object at the start of gameplay.
    /// </summary>
    private Quaternion _initialRotation;

    /// <summary>
    /// The swinging object's current angle of rotation.
    /// </summary>
    private float _angle;

    private float _speed;

    /// <summary>
    /// The sign of the rotational speed of the object. Will be used to determine if the direction has changed.
    /// </summary>
    private float _lastSign;

    /// <summary>
    /// Whether or not the _lastSign variable has been set.  This skips playing a sound in the first frame where the direction will "change" as the object aligns with the first sine wave.
    /// </summary>
    private bool _signSet;

    private float _spawnTime;

    /// <summary>
    /// Initializes the object and caches the object's initial rotation.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        _initialRotation = this.transform.rotation;
    }

    /// <summary>
    /// Calculates and updates the swinging object's rotation.
    /// </summary>
    /// <param name="deltaTime">The amount of time that has passed between the previous and current frames.</param>
    protected override void Simulate(float deltaTime)
    {
        float oldAngle = _angle;
        // A full swing cycle takes _interval seconds, sweeping from +_angleRange to -_angleRange
        // and back around the initial rotation.
        _angle = Mathf.Sin(2 * Mathf.PI / _interval * this.SimTime) * _angleRange;
        // A sign change in the frame-to-frame angle delta means the swing has reversed at one of
        // its extremes.
        float newSign = Mathf.Sign(_angle - oldAngle);
        // The swing is applied on top of the cached start rotation, so other rotations set on the
        // transform are overwritten every step.
        this.transform.rotation = _initialRotation * Quaternion.AngleAxis(_angle, _localAxis);

        if (newSign != _lastSign)
        {
            _lastSign = newSign;

            // skip the first frame when we set the sign
            if (_signSet)
            {
                // The range check uses this transform even when a separate anchor has been set.
                if (HelperFunctions.InRangeOfCamera(this.transform, _maximumDistanceToPlaySound))
                {
                    if (_effectAnchor == null)
                    {
                        // The anchor is cached on first use, so later direction changes play the
                        // effect at this transform.
                        _effectAnchor = this.transform;
                    }

                    EffectUtil.PlayEffect(this._effectAnchor, _effectOnDirectionChange, _effectAttached, false);
                }
            }
            else
            {
                _signSet = true;
            }
        }
    }
}
