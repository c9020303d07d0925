/*
 * A storage backend over Steam Remote Storage that saves each key as a file named after the key
 * plus .dat. The _data field also acts as a single busy flag: it is non-null while a read or write
 * is in flight, and a read or write started meanwhile is rejected. A read starts an async file
 * read and passes the bytes to the stored callback on the main thread. A write copies the stream
 * on a thread-pool thread and starts an async write. Initialize must run once the Steam API is up,
 * since it creates the call-result objects both paths use.
 */
using System;
using System.IO;
using System.Threading;
using Steamworks;
using Playful.Unity.Debug;
using Playful.Unity.Config;
using Playful.Unity.Utility;

namespace Playful.SuperLucky.Storage.Steam {
  public class SteamStorageManager : IStorageManager {
    public SteamStorageManager() {

    }

    public event SavingStatusChanged OnSavingStatusChanged;

    private string GetFilePath(string key) {
      // e.g. the key SaveFile maps to SaveFile.dat, the file DeleteSave removes.
      return key + ".dat";
    }

    /// <summary>
    /// Non-null means an operation is in flight; during a read it is also the buffer the completion
    /// fills.
    /// </summary>
    private byte[] _data = null;
    public void Read(string k, Action<Stream> callback) {
      string key = k;
      key = GetFilePath(key);
      // A null callback is rejected first, since the read result can only be delivered through it.
      if (callback == null) {
        DebugPlayful.LogError("null callback not supported, ignoring");
        return;
      }
      if (_data != null) {
        DebugPlayful.LogError("read already in progress, ignoring");
        callback.Invoke(null);
        return;
      }
      if (!SteamManager.Initialized) {
        callback.Invoke(null);
        return;
      }
      int size = SteamRemoteStorage.GetFileSize(key);
      // A size of 0 is reported as null without starting a read.
      if (size == 0) {
        _data = null;
        callback.Invoke(null);
        return;
      }
      try {
        _data = new byte[size];
        _fileReadAsyncHandle = SteamRemoteStorage.FileReadAsync(key, 0, (uint)size);
        if (_fileReadAsyncHandle == SteamAPICall_t.Invalid) {
          DebugPlayful.LogError("Failed to read file, returned SteamAPICall_t.Invalid");
          _data = null;
          callback.Invoke(null);
          return;
        }
        // Binds the handle to the completion handler; if Initialize did not create the call
        // result, this line throws and the catch reports null.
        OnRemoteStorageFileReadAsyncCompleteCallResult.Set(_fileReadAsyncHandle);
        _readAsyncCallback = callback;
      } catch (Exception) {
        _data = null;
        callback.Invoke(null);
      }
    }

    public void Write(string k, Stream stream) {
      string key = GetFilePath(k);
      if (!SteamManager.Initialized) {
        return;
      }
      if (_data != null) {
        // We're already doing IO, ignore this write
        return;
      }
      // The write runs on a thread-pool thread; _data is marked busy here, before it is queued,
      // so a second read or write starting before then is blocked.
      _data = new byte[0];
      ThreadPool.QueueUserWorkItem(_ => {
        try {
          // FileWriteAsync replaces the old file, so a failed write leaves the previous save in place.

          _data = new byte[stream.Length];

          stream.Read(_data, 0, (int)stream.Length);

          // An invalid handle resets _data so later operations are not blocked.
          var handle = SteamRemoteStorage.FileWriteAsync(key, _data, (uint)_data.Length);
          if (handle == SteamAPICall_t.Invalid) {
            DebugPlayful.LogError($"SteamStorageManager::Write failed for file {key} with {stream.Length} bytes of data");
            _data = null;
          } else {
            OnRemoteStorageFileWriteAsyncCompleteCallResult.Set(handle);
          }
        } catch (Exception) {
          _data = null;
        }
      });

    }
    /// <summary>
    /// Handle of the pending read, kept for the Invalid check.
    /// </summary>
    private SteamAPICall_t _fileReadAsyncHandle;
    private CallResult<RemoteStorageFileWriteAsyncComplete_t> OnRemoteStorageFileWriteAsyncCompleteCallResult;
    private CallResult<RemoteStorageFileReadAsyncComplete_t> OnRemoteStorageFileReadAsyncCompleteCallResult;
    /// <summary>
    /// Stays at its default value until Initialize finds the Steam API ready.
    /// </summary>
    private InitializationState _state;
    private Action<Stream> _readAsyncCallback = null;

    public InitializationState GetState() {
      return _state;
    }
      
    public void Initialize() {
      if (SteamManager.Initialized) {
        // set up async result callbacks
        OnRemoteStorageFileWriteAsyncCompleteCallResult = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create(OnRemoteStorageFileWriteAsyncComplete);
        OnRemoteStorageFileReadAsyncCompleteCallResult = CallResult<RemoteStorageFileReadAsyncComplete_t>.Create(OnRemoteStorageFileReadAsyncComplete);

        // saves are all set, Initialized the platform
        _state = InitializationState.Initialized;
      }
    }

    public void DeleteSave() {
      string key = GetFilePath("SaveFile");
      if (SteamManager.Initialized) {
        SteamRemoteStorage.FileDelete(key);
      }
    }

    private void OnRemoteStorageFileReadAsyncComplete(RemoteStorageFileReadAsyncComplete_t pCallback, bool bIOFailure) {
      // The handler is moved to the main thread so the caller's callback runs there.
      ThreadSafeCallback.RunOnMainThread(() => {
        if (pCallback.m_eResult != EResult.k_EResultOK) {
          _data = null;
          _readAsyncCallback(null);
        } else {
          try {
            // Fills _data, which was sized from the file size taken when the read began.
            bool ret = SteamRemoteStorage.FileReadAsyncComplete(pCallback.m_hFileReadAsync, _data, pCallback.m_cubRead);
            if (!ret) {
              _data = null;
              _readAsyncCallback(null);
            } else {
              // MemoryStream wraps the buffer without copying it; _data is cleared afterwards so
              // the next operation can start while the stream keeps its reference.
              _readAsyncCallback(new MemoryStream(_data));
            }
          } catch (Exception) {
            _readAsyncCallback(null);
          }
          _data = null;
        }
      });
    }

    private void OnRemoteStorageFileWriteAsyncComplete(RemoteStorageFileWriteAsyncComplete_t pCallback, bool bIOFailure) {
      var size = _data.Length;
      // Clearing _data releases the busy flag whatever the result, so later reads and writes are
      // allowed.
      _data = null;
      if (bIOFailure || pCallback.m_eResult != EResult.k_EResultOK) {
        return;
      }
    }

    public void Read(string key, string container, Action<Stream> callback) {
      // Container-based reads are not supported and always answer null.
      callback?.Invoke(null);
    }

    /// <summary>
    /// Container-based writes are dropped.
    /// </summary>
    public void Write(string key, string container, Stream stream) {
    }

    public void Unload() {}

    public void IncrementSaveLock() {
      // nothing
    }

    public void DecrementSaveLock() {
      // nothing
    }
  }
}
