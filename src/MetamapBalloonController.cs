/*
 * Flies a balloon on the metamap from the left stick, steering relative to the camera. Each frame
 * the stick value is flattened onto the ground plane and rotated to face away from the main
 * camera. The velocity eases toward that target, and the balloon turns to face its velocity. It
 * also pitches forward in proportion to its speed.
 */
using UnityEngine;
using Playful.SuperLucky.Input;
using Playful.SuperLucky.Gameplay.Player;

public class MetamapBalloonController : MonoBehaviour {

	//Variables
	private Vector2 _rawInput;
	private Vector3 _worldSpaceInput;
	private Vector3 _velocity;

	public float MaximumTilt = 30f;
	public float TiltPerUnitOfSpeed = 2f;

	public float Acceleration = 2f;
	public float MaxSpeed = 2f;

	public float RotationLerp = 4f;

	void Update () 
	{
		_rawInput = GlobalInputManager.LeftStick.Value;
		_worldSpaceInput.Set(_rawInput.x, 0f, _rawInput.y);

		// The dead zone is on squared length, so stick deflections under about 0.316 give no
		// movement at all.
		if(_worldSpaceInput.sqrMagnitude < 0.1f)
			_worldSpaceInput.Set(0f,0,0f);

		// The heading runs from the camera to the balloon, flattened onto the ground, so pushing
		// up always carries the balloon away from the camera.
		Vector3 forward = this.transform.position - Camera.main.transform.position;
		forward.y = 0f;
		Quaternion cameraQ = Quaternion.LookRotation(forward);
		_worldSpaceInput = cameraQ*_worldSpaceInput;

		Vector3 newVelocity = _worldSpaceInput * MaxSpeed;
		// Velocity changes by at most Acceleration units per second, so with the defaults a stop
		// from full speed (2) takes one second.
		_velocity = Vector3.MoveTowards(_velocity, newVelocity, Acceleration*Time.deltaTime);

		float angle = _velocity.magnitude * TiltPerUnitOfSpeed;

		// At zero velocity the target keeps the balloon's current heading across the ground plane.
		Vector3 lookDirection = _velocity;
		if(lookDirection == Vector3.zero)
		{
			lookDirection = this.transform.forward;
			lookDirection.y = 0f;
		}
		Quaternion newRotation = Quaternion.LookRotation(lookDirection);
		// The pitch is speed times TiltPerUnitOfSpeed: full stick gives a speed of 2 and a tilt of
		// 2 × 2 = 4 degrees about the local right axis.
		newRotation = newRotation * Quaternion.AngleAxis(angle, Vector3.right);
		this.transform.rotation = Quaternion.Lerp(this.transform.rotation, newRotation, RotationLerp*Time.deltaTime);
		this.transform.position += _velocity*Time.deltaTime;
	}
}
