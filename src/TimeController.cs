using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns Time.timeScale while any modifier is active: the scale is the product of the factors of every
/// valid modifier, so a pause (factor 0) wins over any slow-down. Modifiers belong to an object and
/// end with it, or when their keep-alive condition turns false; slow-downs end after their duration.
/// </summary>
public class TimeController : MonoBehaviour
{
    const float KickScale = 0.1f;
    const float KickDuration = 0.08f;
    const float SwipeScale = 0.2f;
    const float SwipeDuration = 0.05f;

    class Modifier : ITimeModifier
    {
        public UnityEngine.Object Owner;
        public Func<float> FactorFunction;
        public Func<bool> KeepAlive;
        public float EndRealTime = float.MaxValue;

        public int Priority { get; set; }

        public float Factor { get { return FactorFunction(); } }

        public bool IsValid
        {
            get
            {
                return Owner != null && Time.realtimeSinceStartup < EndRealTime && (KeepAlive == null || KeepAlive());
            }
        }
    }

    static readonly List<Modifier> _modifiers = new List<Modifier>();
    static TimeController _instance;

    static void EnsureInstance()
    {
        if (_instance == null)
        {
            var go = new GameObject("_TimeController");
            go.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(go);
            _instance = go.AddComponent<TimeController>();
        }
    }

    public static ITimeModifier AddModifier(UnityEngine.Object owner, Func<float> factor, int priority, Func<bool> keepAlive = null)
    {
        EnsureInstance();
        var modifier = new Modifier { Owner = owner, FactorFunction = factor, Priority = priority, KeepAlive = keepAlive };
        _modifiers.Add(modifier);
        _modifiers.Sort((a, b) => a.Priority.CompareTo(b.Priority));
        ApplyTimeScale();
        return modifier;
    }

    public static ITimeModifier AddModifier(UnityEngine.Object owner, float factor, int priority)
    {
        return AddModifier(owner, () => factor, priority);
    }

    /// <summary>
    /// Slows time to the scale for the duration in real seconds.
    /// </summary>
    public static void SlowTime(float scale, float duration, int priority = 0)
    {
        EnsureInstance();
        var modifier = (Modifier)AddModifier(_instance, scale, priority);
        modifier.EndRealTime = Time.realtimeSinceStartup + duration;
    }

    public static void SlowTimeKick()
    {
        SlowTime(KickScale, KickDuration);
    }

    public static void SlowTimeSwipe()
    {
        SlowTime(SwipeScale, SwipeDuration);
    }

    /// <summary>
    /// Moves the time scale from the start scale to the end scale over the duration in real seconds.
    /// </summary>
    public static void TweenTime(float startScale, float endScale, float duration)
    {
        EnsureInstance();
        float startTime = Time.realtimeSinceStartup;
        var modifier = (Modifier)AddModifier(_instance, () =>
        {
            float t = duration > 0f ? (Time.realtimeSinceStartup - startTime) / duration : 1f;
            return Mathf.Lerp(startScale, endScale, t);
        }, 0);
        modifier.EndRealTime = startTime + duration;
    }

    public static bool IsGamePaused()
    {
        foreach (var modifier in _modifiers)
        {
            if (modifier.IsValid && modifier.Factor <= 0f)
            {
                return true;
            }
        }
        return false;
    }

    static void ApplyTimeScale()
    {
        if (_modifiers.Count == 0)
        {
            return;
        }
        _modifiers.RemoveAll(m => !m.IsValid);
        float scale = 1f;
        foreach (var modifier in _modifiers)
        {
            scale *= Mathf.Max(0f, modifier.Factor);
        }
        Time.timeScale = scale;
    }

    void Update()
    {
        ApplyTimeScale();
    }
}
