// Stand-in for Steamworks.SteamAPIWarningMessageHook_t: the delegate Steam reports warnings to.
namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, System.Text.StringBuilder pchDebugText);
}
