// Stand-in for Steamworks.SteamFriends: the local user's name; without an overlay the store page does not open.
namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName() { return System.Environment.UserName; }

        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag) { }
    }
}
