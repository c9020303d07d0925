/*
 * A storage backend that stores nothing. It reports itself as initialized, every read and write is
 * an empty method, and OpenStream returns the manager itself as a stream handler that yields no
 * stream, a DoesNotExist error and an Error state.
 */
using System;
using Playful.Unity.Debug;
using System.IO;

namespace Playful.SuperLucky.Storage.Simulated {
  public class DisabledStorageManager : IStorageManager, IStreamHandler {

    public DisabledStorageManager() {
    }

    public event SavingStatusChanged OnSavingStatusChanged;

    public IStreamHandler OpenStream(string path, StorageMode mode) {
      // Path and mode are ignored; this same instance serves every request.
      return this;
    }

    public InitializationState GetState() {
      return InitializationState.Initialized;
    }

    public void Initialize() {}
    public void Unload() {}

    public Stream GetStream() {
      return null;
    }

    public StreamError GetStreamError() {
      return StreamError.DoesNotExist;
    }

    public InitializationState GetStreamState() {
      return InitializationState.Error;
    }

    public StorageMode GetMode() {
      return StorageMode.Read;
    }

    public void NotifyUsed() {}
    public void Read(string path, Action<Stream> callback) {}
    public void Write(string path, Stream stream) {}
    public void Read(string key, string container, Action<Stream> callback) {}
    public void Write(string key, string container, Stream stream) {}
    public void DeleteSave() {}

    public void IncrementSaveLock() {}
    public void DecrementSaveLock() {}
  }
}
