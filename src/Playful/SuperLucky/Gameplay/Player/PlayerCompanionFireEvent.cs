using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent when the player fires the companion at the point the reticle aims at.
	/// </summary>
	public class PlayerCompanionFireEvent
	{
		public PlayerCompanionFireEvent(Vector3 playerAimTarget)
		{
			PlayerAimTarget = playerAimTarget;
		}

		public Vector3 PlayerAimTarget { get; private set; }
	}
}
