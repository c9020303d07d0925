namespace Playful.SuperLucky.WorldMap
{
	/// <summary>
	/// WorldMap is zero, the value of an unset origin.
	/// </summary>
	public enum LoadMapRequestOrigin
	{
		WorldMap, //Start of the game - player pressed "Play"
		RegionMap,
		InGameMenu, //Pre-Flyover
		GameOver, //e.g. the map is loaded, but the game is over.
		InGameTrigger, //Another trigger loaded the map, e.g. burning
        LifeLost, //Death condition, but there are lives left.
	}
}
