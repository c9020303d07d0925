namespace Playful.SuperLucky.Achievements
{
	/// <summary>
	/// Achievements unlocked by name: an achievement's id on the platform is its name here.
	/// </summary>
	public enum AchievementKeys
	{
		CollectCloverLucky
	}
}
