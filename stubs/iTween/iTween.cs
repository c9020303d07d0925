// Stand-in for iTween (tween library): the tweens the game asks for, run by an iTween component on the tweened object,
// and its point-on-path curve.
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3 _fromScale, _toScale, _moveStart, _moveDelta;
    bool _scales;
    float _duration, _elapsed;

    // Scales the object from scale back to its own scale over time seconds.
    public static void ScaleFrom(GameObject target, Vector3 scale, float time)
    {
        var tween = target.AddComponent<iTween>();
        tween._scales = true;
        tween._toScale = target.transform.localScale;
        tween._fromScale = scale;
        tween._duration = time;
        target.transform.localScale = scale;
    }

    // Moves the object by amount (world space) over time seconds.
    public static void MoveBy(GameObject target, Vector3 amount, float time)
    {
        var tween = target.AddComponent<iTween>();
        tween._moveStart = target.transform.position;
        tween._moveDelta = amount;
        tween._duration = time;
    }

    // The point at percent (0..1) of a Catmull-Rom curve through the points, the ends extended straight.
    public static Vector3 PointOnPath(Vector3[] path, float percent)
    {
        int count = path.Length;
        if (count == 1) return path[0];
        int sections = count - 1;
        float t = Mathf.Clamp01(percent) * sections;
        int i = Mathf.Min(Mathf.FloorToInt(t), sections - 1);
        float u = t - i;
        Vector3 p1 = path[i], p2 = path[i + 1];
        Vector3 p0 = i > 0 ? path[i - 1] : p1 + (p1 - p2);
        Vector3 p3 = i + 2 < count ? path[i + 2] : p2 + (p2 - p1);
        return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u) + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u) + (-p0 + p2) * u + 2f * p1);
    }

    void Update()
    {
        _elapsed += Time.deltaTime;
        float k = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
        if (_scales) transform.localScale = Vector3.Lerp(_fromScale, _toScale, k);
        else transform.position = _moveStart + _moveDelta * k;
        if (k >= 1f) Destroy(this);
    }
}
