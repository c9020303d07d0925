// Stand-in for Steamworks.RemoteStorageFileReadAsyncComplete_t: result of SteamRemoteStorage.FileReadAsync.
namespace Steamworks
{
    public struct RemoteStorageFileReadAsyncComplete_t
    {
        public SteamAPICall_t m_hFileReadAsync;
        public EResult m_eResult;
        public uint m_nOffset;
        public uint m_cubRead;
    }
}
