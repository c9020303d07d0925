// Stand-in for GoKit's GoTweenConfig: the properties a tween moves and how it eases and repeats.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
    // Each property reads its start value from the target when the tween first runs and returns
    // the setter that places it at an eased fraction 0..1.
    readonly List<Func<Transform, Action<float>>> _properties = new List<Func<Transform, Action<float>>>();

    public GoEaseType easeType = GoEaseType.Linear;
    public int iterations = 1;
    public GoLoopType loopType = GoLoopType.RestartFromBeginning;
    public GoUpdateType propertyUpdateType = GoUpdateType.Update;
    public Action<AbstractGoTween> onCompleteHandler;

    internal List<Action<float>> Prepare(object target)
    {
        var transform = target as Transform ?? (target as Component)?.transform ?? (target as GameObject)?.transform;
        var appliers = new List<Action<float>>();
        if (transform != null) foreach (var property in _properties) appliers.Add(property(transform));
        return appliers;
    }

    GoTweenConfig Add(Func<Transform, Action<float>> property)
    {
        _properties.Add(property);
        return this;
    }

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        return Add(t =>
        {
            Vector3 start = t.position, end = isRelative ? start + endValue : endValue;
            return f => t.position = Vector3.LerpUnclamped(start, end, f);
        });
    }

    public GoTweenConfig rotation(Quaternion endValue, bool isRelative = false)
    {
        return Add(t =>
        {
            Quaternion start = t.rotation, end = isRelative ? start * endValue : endValue;
            // Slerp takes the shortest way to the end rotation, so a turn of 360 degrees or more
            // ends where it began. GoKit's rotation tween eases Euler angles, so there it spins
            // the full way.
            return f => t.rotation = Quaternion.Slerp(start, end, f);
        });
    }

    public GoTweenConfig scale(float endValue, bool isRelative = false)
    {
        return scale(Vector3.one * endValue, isRelative);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return Add(t =>
        {
            Vector3 start = t.localScale, end = isRelative ? start + endValue : endValue;
            return f => t.localScale = Vector3.LerpUnclamped(start, end, f);
        });
    }

    public GoTweenConfig scalePath(GoSpline path, bool isRelative = false)
    {
        return Add(t =>
        {
            Vector3 start = t.localScale;
            return f => t.localScale = path.getPointOnPath(f) + (isRelative ? start : Vector3.zero);
        });
    }

    public GoTweenConfig positionPath(GoSpline path, bool isRelative = false, GoLookAtType lookAtType = GoLookAtType.None)
    {
        return Add(t =>
        {
            Vector3 start = t.position, offset = isRelative ? start : Vector3.zero;
            return f =>
            {
                t.position = path.getPointOnPath(f) + offset;
                if (lookAtType == GoLookAtType.NextPathNode && f < 1f)
                {
                    Vector3 ahead = path.getPointOnPath(Mathf.Min(f + 0.01f, 1f)) + offset;
                    if ((ahead - t.position).sqrMagnitude > 0f) t.LookAt(ahead);
                }
            };
        });
    }

    /// <summary>Shakes by up to magnitude on each axis, fading out and ending at the start value.</summary>
    public GoTweenConfig shake(Vector3 magnitude, GoShakeType shakeType = GoShakeType.Position)
    {
        return Add(t =>
        {
            Vector3 start = shakeType == GoShakeType.Position ? t.localPosition : t.localScale;
            return f =>
            {
                Vector3 offset = f >= 1f ? Vector3.zero : Vector3.Scale(magnitude, new Vector3(UnityEngine.Random.Range(-1f, 1f),
                    UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1f - f);
                if (shakeType == GoShakeType.Position) t.localPosition = start + offset;
                else t.localScale = start + offset;
            };
        });
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    /// <summary>Below zero the tween repeats forever.</summary>
    public GoTweenConfig setIterations(int iterations, GoLoopType loopType = GoLoopType.RestartFromBeginning)
    {
        this.iterations = iterations;
        this.loopType = loopType;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }
}
