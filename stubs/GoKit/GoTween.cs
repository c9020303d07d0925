// Stand-in for GoKit's GoTween: eases the properties of one target set up by a GoTweenConfig.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTween : AbstractGoTween
{
    public object target { get; private set; }
    readonly GoTweenConfig _config;
    List<Action<float>> _appliers;

    public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
    {
        this.target = target;
        this.duration = duration;
        _config = config ?? new GoTweenConfig();
        iterations = _config.iterations;
        loopType = _config.loopType;
        updateType = _config.propertyUpdateType;
        _onComplete = onComplete ?? _config.onCompleteHandler;
    }

    protected override bool apply(float time)
    {
        if (target is UnityEngine.Object unityObject && unityObject == null) return false;
        // Start values are read when the tween first runs, so a tween queued in a chain starts
        // from where the one before it left the target.
        if (_appliers == null) _appliers = _config.Prepare(target);
        int iteration = duration > 0f ? (int)(time / duration) : 0;
        if (iterations > 0 && iteration >= iterations) iteration = iterations - 1;
        float local = duration > 0f ? Mathf.Clamp01((time - iteration * duration) / duration) : 1f;
        if (loopType == GoLoopType.PingPong && iteration % 2 == 1) local = 1f - local;
        float eased = Ease(_config.easeType, local);
        foreach (var applier in _appliers) applier(eased);
        return true;
    }

    static float Ease(GoEaseType ease, float t)
    {
        switch (ease)
        {
            case GoEaseType.SineIn: return 1f - Mathf.Cos(t * Mathf.PI * 0.5f);
            case GoEaseType.SineOut: return Mathf.Sin(t * Mathf.PI * 0.5f);
            case GoEaseType.SineInOut: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            case GoEaseType.BounceOut:
                if (t < 1f / 2.75f) return 7.5625f * t * t;
                if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
                if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
                t -= 2.625f / 2.75f;
                return 7.5625f * t * t + 0.984375f;
            // Any other ease type runs linear in this stub, while GoKit computes its own curve for
            // each ease type.
            default: return t;
        }
    }
}
