// Stand-in for Steamworks.CSteamID: the signed-in user's Steam id.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong value) { m_SteamID = value; }

        public override string ToString() { return m_SteamID.ToString(); }
    }
}
