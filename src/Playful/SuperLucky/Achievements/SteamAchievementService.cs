/*
 * Reports achievement percentages to Steam user stats. 100 or more unlocks through
 * UnlockAchievement, which sets and stores the achievement; lower positive values only show
 * progress. Nothing is sent before SteamManager is initialized.
 */
using Steamworks;

namespace Playful.SuperLucky.Achievements
{
	/// <summary>
	/// Achievements through Steam user stats. Progress is a percentage; reaching 100 unlocks.
	/// </summary>
	internal class SteamAchievementService : IAchievementHandler, Playful.SuperLucky.StatTracking.IUserStatsManager
	{
		public void UpdateAchievementProgress(string achievementId, int progress)
		{
			if (progress >= 100)
			{
				UnlockAchievement(achievementId);
				return;
			}

			// Zero or negative progress shows nothing, so the uint cast only sees 1 to 99.
			if (progress > 0 && SteamManager.Initialized)
			{
				SteamUserStats.IndicateAchievementProgress(achievementId, (uint)progress, 100);
			}
		}

		public void UnlockAchievement(string achievementId)
		{
			if (string.IsNullOrEmpty(achievementId) || !SteamManager.Initialized)
			{
				return;
			}

			SteamUserStats.SetAchievement(achievementId);
			SteamUserStats.StoreStats();
		}
	}
}
