using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Pickups
{
	/// <summary>
	/// A fairy pickup that a break effect can spawn; its collection is announced with
	/// FairyPickupCollectedEvent.
	/// </summary>
	public class FairyCollectable : MonoBehaviour
	{
		public class FairyPickupCollectedEvent
		{
		}

		public string CollectSound = "foxberry_collect";
	}
}
