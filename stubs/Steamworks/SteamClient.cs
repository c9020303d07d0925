// Stand-in for Steamworks.SteamClient: keeps the warning hook; the stand-in has no warnings to send.
namespace Steamworks
{
    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t WarningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t hook) { WarningMessageHook = hook; }
    }
}
