// Stand-in for Steamworks.SteamUtils: no overlay and not a Steam Deck.
namespace Steamworks
{
    public static class SteamUtils
    {
        public static bool IsOverlayEnabled() { return false; }

        public static bool IsSteamRunningOnSteamDeck() { return false; }
    }
}
