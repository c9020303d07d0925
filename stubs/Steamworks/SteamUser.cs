// Stand-in for Steamworks.SteamUser: the local user's Steam id, the same on every run for one machine user.
namespace Steamworks
{
    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            uint account = 0;
            foreach (char c in System.Environment.UserName)
            {
                account = account * 31 + c;
            }
            return new CSteamID(76561197960265728UL + account);
        }
    }
}
