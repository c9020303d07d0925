// Stand-in for Steamworks.SteamUserStats: achievements unlocked and their progress, kept in memory.
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>
    /// Unlike Steam, every call here succeeds for any name without RequestCurrentStats, progress
    /// shows no notification, and StoreStats sends nothing and posts no UserStatsStored_t.
    /// </summary>
    public static class SteamUserStats
    {
        private static readonly HashSet<string> _achieved = new HashSet<string>();
        private static readonly Dictionary<string, uint> _progress = new Dictionary<string, uint>();

        public static bool SetAchievement(string pchName)
        {
            lock (_achieved)
            {
                _achieved.Add(pchName);
                return true;
            }
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            lock (_achieved)
            {
                pbAchieved = _achieved.Contains(pchName);
                return true;
            }
        }

        public static bool ClearAchievement(string pchName)
        {
            lock (_achieved)
            {
                _achieved.Remove(pchName);
                _progress.Remove(pchName);
                return true;
            }
        }

        /// <summary>Shows progress toward a locked achievement; it does not unlock it.</summary>
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            lock (_achieved)
            {
                if (_achieved.Contains(pchName) || nCurProgress >= nMaxProgress)
                {
                    return false;
                }
                _progress[pchName] = nCurProgress;
                return true;
            }
        }

        public static bool StoreStats() { return true; }
    }
}
