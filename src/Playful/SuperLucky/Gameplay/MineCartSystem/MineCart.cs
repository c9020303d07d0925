using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.MineCartSystem
{
	/// <summary>
	/// A cart the player boards by touching it. While ridden, its ground collider and tracker
	/// stand in for the player's, and the cart runs the rider's motor, whose position lock keeps
	/// the controller from moving the player; once the rider has jumped off it cannot be boarded
	/// again.
	/// </summary>
	public class MineCart : MonoBehaviour
	{
		public Transform RiderAttachPoint;
		public CapsuleCollider GroundCollider;
		public GroundCollisionTracker GroundTracker;
		public Animator Animator;

		public string JumpAnimTrigger = "Jump";
		public string GroundedAnimBool = "Grounded";

		public bool PlayerJumped { get; set; }

		private PlayerMineCartMotor _rider;

		public void SetAnimSpeed(float speed)
		{
			if (Animator != null)
			{
				Animator.speed = speed;
			}
		}

		public void SetJumpTrigger()
		{
			if (Animator != null)
			{
				Animator.SetTrigger(JumpAnimTrigger);
			}
		}

		public void SetAnimGrounded(bool grounded)
		{
			if (Animator != null)
			{
				Animator.SetBool(GroundedAnimBool, grounded);
			}
		}

		public void Disembark()
		{
			if (GroundCollider != null)
			{
				GroundCollider.gameObject.SetActive(false);
			}
		}

		private void Update()
		{
			if (_rider != null && PlayerController.Instance.ActiveMotor == _rider)
			{
				_rider.EvaluateInput();
				_rider.ApplyMotor();
			}
		}

		private void OnTriggerEnter(Collider other)
		{
			if (PlayerJumped)
			{
				return;
			}

			var player = other.GetComponentInParent<PlayerController>();
			var motor = player != null ? player.GetComponent<PlayerMineCartMotor>() : null;
			if (motor == null || player.ControllerState == PlayerControllerState.MineCart)
			{
				return;
			}

			motor.Cart = this;
			_rider = motor;
			// Locked first, so the motor's own lock does not send the player back to Default;
			// input stays on for the cart's jump and stomp.
			player.AddPositionLock(this);
			player.SetDesiredControllerState(PlayerControllerState.MineCart);
			player.RemovePositionLock(this);
			player.Input.InputEnabled = true;
		}
	}
}
