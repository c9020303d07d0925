using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent when the companion has brought a pickup to the player.
	/// </summary>
	public class PlayerCompanionCollectionCompletedEvent
	{
		public PlayerCompanionCollectionCompletedEvent(Component pickup)
		{
			Pickup = pickup;
		}

		public Component Pickup { get; private set; }
	}
}
