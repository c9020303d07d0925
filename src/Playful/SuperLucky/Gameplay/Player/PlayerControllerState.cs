namespace Playful.SuperLucky.Gameplay.Player
{
	/// <summary>
	/// This indicates what variety of mobility the player has at any time.
	/// NOTE: Several of these states are mutually exclusive.
	/// </summary>
	public enum PlayerControllerState
	{
		/// <summary>
		/// Default is declared first, so it is the zero value of an unset field.
		/// </summary>
		Default,
		OnWalkingWall, //Can't phaes this w/oching "activeWallClimb" stuff.
		Climbing,
		Perching,
		Dead,
		Gliding,
		Burrowing,
		Rolling,
		NotRolling,
		MineCart,
		Flyby,
		Diving,
		Sliding
	}
}
