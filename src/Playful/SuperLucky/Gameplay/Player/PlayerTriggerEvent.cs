using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to a trigger the player entered, or to what the tail swipe reached. A receiver sets
	/// IsLethal to kill the player.
	/// </summary>
	public class PlayerTriggerEvent : PlayerControllerEvent
	{
		public PlayerTriggerEvent(PlayerController controller, Collider other, bool isTailSwipe = false) : base(controller)
		{
			Other = other;
			IsTailSwipe = isTailSwipe;
		}

		public Collider Other { get; private set; }
		public bool IsTailSwipe { get; private set; }
		public bool IsLethal { get; set; }
	}
}
