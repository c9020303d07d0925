using Playful.SuperLucky.Gameplay.Motors.Player;
using Playful.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay.MineCartSystem
{
	/// <summary>
	/// A cart the player boards by touching it. While ridden, its ground collider and tracker
	/// stand in for the player's; once the rider has jumped off it cannot be boarded again.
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
			player.SetDesiredControllerState(PlayerControllerState.MineCart);
		}
	}
}
