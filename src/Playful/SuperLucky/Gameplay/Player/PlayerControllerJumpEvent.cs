using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent once a jump has started, to the player, globally and to the ground it left.
	/// </summary>
	public class PlayerControllerJumpEvent : PlayerControllerEvent
	{
		public PlayerControllerJumpEvent(PlayerController controller, Vector3 velocity, Collider contactedCollider, bool isStrongPlatformJump) : base(controller)
		{
			Velocity = velocity;
			ContactedCollider = contactedCollider;
			StrongPlatformJump = isStrongPlatformJump;
		}

		public Vector3 Velocity { get; private set; }
		public Collider ContactedCollider { get; private set; }
		public bool StrongPlatformJump { get; private set; }
	}
}
