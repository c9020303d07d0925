using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Turns the player to face a new direction.
	/// </summary>
	public class ForceDirectionChangeEvent
	{
		public ForceDirectionChangeEvent(Quaternion newRotation)
		{
			NewRotation = newRotation;
		}

		public Quaternion NewRotation { get; private set; }
	}
}
