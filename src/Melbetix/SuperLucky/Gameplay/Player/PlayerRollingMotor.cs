/*
 * Rolls the player as a ball. OnMotorEnabled saves the controller collider's shape, resizes it
 * into a ball and shrinks the model; OnMotorDisabled puts all of these back, so the two must be
 * called in pairs. Each ApplyMotor frame builds the private _velocity from gravity, input
 * acceleration that brakes harder against the direction of travel, a slope push, a speed cap and a
 * conveyor push, moves the CharacterController, then corrects velocity from the displacement that
 * actually happened after hits. Hit callbacks record the contact normal; bounce events replace the
 * velocity and can pause gravity for a while; LockBall freezes the ball.
 */
using System.Collections;
using Playful.Events;
using Playful.SuperLucky.Camera;
using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Global;
using Playful.SuperLucky.Interactions;
using Playful.Unity.Audio;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	public class PlayerRollingMotor : PlayerMotor
	{
		public GameObject PlayerModelReference;

		public Vector3 PlayerBallScale = new Vector3(0.8f, 0.8f, 0.8f);

		public float PlayerBallColliderRadius = 1f;

		public float Acceleration = 8f;

		public float Deceleration = 15f;

		public float MaximumSpeed = 6f;

		/// <summary>
		/// Added per second to _velocity while _useGravity is set.
		/// </summary>
		public Vector3 Gravity = Vector3.down * 9.8f;

		/// <summary>
		/// Cleared by a bounce coroutine or LockBall; while cleared, ApplyMotor also ignores input.
		/// </summary>
		private bool _useGravity = true;

		/// <summary>
		/// Strength of the push along the horizontal part of the ground normal while grounded,
		/// which rolls the ball downhill.
		/// </summary>
		public float SlopeGravity = 2f;

		public float Radius = 0.4f;

		[SerializeField]
		private float _collisionNormalDotIsWall = 0.75f;

		/// <summary>
		/// Extra speed along the last contact normal, applied for one frame after a hit.
		/// </summary>
		public float EdgeNudge = 1f;

		public bool CanBounce = true;

		/// <summary>
		/// The ball's own velocity; it is copied to the controller at the end of ApplyMotor.
		/// </summary>
		private Vector3 _velocity;

		private Vector3 _currentNormal;

		private Vector3 _lastPosition;

		private bool _didNormalCollision;

		/// <summary>
		/// Latched once the ball falls below the death height; ApplyMotor then returns early, so
		/// the reload is asked for once.
		/// </summary>
		private bool _dead;

		/// <summary>
		/// Roll angles in degrees, kept between 0 and 360.
		/// </summary>
		private float _xMovementRotation;

		private float _zMovementRotation;

		private bool _wasBounced;

		private bool _shouldApplyMotor = true;

		private Vector3 _initialBodyColliderCenter = default(Vector3);

		private Vector3 _rollingBodyColliderCenter = default(Vector3);

		private Vector3 _initialColliderCenter;

		private float _initialColliderRadius;

		private float _initialColliderHeight;

		private bool _motorActive;

		/// <summary>
		/// Reused for each hit instead of allocating a new event.
		/// </summary>
		private CollisionInteractionEvent _cachedCollisionInteractionEvent;

		/// <summary>
		/// Set from outside; each component drops by 2 per second and is held at zero or above.
		/// </summary>
		public Vector3 CurrentConveyorVelocity = Vector3.zero;

		/// <summary>
		/// Records the normal for ApplyMotor and passes a collision event to the hit object; it
		/// always returns true.
		/// </summary>
		public override bool OnPlayerControllerColliderHit(ControllerColliderHit hit)
		{
			_didNormalCollision = true;
			_currentNormal = hit.normal;
			if (_cachedCollisionInteractionEvent == null)
			{
				_cachedCollisionInteractionEvent = new CollisionInteractionEvent(this, hit.collider, hit.normal);
			}
			else
			{
				_cachedCollisionInteractionEvent.Init(this, hit.collider, hit.normal);
			}
			hit.transform.SendEvent(_cachedCollisionInteractionEvent);
			return true;
		}

		public override bool OnBounceInteraction(BounceInteractionEvent e)
		{
			if (!CanBounce)
			{
				return true;
			}
			if (e == null)
			{
				return true;
			}
			_wasBounced = true;
			e.Accept();
			// E.g. normal up and BounceDistance 10 give _velocity (0, 10, 0), replacing any
			// previous speed.
			Vector3 velocity = e.Normal * e.BounceDistance;
			_velocity = velocity;
			if (e.DelayGravity > 0f)
			{
				StartCoroutine(DisableGravityForDuration(e.DelayGravity));
			}
			return true;
		}

		private IEnumerator DisableGravityForDuration(float duration)
		{
			_useGravity = false;
			yield return new WaitForSeconds(duration);
			_useGravity = true;
		}

		/// <summary>
		/// Zeroes all velocity; locking also stops bounces, gravity and ApplyMotor until unlocked.
		/// </summary>
		public void LockBall(bool isLocked)
		{
			CanBounce = !isLocked;
			_velocity = Vector3.zero;
			Controller.Velocity = Vector3.zero;
			Controller.SetTargetVelocity(Vector3.zero);
			_useGravity = !isLocked;
			_shouldApplyMotor = !isLocked;
		}

		/// <summary>
		/// Holds a fade-out until a CameraMotor instance exists, waits 0.25 s, then releases it.
		/// </summary>
		private IEnumerator FadeInRoutine()
		{
			GlobalFadeController.RequestFadeOut(this, GlobalFadeController.DesiredFadeType.Normal);
			while (CameraMotor.Instance == null)
			{
				yield return null;
			}
			yield return new WaitForSeconds(0.25f);
			yield return GlobalFadeController.ReleaseFadeOut(this, GlobalFadeController.DesiredFadeType.Normal);
		}

		private new void Start()
		{
			base.Start();
		}

		public override void OnMotorEnabled()
		{
			// Saved before being overwritten so OnMotorDisabled can restore them.
			_initialColliderCenter = PlayerController.Instance.Collider.center;
			_initialColliderRadius = PlayerController.Instance.Collider.radius;
			_initialColliderHeight = PlayerController.Instance.Collider.height;
			PlayerController.Instance.Collider.center = Vector3.zero;
			PlayerController.Instance.Collider.radius = PlayerBallColliderRadius;
			PlayerController.Instance.Collider.height = PlayerBallColliderRadius * 2f;
			PlayerModelReference.transform.localPosition = new Vector3(0f, (0f - _initialColliderCenter.y) + PlayerBallColliderRadius * 0.5f, 0f);
			_initialBodyColliderCenter = PlayerController.Instance.BodyCollider.center;
			_rollingBodyColliderCenter = _initialBodyColliderCenter;
			// Applied in LateUpdate while the motor is active.
			_rollingBodyColliderCenter.y = -0.37f;
			PlayerModelReference.transform.localScale = PlayerBallScale;
			_velocity = Controller.Velocity;
			// Raises the transform by the old center height, since the collider center moves to
			// zero; OnMotorDisabled lowers it by the same amount.
			base.transform.position += new Vector3(0f, _initialColliderCenter.y, 0f);
			_motorActive = true;
		}

		public override void OnMotorDisabled()
		{
			PlayerController.Instance.Collider.center = _initialColliderCenter;
			PlayerController.Instance.Collider.radius = _initialColliderRadius;
			PlayerController.Instance.Collider.height = _initialColliderHeight;
			PlayerController.Instance.BodyCollider.center = _initialBodyColliderCenter;
			PlayerModelReference.transform.localPosition = Vector3.zero;
			PlayerModelReference.transform.localScale = new Vector3(1f, 1f, 1f);
			base.transform.position += new Vector3(0f, 0f - _initialColliderCenter.y, 0f);
			_motorActive = false;
		}

		public override bool ApplyMotor()
		{
			if (_dead || !_shouldApplyMotor)
			{
				return false;
			}
			if (_useGravity)
			{
				_velocity += Gravity * Time.deltaTime;
			}
			Vector3 input = Controller.Input.WorldSpaceInput;
			if (!_useGravity)
			{
				input = Vector3.zero;
			}
			Vector3 horizontalVelocity = _velocity;
			horizontalVelocity.y = 0f;
			float acceleration;
			if (horizontalVelocity.sqrMagnitude > 0f)
			{
				Vector3 travelDirection = horizontalVelocity.normalized;
				// E.g. input against travel gives dot -1, brake 1 and Deceleration 15;
				// perpendicular input gives Acceleration 8; dot -0.5 gives 11.5.
				float brakeAmount = Mathf.Clamp01(0f - Vector3.Dot(travelDirection, input));
				acceleration = Mathf.Lerp(Acceleration, Deceleration, brakeAmount);
			}
			else
			{
				acceleration = Acceleration;
			}
			horizontalVelocity += input * acceleration * Time.deltaTime;
			if (Controller.Collider.isGrounded)
			{
				Vector3 slopePush = _currentNormal;
				slopePush.y = 0f;
				slopePush *= SlopeGravity;
				horizontalVelocity += slopePush * Time.deltaTime;
			}
			// Caps horizontal speed only; the vertical part is put back next.
			horizontalVelocity = Vector3.ClampMagnitude(horizontalVelocity, MaximumSpeed);
			horizontalVelocity.y = _velocity.y;
			_velocity = horizontalVelocity;
			_lastPosition = base.transform.position;
			Vector3 moveVelocity = _velocity;
			// The nudge uses the normal from the previous move and clears the flag, so hits during
			// this Move can set it again.
			if (_didNormalCollision)
			{
				_didNormalCollision = false;
				moveVelocity += _currentNormal * EdgeNudge;
			}
			Controller.Collider.Move(moveVelocity * Time.deltaTime + CurrentConveyorVelocity * Time.deltaTime);
			// Unless this frame bounced, vertical velocity takes the real displacement capped at
			// the current speed, and on walls the horizontal part does too.
			if (_didNormalCollision && !_wasBounced)
			{
				Vector3 displacementVelocity = (base.transform.position - _lastPosition) / Time.deltaTime;
				displacementVelocity = Vector3.ClampMagnitude(displacementVelocity, _velocity.magnitude);
				_velocity.y = displacementVelocity.y;
				if (Vector3.Dot(_currentNormal.normalized, Vector3.up) < _collisionNormalDotIsWall)
				{
					_velocity.x = displacementVelocity.x;
					_velocity.z = displacementVelocity.z;
				}
			}
			if (Controller.Collider.isGrounded)
			{
				Controller.OverrideLastGroundContactPosition(base.transform.position);
			}
			if (base.transform.position.y < GameConfiguration.Instance.ActiveLevelSettings.DeathY)
			{
				_dead = true;
				GameHook.Instance.LoadScene(GameScenesInterface.PersistentLevelName, GameHook.LoadType.Reload);
				PlayfulAudio.PostEvent("Lucky_Death");
			}
			// With radius 1 the circumference is about 6.28, so rolling that far adds 360 degrees.
			float circumference = PlayerBallColliderRadius * 2f * Mathf.PI;
			_xMovementRotation += _velocity.x * Time.deltaTime / circumference * 360f;
			_zMovementRotation += _velocity.z * Time.deltaTime / circumference * 360f;
			if (_xMovementRotation < 0f)
			{
				_xMovementRotation += 360f;
			}
			if (_xMovementRotation > 360f)
			{
				_xMovementRotation -= 360f;
			}
			if (_zMovementRotation < 0f)
			{
				_zMovementRotation += 360f;
			}
			if (_zMovementRotation > 360f)
			{
				_zMovementRotation -= 360f;
			}
			if (PlayerController.Instance.Input.RawInput.magnitude > 0f)
			{
				Vector3 inputDirection = new Vector3(PlayerController.Instance.Input.RawInput.x, 0f, PlayerController.Instance.Input.RawInput.y);
				// Turns toward the raw input direction, blending 4 × deltaTime of the way each
				// frame.
				base.transform.rotation = Quaternion.Slerp(base.transform.rotation, Quaternion.LookRotation(inputDirection), 8f * Time.deltaTime * 0.5f);
				PlayerController.Instance.VisualController.SetAnimFloat("Turning", 0f, 0f, Time.deltaTime);
			}
			Controller.Velocity = _velocity;
			Controller.SetTargetVelocity(_velocity);
			_wasBounced = false;
			CurrentConveyorVelocity = Vector3.Max(Vector3.zero, CurrentConveyorVelocity - Vector3.one * 2f * Time.deltaTime);
			return true;
		}

		/// <summary>
		/// After movement, keeps the body collider on the ball with the rolling center while the
		/// motor is active.
		/// </summary>
		public void LateUpdate()
		{
			CapsuleCollider bodyCollider = PlayerController.Instance.BodyCollider;
			if (bodyCollider != null && _motorActive)
			{
				bodyCollider.transform.position = base.transform.position;
				bodyCollider.center = _rollingBodyColliderCenter;
			}
		}

		public override void EvaluateInput()
		{
		}

		public override bool UseGravityOverride()
		{
			return true;
		}
	}
}
