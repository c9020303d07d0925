/*
 * Moves a platform up and down on a sine wave around the local position it had at Start, driven by
 * the platform's simulation time. Each Simulate call computes a target point and then either eases
 * the transform toward it or moves the Rigidbody straight onto it. The sign of the cosine gives
 * the direction of travel. When that direction flips, an optional up or down effect plays at an
 * anchor, but only within range of the camera and after an optional coroutine delay. The phase
 * offset is fixed once in Start, so platforms can share one rhythm while staying out of step.
 */
using System;
using UnityEngine;
using LT;

/// <summary>
/// A platform object which smoothly bobs up and down using Mathf.Sin
/// </summary>
public class PlatformSineBobbing : Platform
{
    //Height of the bob action
    public float BobHeight = 1f;

    //How often to do a bob
    public float Interval = 1f;

    /// <summary>
    /// When set, the bob runs along the object's own up axis instead of world up, and the additive
    /// mode then moves on all three axes.
    /// </summary>
    public bool UseObjectRotation;

    public string EffectOnMoveUp = string.Empty;

    public string EffectOnMoveDown = string.Empty;

    public float EffectMaximumDistanceToPlay = 30f;

    public bool AddRandomOffset = false;

    public float NonRandomOffset = 0;

    public float DelayBeforeOnMoveUpEffect = 0f;

    public float DelayBeforeOnMoveDownEffect = 0f;

    public Transform EffectAnchor;

    private Vector3 _initialPosition;

    /// <summary>
    /// This starts as true, so a platform that begins in its falling half plays the down effect on
    /// its first step.
    /// </summary>
    private bool _movingUp = true;

    // For multiple plats with the same sine timing, but ones offset from the others
    private float _timeOffset;
    public bool isAdditive = true;



    public void ResetInitialPosition()
    {
        _initialPosition = this.transform.localPosition;
    }

    protected override void Start()
    {
        base.Start();
        ResetInitialPosition();

        //do the offset calculation here, only once, so we do not do the expensive rand() call in Update()
        if (AddRandomOffset)
        {
            // Interval scales the sine's phase rate, so this offset is a phase in radians between
            // 0 and Interval.
            _timeOffset = UnityEngine.Random.value * Interval;
        }
        else
        {
            _timeOffset = NonRandomOffset * Interval;
        }
    }

    public Vector3 GetYOffset()
    {
        // This gives only the displacement from the rest position, without _initialPosition.
        float sineValue = this.SimTime * Interval + _timeOffset;
        return (UseObjectRotation ? this.transform.up : Vector3.up) * Mathf.Sin(sineValue) * BobHeight;
    }

    protected override void Simulate(float deltaTime)
    {
        float sineValue = this.SimTime * Interval + _timeOffset;
        Vector3 targetPos = _initialPosition + (UseObjectRotation ? this.transform.up : Vector3.up) * Mathf.Sin(sineValue) * BobHeight;
        // _initialPosition is local, so it is moved into world space before being compared with
        // transform.position.
        if (this.transform.parent != null)
            targetPos = transform.parent.TransformPoint(targetPos);
        if (isAdditive)
        {
            if (UseObjectRotation)
            {
                // Each step closes the fraction deltaTime of the remaining gap; at 60 frames per
                // second that is about 1/60, so the platform trails the sine curve instead of
                // tracking it exactly.
                this.transform.position = new Vector3(this.transform.position.x + (targetPos.x - this.transform.position.x) * deltaTime, this.transform.position.y + (targetPos.y - this.transform.position.y) * deltaTime, this.transform.position.z + (targetPos.z - this.transform.position.z) * deltaTime);
            }
            else
                this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + (targetPos.y - this.transform.position.y) * deltaTime, this.transform.position.z);
        }
        else
        {
            // The kinematic path places the body exactly on the target through the Rigidbody.
            GetComponent<Rigidbody>().MovePosition(targetPos);
        }
        // The cosine is the slope of the sine, so a non-negative value means rising. The value 0
        // counts as rising.
        bool movingUp = Mathf.Cos(sineValue) >= 0f;

        if (movingUp != _movingUp)
        {
            _movingUp = movingUp;

            var effectMaximumDistanceToPlay = this.transform;
            if (EffectAnchor != null)
            {
                effectMaximumDistanceToPlay = EffectAnchor;
            }

            // The range check uses the same transform the effect is played on.
            if (HelperFunctions.InRangeOfCamera(effectMaximumDistanceToPlay, EffectMaximumDistanceToPlay))
            {
                if (movingUp && !string.IsNullOrEmpty(EffectOnMoveUp))
                {
                    if (DelayBeforeOnMoveUpEffect > 0f)
                    {
                        StartCoroutine(PlayDelayedEffect(effectMaximumDistanceToPlay, EffectOnMoveUp, DelayBeforeOnMoveUpEffect));
                    }
                    else
                    {
                        EffectUtil.PlayEffect(effectMaximumDistanceToPlay, EffectOnMoveUp, true, false);
                    }
                }
                else if (!movingUp && !string.IsNullOrEmpty(EffectOnMoveDown))
                {
                    if (DelayBeforeOnMoveDownEffect > 0f)
                    {
                        StartCoroutine(PlayDelayedEffect(effectMaximumDistanceToPlay, EffectOnMoveDown, DelayBeforeOnMoveDownEffect));
                    }
                    else
                    {
                        EffectUtil.PlayEffect(effectMaximumDistanceToPlay, EffectOnMoveDown, true, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The anchor and the name are captured when the coroutine starts, so later field changes do
    /// not affect an effect already waiting.
    /// </summary>
    private System.Collections.IEnumerator PlayDelayedEffect(Transform anchorPoint, string effectName, float delay)
    {
        yield return new WaitForSeconds(delay);
        EffectUtil.PlayEffect(anchorPoint, effectName, true, false);
    }
    
}
