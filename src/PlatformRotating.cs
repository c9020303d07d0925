/*
 * Spins a platform at a steady rate about a local axis, as part of the shared platform simulation
 * step. It also gives callers a horizontal tangent direction and a surface speed, so they can
 * carry riders along with the spin.
 */
using UnityEngine;
using LT;
using Playful.SuperLucky.Effects;
using Playful.SuperLucky.Gameplay.Player;

[RequireComponent(typeof(Rigidbody))]
public class PlatformRotating : Platform {
    private Transform _transform;

    public float Radius = 2f;

    [SerializeField]
    private float _rotationPerSecond = 45.0f;

    [SerializeField]
    private Vector3 _localAxis = Vector3.up;
    
    protected override void Awake() {
        _transform = this.transform;
        base.Awake();
    }

    protected override void Simulate(float deltaTime) {
        _transform.localRotation *= Quaternion.AngleAxis(_rotationPerSecond * deltaTime, _localAxis);
    }

    public Vector3 GetForward() {
        // Vector3 converts to Vector4 with w = 0, so translation is ignored while rotation and
        // scale still apply.
        Vector3 v = this.transform.localToWorldMatrix * _localAxis;
        return Vector3.Cross(Vector3.up, v).normalized;
    }

    public float GetSurfaceVelocity() {
        // Radius is in unscaled units: 2 × 0.01745 × 45 ≈ 1.57 units per second at a y scale of 1.
        return Radius * Mathf.Deg2Rad * _rotationPerSecond * this.transform.localScale.y;
    }

    public void SetSpeed(float rotationPerSecond) {
        _rotationPerSecond = rotationPerSecond;
    }

    public float GetSpeed() {
        return _rotationPerSecond;
    }
}
