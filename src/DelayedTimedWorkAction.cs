/*
 * Adapts a callback that takes elapsed seconds to the DelayedWork scheduler. The constructor
 * points the base WorkCallback at DoTimedWork, which measures the time since the last run recorded
 * in a TimeReference and passes it on. Actions that share one TimeReference measure from each
 * other's runs.
 */
using System;
using UnityEngine;

public class DelayedTimedWorkAction : DelayedWorkAction
{
    private TimeReference _timeReference;

    public DelayedTimedWorkAction(Component target, Action<float> work, TimeReference timeReference = null)
        : base(target, null, null)
    {
        if (timeReference == null)
        {
            timeReference = new TimeReference();
        }
        TimedWorkCallback = work;
        WorkCallback = DoTimedWork;
        _timeReference = timeReference;
    }

    public Action<float> TimedWorkCallback { get; set; }

    public void DoTimedWork()
    {
        float elapsed;
        // LastUpdate starts at -1, so the first run has no earlier time and reports this frame's
        // deltaTime instead.
        if (_timeReference.LastUpdate < 0f)
        {
            _timeReference.LastUpdate = Time.time;
            elapsed = Time.deltaTime;
        }
        else
        {
            elapsed = Time.time - _timeReference.LastUpdate;
            _timeReference.LastUpdate = Time.time;
        }
        TimedWorkCallback(elapsed);
    }

    public class TimeReference
    {
        public float LastUpdate = -1f;
    }
}
