/*
 * A storage backend over the local file system, where each path is resolved under an optional base
 * directory normalized to forward slashes with a trailing slash. Read loads a whole file into a
 * MemoryStream and hands it to the callback, or null if the file is absent; Write copies a stream
 * into a newly created file. The container overloads ignore the container and forward the call.
 * The Local methods open a raw FileStream or overwrite a file, logging and swallowing errors.
 * Initialization is immediate and the save-lock calls do nothing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Playful.SuperLucky;
using Playful.SuperLucky.Global;
using Playful.Unity;
using Playful.Unity.Debug;
using Playful.Unity.Utility;
using UnityEngine;
using Debug = Playful.Unity.Debug.DebugPlayful;

namespace Playful.SuperLucky.Storage.FileSystem {
  /**
   * This class is used to store files on a hard drive.
   * The basePath parameter in the constructor specifies the base directory to use
   * as the root directory for all read / write operations.
   *
   * It does NOT ENCRYPT the written data.
   */
  public class FileStorageManager : IStorageManager, ILocalStorageManager {

    private string _basePath;
    /// <summary>
    /// Reused by every WriteLocalAsync call as its 4096-byte copy buffer.
    /// </summary>
    private byte[] _byteBuffer = new byte[4096];
    public FileStorageManager(string basePath) {
      if (!string.IsNullOrEmpty(basePath)) {
        _basePath = basePath;
        // Normalizing lets Read and Write build paths by plain concatenation, e.g. a base of
        // saves\slot becomes saves/slot/.
        _basePath = _basePath.Replace('\\', '/');
        if (!_basePath.EndsWith("/"))
          _basePath += "/";
      }
    }

    public event SavingStatusChanged OnSavingStatusChanged;

    public void Initialize() {
      // Readiness is announced at once, since the file system needs no setup.
      ApplicationEvents.Node.SendEvent(new StorageManagerStateChangedEvent(this));
    }

    public void Unload() {
      // ... nothing
    }

    public InitializationState GetState() {
      return InitializationState.Initialized;
    }

    public void Read(string path, Action<Stream> callback) {
      if (!string.IsNullOrEmpty(_basePath)) {
        // path is appended unchanged, so it must be relative to the base directory.
        path = _basePath + path;
      }
      StreamError error = StreamError.None;
      Stream read = null;

      if (File.Exists(path)) {

        using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
          // The whole file is copied into memory so the FileStream can be disposed before the
          // callback runs.
          read = new MemoryStream();
          byte[] buffer = new byte[fileStream.Length];
          fileStream.Read(buffer, 0, (int)fileStream.Length);
          read.Write(buffer, 0, (int)fileStream.Length);
          read.Seek(0, SeekOrigin.Begin);
        }
      } else {
        error = StreamError.DoesNotExist;
      }

      // The callback gets null when the file does not exist; otherwise the stream is positioned at
      // 0.
      callback?.Invoke(read);
    }

    public void Write(string path, Stream stream) {
      if (!string.IsNullOrEmpty(_basePath)) {
        path = _basePath + path;
      }
      // FileMode.Create truncates an existing file, so its old contents are replaced entirely.
      using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.Write)) {
        // Stream to stream.
        var buffer = new byte[2048];
        var length = 0;
        // Copies from the stream's current position to its end, so the caller must rewind the
        // stream first.
        while ((length = stream.Read(buffer, 0, buffer.Length)) > 0) {
            fileStream.Write(buffer, 0, length);
        }
      }
    }

    public void Read(string path, string container, Action<Stream> callback) {
      Read(path, callback);
    }

    public void DeleteSave() {
      if (Directory.Exists(_basePath)) {
        try {
          // Deleting and recreating the directory empties it; any failure is swallowed.
          Directory.Delete(_basePath, true);
          Directory.CreateDirectory(_basePath);
        } catch {
        }
      }
    }

    public void Write(string path, string container, Stream stream) {
      Write(path, stream);
    }

    public Stream ReadLocalSynchronous(string localPath) {
      // Uses Path.Combine rather than the concatenation in Read and Write; a null base path is
      // treated as empty.
      string realPath = Path.Combine(_basePath ?? string.Empty, localPath);
      try {
        // The caller owns the returned stream and must dispose it; null means the open failed.
        return new FileStream(realPath, FileMode.Open, FileAccess.Read);
      } catch (Exception e) {
        DebugPlayful.LogError("Caught exception when calling FileStorageManager.ReadLocalSynchronous");
        DebugPlayful.LogException(e);
        // Ignore exceptions here, there's nothing we can do about them
      }
      return null;
    }

    public void WriteLocalAsync(string localPath, Stream toWrite) {
      string realPath = Path.Combine(_basePath ?? string.Empty, localPath);
      try {
        var fileStream = new FileStream(realPath, FileMode.OpenOrCreate, FileAccess.Write);
        // OpenOrCreate does not truncate, so the length is cut to 0 to stop old trailing bytes
        // from surviving a shorter write.
        fileStream.SetLength(0);
        int read;
        while ((read = toWrite.Read(_byteBuffer, 0, _byteBuffer.Length)) > 0) {
          fileStream.Write(_byteBuffer, 0, read);
        }
        fileStream.Close();
      } catch (Exception e) {
        DebugPlayful.LogError("Caught exception when calling FileStorageManager.WriteLocalAsync");
        DebugPlayful.LogException(e);
        // Ignore exceptions here, there's nothing we can do about them
      }
    }

    public void IncrementSaveLock() {
      // nothing
    }

    public void DecrementSaveLock() {
      // nothing
    }
  }
}
