using UnityEngine;

namespace Playful.SuperLucky.Achievements
{
	/// <summary>
	/// The game's achievements; an achievement's id on the platform is its name here.
	/// </summary>
	public static class AchievementTable
	{
		public enum Achievements
		{
			Invalid,
			ACH_PROLOGUE,
			ACH_PRICERIGHT,
			ACH_1_500_COINS,
			ACH_5_000_COINS,
			ACH_12_000_COINS,
			ACH_BURROWDISTANCE
		}

		public static string AchievementIdToString(Achievements achievement)
		{
			return achievement.ToString();
		}

		/// <summary>Progress toward a target as a whole percentage, 0 to 100.</summary>
		public static int ProgressFromRatio(int value, int target)
		{
			if (target <= 0)
			{
				return 100;
			}
			return Mathf.Clamp((int)((long)value * 100 / target), 0, 100);
		}
	}
}
