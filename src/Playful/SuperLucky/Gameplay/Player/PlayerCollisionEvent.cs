using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to what the player's body ran into. A receiver sets IsLethal to kill the player.
	/// </summary>
	public class PlayerCollisionEvent : PlayerControllerEvent
	{
		public PlayerCollisionEvent(PlayerController controller, Collider hitCollider, Vector3 hitNormal) : base(controller)
		{
			Other = hitCollider;
			HitNormal = hitNormal;
			CollisionType = PlayerCollisionType.Physics;
		}

		public Collider Other { get; private set; }
		public Vector3 HitNormal { get; private set; }
		public Vector3 MoveDirection { get; private set; }
		public PlayerCollisionType CollisionType { get; set; }
		public bool IsLethal { get; set; }

		public void SetMoveDirection(Vector3 moveDirection)
		{
			MoveDirection = moveDirection;
		}
	}
}
