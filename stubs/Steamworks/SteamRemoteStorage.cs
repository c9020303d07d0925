// Stand-in for Steamworks.SteamRemoteStorage: Steam Cloud files kept in a local folder under Application.persistentDataPath.
using System;
using System.IO;

namespace Steamworks
{
    /// <summary>
    /// Unlike Steam Cloud, each call here works on the disk at once, under one lock: reads and
    /// writes are done before the call returns, and only their results wait for
    /// SteamAPI.RunCallbacks.
    /// </summary>
    public static class SteamRemoteStorage
    {
        private static readonly object _lock = new object();
        private static readonly System.Collections.Generic.Dictionary<SteamAPICall_t, byte[]> _reads = new System.Collections.Generic.Dictionary<SteamAPICall_t, byte[]>();

        private static string PathOf(string file)
        {
            string folder = Path.Combine(UnityEngine.Application.persistentDataPath, "SteamRemoteStorage");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, file);
        }

        public static int GetFileSize(string pchFile)
        {
            lock (_lock)
            {
                string path = PathOf(pchFile);
                return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
            }
        }

        public static bool FileExists(string pchFile)
        {
            lock (_lock)
            {
                return File.Exists(PathOf(pchFile));
            }
        }

        public static bool FileDelete(string pchFile)
        {
            lock (_lock)
            {
                string path = PathOf(pchFile);
                if (!File.Exists(path))
                {
                    return false;
                }
                File.Delete(path);
                return true;
            }
        }

        /// <summary>Reads the range now; FileReadAsyncComplete hands the bytes over once the result was delivered.</summary>
        public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead)
        {
            lock (_lock)
            {
                string path = PathOf(pchFile);
                RemoteStorageFileReadAsyncComplete_t result = new RemoteStorageFileReadAsyncComplete_t { m_nOffset = nOffset };
                byte[] data = null;
                if (!File.Exists(path))
                {
                    result.m_eResult = EResult.k_EResultFileNotFound;
                }
                else
                {
                    byte[] all = File.ReadAllBytes(path);
                    if (nOffset > all.Length)
                    {
                        result.m_eResult = EResult.k_EResultFail;
                    }
                    else
                    {
                        int count = (int)Math.Min(cubToRead, (uint)(all.Length - nOffset));
                        data = new byte[count];
                        Buffer.BlockCopy(all, (int)nOffset, data, 0, count);
                        result.m_eResult = EResult.k_EResultOK;
                        result.m_cubRead = (uint)count;
                    }
                }

                SteamAPICall_t call = SteamAPI.NewCall();
                result.m_hFileReadAsync = call;
                SteamAPI.Finish(call, result);
                if (data != null)
                {
                    _reads[call] = data;
                }
                return call;
            }
        }

        /// <summary>
        /// The bytes can be taken here as soon as FileReadAsync returns, even before RunCallbacks
        /// delivers its result, and only once per handle; Steam expects this call inside the read's
        /// completion handler.
        /// </summary>
        public static bool FileReadAsyncComplete(SteamAPICall_t hReadCall, byte[] pvBuffer, uint cubToRead)
        {
            lock (_lock)
            {
                byte[] data;
                if (!_reads.TryGetValue(hReadCall, out data) || pvBuffer == null || cubToRead > pvBuffer.Length)
                {
                    return false;
                }
                _reads.Remove(hReadCall);
                Buffer.BlockCopy(data, 0, pvBuffer, 0, (int)Math.Min(cubToRead, (uint)data.Length));
                return true;
            }
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            lock (_lock)
            {
                if (pvData == null || cubData > pvData.Length)
                {
                    return SteamAPICall_t.Invalid;
                }
                byte[] data = new byte[cubData];
                Buffer.BlockCopy(pvData, 0, data, 0, (int)cubData);
                // A disk error is thrown from here rather than reported as an EResult; the result
                // is always k_EResultOK.
                File.WriteAllBytes(PathOf(pchFile), data);
                return SteamAPI.Complete(new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK });
            }
        }
    }
}
