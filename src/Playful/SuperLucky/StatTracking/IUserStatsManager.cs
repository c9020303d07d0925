namespace Playful.SuperLucky.StatTracking
{
	/// <summary>
	/// The platform's per-user stats (Steam user stats, where achievements are kept). GameConfiguration
	/// resolves it once the records are loaded.
	/// </summary>
	public interface IUserStatsManager
	{
	}
}
