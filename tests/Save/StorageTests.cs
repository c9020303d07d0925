/*
 * Checks two storage managers through their read and write calls. The folder-backed manager
 * replaces a key's whole content on each write, answers a read of a missing key with a null stream
 * and has its folder back after DeleteSave. The disabled manager takes writes and reports itself
 * initialized, but does not answer a read and reports an opened stream as not existing. ReadAll
 * turns the callback-style Read into a byte array for the asserts.
 */
using System;
using System.IO;
using Playful.SuperLucky.Storage;
using Playful.SuperLucky.Storage.FileSystem;
using Playful.SuperLucky.Storage.Simulated;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    // The storage managers the save file goes through.
    public class StorageTests
    {
        public StorageTests() { EngineLoop.Reset(); }

        /// <summary>
        /// Asserts that Read called back before it returned, so a manager that answers later or
        /// never fails here. A null stream leaves the result null, which is how a missing key shows
        /// up.
        /// </summary>
        static byte[] ReadAll(IStorageManager storage, string key)
        {
            bool answered = false;
            byte[] bytes = null;
            storage.Read(key, stream =>
            {
                answered = true;
                // The copy is taken inside the callback, the only place the stream is handed over.
                if (stream != null) { var copy = new MemoryStream(); stream.CopyTo(copy); bytes = copy.ToArray(); }
            });
            Assert.True(answered);
            return bytes;
        }

        [Fact]
        public void FileStorageRewritesWholeFilesAndAnswersMissingOnesWithNull()
        {
            // A new folder name per run keeps files from earlier runs out of the checks.
            string folder = Path.Combine(Application.persistentDataPath, "files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var storage = new FileStorageManager(folder);

            storage.Write("SaveFile", new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }));
            // The shorter second write must replace the first: the read gives 9,8, not 9,8,3,4,5
            // as an in-place overwrite would leave.
            storage.Write("SaveFile", new MemoryStream(new byte[] { 9, 8 }));
            Assert.Equal(new byte[] { 9, 8 }, ReadAll(storage, "SaveFile"));
            Assert.True(File.Exists(Path.Combine(folder, "SaveFile")));

            storage.DeleteSave();
            Assert.Null(ReadAll(storage, "SaveFile"));
            Assert.True(Directory.Exists(folder), "the emptied folder is made again for later writes");
            Assert.Null(storage.ReadLocalSynchronous("nothing-here"));
        }

        [Fact]
        public void DisabledStorageNeverAnswersAReadAndKeepsNothing()
        {
            var storage = new DisabledStorageManager();
            bool answered = false;
            storage.Write("SaveFile", new MemoryStream(new byte[] { 1 }));
            storage.Read("SaveFile", s => answered = true);
            Assert.False(answered);
            Assert.Equal(InitializationState.Initialized, storage.GetState());
            // Opening a stream on the disabled manager yields an error result rather than data.
            Assert.Equal(StreamError.DoesNotExist, storage.OpenStream("SaveFile", StorageMode.Read).GetStreamError());
        }
    }
}
