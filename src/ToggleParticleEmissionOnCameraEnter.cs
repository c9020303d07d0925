/*
 * Sets a particle system's emission rate to InsideValue when the first camera eye enters the
 * trigger, and to OutsideValue when the last one leaves.
 */
using UnityEngine;

public class ToggleParticleEmissionOnCameraEnter : TriggerOnCameraEyeTrigger
{
    public enum State
    {
        None = 0,
        CameraInside = 1,
        CameraOutside = 2,
    }

    [Tooltip("Lerps to this value when the camera is outside")]
    public float OutsideValue;
    [Tooltip("Lerps to this value when the camera is inside")]
    public float InsideValue = 100;

    [Tooltip("Which ParticleSystem to modify?")]
    public ParticleSystem particle;

    private State _state;
    public State CameraState
    {
        get { return _state; }
        private set { _state = value; }
    }

    private float CurrentValue;

    /// <summary>
    /// The rate is assigned at once on each transition, with no change spread over time.
    /// </summary>
    protected override void OnFirstEyeEnter()
    {
        particle.emissionRate = InsideValue;
    }

    protected override void OnLastEyeExit()
    {
        particle.emissionRate = OutsideValue;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }
}
