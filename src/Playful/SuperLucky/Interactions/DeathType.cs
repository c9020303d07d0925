namespace Playful.SuperLucky.Interactions
{
	/// <summary>
	/// Damage is declared first and is the zero value of an unset DeathType.
	/// </summary>
	public enum DeathType
	{
		Damage,
		Fall,
		Squished,

		/// <summary>
		/// Still retained by the game, but presently unused, but has art/programming intent.
		/// </summary>
		Kicked,

		Swiped,
		Self,
	}
}
