/*
 * Writes a record manager that holds one record with two buckets, reads it back through the binary
 * file serializer, then checks the JSON export's text and the Steam cloud storage's delayed reads.
 * Saved and ReadBack share Values, whose one method both writes and reads because each item is
 * passed by ref. A read of bucket Disk brings back only Disk's elements.
 */
using System;
using System.Globalization;
using System.IO;
using Playful.SuperLucky.Records;
using Playful.SuperLucky.Records.Serialization.Binary;
using Playful.SuperLucky.Records.Serialization.Json;
using Playful.SuperLucky.Storage;
using Playful.SuperLucky.Storage.Steam;
using Playful.Unity.Utility;
using UnityEngine;
using Xunit;

namespace Tests.Save
{
    // The save formats: the binary file, the JSON export, and the Steam cloud file.
    public class SerializationTests
    {
        public SerializationTests() { EngineLoop.Reset(); }

        class Values : ISerializeToObjectTable
        {
            public object[] Items;
            /// <summary>
            /// The same loop serves both writing and reading. On reading, ReadBack supplies an
            /// array of nulls of the right length for the stream to fill.
            /// </summary>
            public void SerializeToObjectTable(ObjectTable.AccessStream stream)
            {
                for (int i = 0; i < Items.Length; i++) stream.Serialize(ref Items[i]);
            }
        }

        static RecordManager Saved(params object[] items)
        {
            var manager = new RecordManager();
            var record = manager.GetOrCreateRecordContainer("Level_A").GetOrCreateRecord("Crate");
            // Lid goes in bucket Disk with the given values and Level goes in bucket Level, so a
            // read of Disk can be seen to leave Level out.
            record.GetOrCreateElement("Lid", "Disk", new Values { Items = items }, null).SerializeToTable();
            record.GetOrCreateElement("Level", "Level", new Values { Items = new object[] { 1 } }, null).SerializeToTable();
            return manager;
        }

        static object[] ReadBack(RecordManager manager, int count)
        {
            var values = new Values { Items = new object[count] };
            manager.GetOrCreateRecordContainer("Level_A").GetOrCreateRecord("Crate").GetOrCreateElement("Lid", "Disk", values, null).SerializeFromTable();
            return values.Items;
        }

        [Fact]
        public void BinaryFileKeepsEveryValueTypeOfTheBucketWritten()
        {
            object[] items = { true, (byte)7, 'x', (short)-3, (ushort)3, -40, 40u, -5L, 5UL, 1.5f, 2.25, "lid", null,
                new Vector2(1, 2), new Vector3(1, 2, 3), new Vector4(1, 2, 3, 4), new Quaternion(0, 0, 0, 1),
                Matrix4x4.identity, new Color(1, 0, 0, 1), new Color32(1, 2, 3, 4) };
            // A unique name stops runs from reading each other's files.
            string path = Path.Combine(Application.persistentDataPath, "records-" + Guid.NewGuid().ToString("N"));
            File.WriteAllBytes(path, new byte[4096]); // an older, longer file is overwritten in place
            new RecordManagerFileStreamSerializer(path).Write(Saved(items), "Disk");

            var read = new RecordManager();
            // Starting from GenericError shows that the callback really reported None.
            StreamError error = StreamError.GenericError;
            new RecordManagerFileStreamSerializer(path).Read(read, "Disk", e => error = e);
            Assert.Equal(StreamError.None, error);
            Assert.Equal(InitializationState.Initialized, read.GetState());
            Assert.Equal(items, ReadBack(read, items.Length));
            Assert.Null(read.GetOrCreateRecordContainer("Level_A").GetOrCreateRecord("Crate").GetBucket("Level"));

            new RecordManagerFileStreamSerializer(path + ".missing").Read(read, "Disk", e => error = e);
            Assert.Equal(StreamError.DoesNotExist, error);
            Assert.Equal(InitializationState.Error, read.GetState());
        }

        [Fact]
        public void JsonExportTagsEachValueAndRefusesUnknownTypes()
        {
            var json = new RecordManagerJsonSerializer();
            json.Write(Saved(3, "a", new Vector2(1, 2), false), "Disk");
            // Each value is written as its type name, a colon and its text, nested by container,
            // record and element.
            Assert.Equal("{\"Level_A\":{\"Crate\":{\"Lid\":[\"Int:3\",\"String:a\",\"Vector2:1,2\",\"Bool:false\"]}}}", json.Node.ToString());

            // On a machine whose numbers take a decimal comma, the components stay apart.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Under de-DE, 1.5 would format as 1,5, yet the expected text keeps 1.5 with commas
            // only between components. The finally block restores the culture for the tests that
            // follow.
            try { json.Write(Saved(new Vector2(1.5f, 2), Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(0.5f, 1, 1))), "Disk"); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal("{\"Level_A\":{\"Crate\":{\"Lid\":[\"Vector2:1.5,2\",\"Matrix4x4:0.5,0,0,0,0,1,0,0,0,0,1,0,0,0,0,1\"]}}}", json.Node.ToString());

            StreamError error = StreamError.None;
            json.Read(new RecordManager(), "Disk", e => error = e);
            Assert.Equal(StreamError.GenericError, error);

            // An enum value is a type that neither format handles, and both throw
            // NotImplementedException on write.
            Assert.Throws<NotImplementedException>(() => json.Write(Saved(DayOfWeek.Monday), "Disk"));
            Assert.Throws<NotImplementedException>(() => new RecordManagerFileStreamSerializer(Path.Combine(Application.persistentDataPath, "bad")).Write(Saved(DayOfWeek.Monday), "Disk"));
        }

        [Fact]
        public void SteamCloudFileIsWrittenAndReadBackAsynchronously()
        {
            ThreadSafeCallback.Create();
            var storage = new SteamStorageManager();
            storage.Initialize();
            Assert.Equal(InitializationState.Initialized, storage.GetState());
            storage.DeleteSave();

            byte[] read = null;
            bool answered = false;
            storage.Read("SaveFile", s => answered = true);
            // With the save deleted, the read is answered during the call itself.
            Assert.True(answered, "a missing cloud file is answered at once with null");

            storage.Write("SaveFile", new MemoryStream(new byte[] { 5, 6, 7 }));
            // The write is stored as SaveFile.dat and lands later, so the test polls its size for
            // up to 100 tries, sleeping 10 ms between them.
            for (int i = 0; i < 100 && Steamworks.SteamRemoteStorage.GetFileSize("SaveFile.dat") == 0; i++) System.Threading.Thread.Sleep(10);
            EngineLoop.RunFrames(2);
            storage.Read("SaveFile", s => { var m = new MemoryStream(); s.CopyTo(m); read = m.ToArray(); });
            // The read's answer is delivered on a later frame, so nothing has arrived when Read
            // returns.
            Assert.Null(read);
            EngineLoop.RunFrames(3);
            Assert.Equal(new byte[] { 5, 6, 7 }, read);
        }
    }
}
