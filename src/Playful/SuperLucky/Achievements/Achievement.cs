namespace Playful.SuperLucky.Achievements
{
	/// <summary>
	/// Achievements unlocked by number: an achievement's id on the platform is its number here.
	/// </summary>
	public enum Achievement
	{
		ThisIsNotTheCarDealer
	}
}
