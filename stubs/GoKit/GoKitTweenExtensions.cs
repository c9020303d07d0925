// Stand-in for GoKit's Transform shortcuts that make and start a tween in one call.
using UnityEngine;

public static class GoKitTweenExtensions
{
    public static GoTween positionTo(this Transform self, float duration, Vector3 endValue, GoEaseType easeType, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().position(endValue, isRelative).setEaseType(easeType));
    }

    public static GoTween rotationTo(this Transform self, float duration, Vector3 endValue, bool isRelative, GoEaseType easeType)
    {
        return Go.to(self, duration, new GoTweenConfig().rotation(Quaternion.Euler(endValue), isRelative).setEaseType(easeType));
    }
}
