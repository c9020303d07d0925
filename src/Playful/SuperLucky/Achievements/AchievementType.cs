namespace Playful.SuperLucky.Achievements
{
	/// <summary>
	/// Achievements earned by what the player does; the name is the id given to the achievement handler.
	/// </summary>
	public enum AchievementType
	{
		Squish
	}
}
