namespace Playful.SuperLucky.Gameplay.Pickups
{
	/// <summary>
	/// Serialized by position, so new effects go at the end; reordering shifts stored values.
	/// </summary>
	public enum PickupEffect
	{
		AddCoin,
		AddEnergy,
		AddHealth,
		AddLife,
		CompleteLevelObjective,

		CollectVRPower,

		FoxBerry, //Created for PC3 for gum wads.

		ActivateSlidePower, //Created for PC3 for gum wads.
		AddSpecialCoin, //created for LYK2018 for new coin collect type.

		AddScore, //Created for LYk2018 for trinkets that add score

		/// <summary>
		/// Added to the end to not break serialization in the tool :(
		/// </summary>
		AddCompanion,
		MineCartBoost
	}
}
