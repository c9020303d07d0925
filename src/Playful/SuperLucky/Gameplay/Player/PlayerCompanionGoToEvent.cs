using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Sent to send the companion to a target.
	/// </summary>
	public class PlayerCompanionGoToEvent
	{
		public PlayerCompanionGoToEvent(Transform target)
		{
			Target = target;
		}

		public Transform Target { get; private set; }
	}
}
