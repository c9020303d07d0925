// Stand-in for Steamworks.SteamApps: the app's DLC list and their ownership; nothing is owned unless a test says so.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamApps
    {
        private static readonly List<KeyValuePair<AppId_t, string>> _dlcs = new List<KeyValuePair<AppId_t, string>>();
        private static readonly HashSet<AppId_t> _owned = new HashSet<AppId_t>();

        /// <summary>
        /// Stand-in only, for tests: lists a DLC of the app as the store would, owned or not. A DLC
        /// that becomes owned is reported through DlcInstalled_t as Steam does on install.
        /// </summary>
        public static void StandInSetDlc(AppId_t appId, string name, bool owned)
        {
            lock (_dlcs)
            {
                if (!_dlcs.Exists(kvp => kvp.Key == appId))
                {
                    _dlcs.Add(new KeyValuePair<AppId_t, string>(appId, name));
                }
                bool wasOwned = _owned.Contains(appId);
                if (owned) _owned.Add(appId); else _owned.Remove(appId);
                if (owned && !wasOwned)
                {
                    SteamAPI.Post(new DlcInstalled_t { m_nAppID = appId });
                }
            }
        }

        public static int GetDLCCount()
        {
            lock (_dlcs)
            {
                return _dlcs.Count;
            }
        }

        public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
        {
            lock (_dlcs)
            {
                if (iDLC < 0 || iDLC >= _dlcs.Count)
                {
                    pAppID = default(AppId_t);
                    pbAvailable = false;
                    pchName = string.Empty;
                    return false;
                }
                pAppID = _dlcs[iDLC].Key;
                pbAvailable = _owned.Contains(pAppID);
                pchName = _dlcs[iDLC].Value ?? string.Empty;
                if (pchName.Length >= cchNameBufferSize)
                {
                    pchName = pchName.Substring(0, cchNameBufferSize - 1);
                }
                return true;
            }
        }

        public static bool BIsDlcInstalled(AppId_t appID)
        {
            lock (_dlcs)
            {
                return _owned.Contains(appID);
            }
        }
    }
}
