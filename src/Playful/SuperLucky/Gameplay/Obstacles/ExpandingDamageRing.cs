/*
 * A shockwave that expands from where it spawned. It places effect prefabs around its rim at steps
 * of growth and damages the player standing inside the thin moving band. Start records the spawn
 * position and forward and loads the effect prefab by name. Update grows the radius until it
 * reaches _maxExpandingRadius, then enters a dying phase of _maxDyingTime seconds before
 * destroying the object. During dying the radius no longer grows, but rim effects and damage
 * checks keep using the last band.
 */
using Playful.Events;
using Playful.SuperLucky.Gameplay.Player;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Storage;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Obstacles
{
public class ExpandingDamageRing : MonoBehaviour
{
    [Header("Effects")]
    [SerializeField] string _ringEffectPrefab;
    GameObject _ringEffect;

    [Tooltip("(In Editor Window) Draws extra rings to show the full extent of the damage ring")]
    [SerializeField] bool _drawHeightRings;

    [Header("General")]
    [SerializeField] float _damageRingWidth = 0.5f;
    [SerializeField] float _damageRingHeight = 0.5f;
    [SerializeField] float _expandingRadiusSpeed = 2f;
    [SerializeField] float _maxExpandingRadius = 20f;
    [Tooltip("How close the effects are spaced around the ring")]
    [SerializeField] float _effectSpacingAroundRing = 1f;
    [Tooltip("How much the ring radius expands before playing the effect again")]
    [SerializeField] float _effectRepeatDistance = 2f;

    Vector3 _spawnPosition;
    Vector3 _forward;

    float _expandingRadius = 0f;
    float _expandingRadiusMax = 0f;
    /// <summary>
    /// The band is the radius plus or minus half the width, with the minimum clamped at 0. Example:
    /// radius 3 and width 0.5 give 2.75 to 3.25.
    /// </summary>
    float _expandingRadiusMin = 0f;
    float _damageCooldown = 0.5f;

    /// <summary>
    /// Starting at -10 keeps the cooldown from blocking the first damage check.
    /// </summary>
    float _lastTimeDamage = -10f;

    bool _isDying = false;
    float _dyingTime;
    float _maxDyingTime = 0.5f;

    /// <summary>
    /// Starting at -10 makes the first frame with a positive radius spawn effects, since any band
    /// maximum is at least -8.
    /// </summary>
    float _lastEffectSpawnRadius = -10f;

    private void Start()
    {
        _spawnPosition = transform.position;
        _forward = transform.forward;

        _ringEffect = ResourceLoader.Load(_ringEffectPrefab) as GameObject;
    }

    private void Update()
    {
        if (_isDying)
        {
            _dyingTime += Time.deltaTime;

            if (_dyingTime >= _maxDyingTime)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            _expandingRadius += _expandingRadiusSpeed * Time.deltaTime;

            _expandingRadiusMax = _expandingRadius + _damageRingWidth * 0.5f;
            _expandingRadiusMin = Mathf.Max(0, _expandingRadius - _damageRingWidth * 0.5f);

            if (_expandingRadius >= _maxExpandingRadius)
            {
                _isDying = true;
            }
        }

        if (_expandingRadius <= 0f)
        {
            return;
        }

        // With a repeat distance of 2, effects spawn on the first frame and again each time the
        // outer edge grows 2 units past the last spawn radius.
        if (_expandingRadiusMax >= _lastEffectSpawnRadius + _effectRepeatDistance)
        {
            var circ = Mathf.PI * _expandingRadius * 2f;
            // The step is the angle that spaces instances _effectSpacingAroundRing apart along the
            // circumference. Example: spacing 1 and radius 2 give a circumference of 12.57 and a
            // step of about 28.6 degrees. The loop runs to 360 plus one step, about 14 instances,
            // so the circle closes with overlap at the start. Instances sit on the outer edge, not
            // the centre radius.
            float anglePer = _effectSpacingAroundRing * 360f / circ;
            for (float i = 0; i <= 360 + anglePer; i += anglePer)
            {
                var rot = Quaternion.AngleAxis(i, Vector3.up);
                Instantiate<GameObject>(_ringEffect, _spawnPosition + (rot * _forward) * _expandingRadiusMax, Quaternion.identity);
            }

            _lastEffectSpawnRadius = _expandingRadiusMax;
        }

        // Damage is limited to once per 0.5 seconds.
        if (Time.time <= _lastTimeDamage + _damageCooldown)
        {
            return;
        }

        // PlayerController.Instance is used without a null check here, so a player must exist. The
        // slab is centred on the spawn height.
        if (PlayerController.Instance.transform.position.y < _spawnPosition.y - _damageRingHeight * 0.5f
            || PlayerController.Instance.transform.position.y > _spawnPosition.y + _damageRingHeight * 0.5f)
        {
            return;
        }

        // The distance is full 3D, including the small vertical offset allowed by the slab.
        var sqrMag = Vector3.SqrMagnitude(PlayerController.Instance.transform.position - _spawnPosition);

        var sqrMaxRadius = _expandingRadiusMax * _expandingRadiusMax;
        var minSqrMaxRadius = _expandingRadiusMin * _expandingRadiusMin;

        if (sqrMag <= sqrMaxRadius && sqrMag >= minSqrMaxRadius)
        {
            PlayerController.Instance.SendEvent(new DamageInteractionEvent(this, DamageType.Burrowed));
            _lastTimeDamage = Time.time;
        }
    }
}
}
