// Stand-in for Steamworks.RemoteStorageFileWriteAsyncComplete_t: result of SteamRemoteStorage.FileWriteAsync.
namespace Steamworks
{
    public struct RemoteStorageFileWriteAsyncComplete_t
    {
        public EResult m_eResult;
    }
}
