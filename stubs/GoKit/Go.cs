// Stand-in for GoKit's Go: makes tweens and drives the running ones every frame from a hidden
// object it creates on first use.
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    static Go _instance;
    readonly List<AbstractGoTween> _tweens = new List<AbstractGoTween>();

    static Go instance
    {
        get
        {
            if (_instance == null)
            {
                var host = new GameObject("GoKit");
                DontDestroyOnLoad(host);
                _instance = host.AddComponent<Go>();
            }
            return _instance;
        }
    }

    /// <summary>Makes a tween of the target's properties and starts it.</summary>
    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        var tween = new GoTween(target, duration, config);
        tween.play();
        return tween;
    }

    public static void addTween(AbstractGoTween tween)
    {
        if (!instance._tweens.Contains(tween)) instance._tweens.Add(tween);
    }

    /// <summary>Stops the tween where it is; it never completes.</summary>
    public static bool removeTween(AbstractGoTween tween)
    {
        if (tween == null) return false;
        tween.destroy();
        return _instance != null && _instance._tweens.Remove(tween);
    }

    void Update()
    {
        foreach (var tween in _tweens.ToArray())
        {
            if (tween.state != GoTweenState.Running) continue;
            float deltaTime = tween.updateType == GoUpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
            if (tween.update(deltaTime) && (tween.autoRemoveOnComplete || tween.state == GoTweenState.Destroyed))
                _tweens.Remove(tween);
        }
    }
}
