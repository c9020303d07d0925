using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Physics
{
	/// <summary>
	/// A floor tile the ball wears down: each hit takes one of its hits away, and it breaks at none.
	/// </summary>
	public class mrBits_tile : MonoBehaviour
	{
		public int HitsToBreak = 3;

		public void damageTile()
		{
			HitsToBreak--;
			if (HitsToBreak <= 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
