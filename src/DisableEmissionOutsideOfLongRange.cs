/*
 * Turns emission of all child particle systems off when the main camera is beyond a range and back
 * on when it comes back, polling through DelayedWork rather than every frame. Start caches the
 * particle systems, squares the range and schedules the check every LongRangeCheckStep steps. The
 * Disabled property applies the result to every cached system.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DisableEmissionOutsideOfLongRange : MonoBehaviour
{
    public const float LongRangeSquared = 60;
    public const int LongRangeCheckStep = 30;

    /// <summary>
    /// Shared by all instances and looked up again whenever it is null, for example after the
    /// camera is destroyed.
    /// </summary>
    private static  Camera  _main;
    public          float   LastRange;
    private         bool    _disabled = false;
    public          float   Range = 60;
    private         float   _range = 60;
    private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

    /// <summary>
    /// The setter writes to the particle systems only when the value changes, and it skips systems
    /// destroyed since they were cached.
    /// </summary>
    public bool Disabled
    {
        get { return _disabled; }
        set
        {
            if (_disabled != value)
            {
                _disabled = value;

                for(int x = 0; x < _particleSystems.Count; x ++)
                {
                    var particleSystem = _particleSystems[x];

                    if (particleSystem == null)
                        continue;

                    particleSystem.enableEmission = !_disabled;
                }
            }
        }
    } //Disabled

    private void LongRangeCheck()
    {
        if (_main == null)
        {
            _main = Camera.main;
        }
        if (_main != null)
        {
            var distanceSquared = (_main.transform.position - transform.position).sqrMagnitude;
            LastRange = distanceSquared;
            // Example: Range 60 gives _range 3600. A camera 70 units away gives 4900, so emission
            // goes off, and at 50 units (2500) it comes back on.
            if (Disabled)
            {
                if (distanceSquared < _range)
                {
                    Disabled = false;
                }
            }
            else if (gameObject.activeSelf &&
                     (distanceSquared > _range))
            {
                Disabled = true;
            }
        }
    } //LongRangeCheck

    private bool WorkValidator()
    {
        return this != null;
    }

    // Use this for initialization
    IEnumerator Start()
    {
        int normalizedSkipper = LongRangeCheckStep;
        GetComponentsInChildren<ParticleSystem>(_particleSystems);

        _range = Range * Range;

        // When the config has this value, it replaces Range as a plain distance and is squared
        // here too.
        if(Playful.Unity.Config.ConfigUtility.GetValue("objectCullDistance", ref _range))
        {
            _range = _range * _range;
        }

        DelayedWork.AddRepeated(new DelayedWorkAction(this, LongRangeCheck, WorkValidator), normalizedSkipper);
        // The first check runs after the end of the first frame rather than waiting for the
        // repeated schedule.
        yield return new WaitForEndOfFrame();
        LongRangeCheck();
    }
}
