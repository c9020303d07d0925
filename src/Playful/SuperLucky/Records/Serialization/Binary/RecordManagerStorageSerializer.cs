/*
 * Binary serializer that keeps the save under the container name SaveFile in whatever
 * IStorageManager the TypeRegistry resolves. Write serializes the manager into a memory buffer,
 * rewinds it and passes it to storage. Read asks storage for the stream and finishes in
 * StorageReadCallback when storage calls back.
 */
using System.IO;
using Playful.Unity.Config;
using Playful.SuperLucky.Storage;
using System;

namespace Playful.SuperLucky.Records.Serialization.Binary
{
    public class RecordManagerStorageSerializer : RecordManagerBinarySerializer
    {
        public const string SaveContainer = "SaveFile";

        /// <summary>
        /// Initial capacity only; the MemoryStream grows past 6144 bytes as needed.
        /// </summary>
        private const int DefaultBufferSize = 1024 * 6;

        public RecordManagerStorageSerializer()
        {
        }

        void StorageReadCallback(Stream stream, RecordManager manager, string destinationBucket, Action<StreamError> onComplete)
        {
            StreamError error = StreamError.None;

            // When there is no stored save, the manager is still set to Initialized, unlike the
            // file serializer's Error state, and onComplete gets DoesNotExist.
            if (stream == null)
            {
                manager.SetState(InitializationState.Initialized);
                error = StreamError.DoesNotExist;
            }
            else
            {
                var reader = new BinaryReader(stream);
                SetReader(reader);
                ReadRecordManager(manager, destinationBucket);
                manager.SetState(InitializationState.Initialized);
            }

            if (onComplete != null)
            {
                onComplete(error);
            }

            // The stream is closed only after onComplete has run.
            if (stream != null)
            {
                stream.Close();
            }
        }

        public override void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete)
        {
            var store = TypeRegistry.Resolve<IStorageManager>();

            store.Read(SaveContainer, (stream) =>
            {
                StorageReadCallback(stream, toRead, destinationBucket, onComplete);
            });
        }

        public override void Write(RecordManager toWrite, string sourceBucket)
        {
            var storage = TypeRegistry.Resolve<IStorageManager>();

            var stream = new MemoryStream(DefaultBufferSize);
            var writer = new BinaryWriter(stream);
            SetWriter(writer);
            WriteRecordManager(toWrite, sourceBucket);
            // Rewinds so storage reads from the first byte rather than from the end where writing
            // stopped.
            stream.Seek(0, SeekOrigin.Begin);
            storage.Write(SaveContainer, stream);
        }
    }
}
