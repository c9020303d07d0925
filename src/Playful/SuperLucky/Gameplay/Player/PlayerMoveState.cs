namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// Locked is the zero value, so an uninitialised move state reads as unable to move.
	/// </summary>
	public enum PlayerMoveState
	{
		/// <summary>
		/// The player cannot move - this usually means that they're not able to control their movement.
		/// </summary>
		Locked,

		/// <summary>
		/// It appears that we are standing on the ground. This state is likely
		/// to be differentiated between a number of states in the near future.
		/// </summary>
		Grounded,

		/// <summary>
		/// We're in the air.
		/// </summary>
		InAir,

		/// <summary>
		/// We ride on a slope.
		/// </summary>
		OnSlope
	}
}
