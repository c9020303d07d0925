using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Npc.Companion
{
	/// <summary>
	/// Something the companion can be sent to; a collectable one is fetched back to the player.
	/// </summary>
	public class CompanionInteractTarget : MonoBehaviour
	{
		public bool isCollectable;
	}
}
