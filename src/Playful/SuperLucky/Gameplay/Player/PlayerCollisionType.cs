using System;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Used in situations where we could have two different types of player collisions.
	/// </summary>
	[Flags]
	public enum PlayerCollisionType
	{
		/// <summary>
		/// Physics is zero, so compare by equality; a flag test for it always passes.
		/// </summary>
		Physics = 0, //The collider that is standard
		TailSwipe = 1 //e.g. the tail
	}
}
