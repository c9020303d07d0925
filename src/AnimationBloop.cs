using UnityEngine;

/// <summary>
/// Short scale animations ("bloops") that pop UI objects in, out or pulse them, on unscaled time.
/// DoBloop puts one on the target and starts the mode; a new mode replaces the running one.
/// </summary>
public class AnimationBloop : MonoBehaviour
{
    /// <summary>
    /// None stops any bloop and puts the object back at its rest scale.
    /// </summary>
    public enum BloopMode
    {
        None,
        SpawnSpringy,
        SpawnFast,
        Despawn,
        BloopVertical,
        Pulse
    }

    private Vector3 _restScale;
    private bool _hasRestScale;
    private BloopMode _mode;
    private float _time;

    public BloopMode Mode { get { return _mode; } }

    public static void DoBloop(Component target, BloopMode mode)
    {
        if (target != null)
            DoBloop(target.gameObject, mode);
    }

    public static void DoBloop(GameObject target, BloopMode mode)
    {
        if (target == null)
            return;
        AnimationBloop bloop = target.GetComponent<AnimationBloop>();
        if (bloop == null)
            bloop = target.AddComponent<AnimationBloop>();
        bloop.Play(mode);
    }

    private void Play(BloopMode mode)
    {
        if (!_hasRestScale)
        {
            _restScale = transform.localScale;
            _hasRestScale = true;
        }
        _mode = mode;
        _time = 0f;
        transform.localScale = Vector3.Scale(_restScale, ScaleAt(mode, 0f));
    }

    private void Update()
    {
        if (_mode == BloopMode.None)
            return;
        _time += Time.unscaledDeltaTime;
        float duration = Duration(_mode);
        float t = Mathf.Clamp01(_time / duration);
        if (_mode == BloopMode.Pulse)
            t = (_time % duration) / duration;
        transform.localScale = Vector3.Scale(_restScale, ScaleAt(_mode, t));
        if (_mode != BloopMode.Pulse && t >= 1f)
            _mode = BloopMode.None;
    }

    private static float Duration(BloopMode mode)
    {
        switch (mode)
        {
            case BloopMode.SpawnSpringy: return 0.4f;
            case BloopMode.SpawnFast: return 0.15f;
            case BloopMode.Despawn: return 0.2f;
            case BloopMode.BloopVertical: return 0.3f;
            case BloopMode.Pulse: return 0.6f;
            default: return 1f;
        }
    }

    /// <summary>
    /// The scale, relative to rest, at progress t (0 to 1) of a mode.
    /// </summary>
    private static Vector3 ScaleAt(BloopMode mode, float t)
    {
        switch (mode)
        {
            case BloopMode.SpawnSpringy:
                // Eases out past full size and settles back: 1 + 2.7(t-1)^3 + 1.7(t-1)^2.
                float u = t - 1f;
                return Vector3.one * (1f + 2.70158f * u * u * u + 1.70158f * u * u);
            case BloopMode.SpawnFast:
                return Vector3.one * Mathf.Sin(t * Mathf.PI * 0.5f);
            case BloopMode.Despawn:
                return Vector3.one * (1f - t);
            case BloopMode.BloopVertical:
                float squash = Mathf.Sin(t * Mathf.PI);
                return new Vector3(1f - 0.15f * squash, 1f + 0.3f * squash, 1f);
            case BloopMode.Pulse:
                return Vector3.one * (1f + 0.2f * Mathf.Sin(t * Mathf.PI));
            default:
                return Vector3.one;
        }
    }
}
