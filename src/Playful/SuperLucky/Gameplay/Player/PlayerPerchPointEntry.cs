using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Marks a spot the player may jump to from a perch when perch points are not being scanned for.
	/// </summary>
	public class PlayerPerchPointEntry : MonoBehaviour
	{
	}
}
