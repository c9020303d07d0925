namespace Playful.SuperLucky.Achievements
{
	/// <summary>
	/// An interface that can be used to wrap various achievement APIs.
	/// </summary>
	internal interface IAchievementHandler
	{
		/// <summary>
		/// Reports partial progress toward an achievement identified by its string id.
		/// </summary>
		void UpdateAchievementProgress(string achievementId, int progress);

		void UnlockAchievement(string achievementId);
	}
}
