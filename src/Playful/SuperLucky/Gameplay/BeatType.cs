namespace Playful.SuperLucky.Gameplay
{
	/// <summary>
	/// A length of time in music beats.
	/// </summary>
	public enum BeatType
	{
		Full,
		Half,
		Quarter,
		Double
	}
}
