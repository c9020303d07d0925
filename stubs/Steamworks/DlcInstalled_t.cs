// Stand-in for Steamworks.DlcInstalled_t: the callback posted when a DLC gets installed.
namespace Steamworks
{
    public struct DlcInstalled_t
    {
        public AppId_t m_nAppID;
    }
}
