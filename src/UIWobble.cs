using UnityEngine;

/// <summary>
/// Tilts this object by a wobble (euler degrees) and springs it back to its rest rotation. Runs on
/// unscaled time, so menus wobble while the game is paused.
/// </summary>
public class UIWobble : MonoBehaviour
{
    public float Stiffness = 120f;
    public float Damping = 10f;

    private Quaternion _restRotation;
    private Vector3 _offset;
    private Vector3 _velocity;

    private void Awake()
    {
        _restRotation = transform.localRotation;
    }

    public void Wobble(Vector3 amount)
    {
        _offset += amount;
    }

    private void Update()
    {
        float dt = Time.unscaledDeltaTime;
        _velocity += (-Stiffness * _offset - Damping * _velocity) * dt;
        _offset += _velocity * dt;
        transform.localRotation = _restRotation * Quaternion.Euler(_offset);
    }
}
