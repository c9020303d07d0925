using System;

namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// What the player is doing. Allows us to check against these instead of
	/// checking each individual aspect of logic.
	/// NOTE: Several of these "states" are mutually exclusive.
	/// </summary>
	[Flags]
	public enum PlayerActionState
	{
		/// <summary>
		/// Bit flags; None is zero and passes every HasFlag test, so check it by equality.
		/// </summary>
		None = 0,
		Stomping = 1 << 0,
		TailSwipe = 1 << 1,
	}
}
