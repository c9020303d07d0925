/*
 * Binary serializer bound to one file path. Read loads the file if it exists and reports through
 * onComplete, and Write writes the whole manager to the same path. Both open a FileStream, hand it
 * to the base class, and close it after the base class finishes.
 */
using System.IO;
using Playful.Unity.Debug;
using Playful.SuperLucky.Storage;
using System;

namespace Playful.SuperLucky.Records.Serialization.Binary
{
    public class RecordManagerFileStreamSerializer : RecordManagerBinarySerializer
    {
        public RecordManagerFileStreamSerializer(string path)
        {
            FilePath = path;
        }

        public string FilePath { get; private set; }

        public override void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete)
        {
            if (File.Exists(FilePath))
            {
                var stream = new FileStream(FilePath, FileMode.Open, FileAccess.Read);
                SetReader(new BinaryReader(stream));
                ReadRecordManager(toRead, destinationBucket);
                stream.Close();
                // Set after reading even when ReadRecordManager stopped at a version mismatch, and
                // the callback then still reports StreamError.None.
                toRead.SetState(InitializationState.Initialized);

                if (onComplete != null)
                {
                    onComplete(StreamError.None);
                }
            }
            else
            {
                // A missing file marks the manager Error, not Initialized, and nothing is read.
                toRead.SetState(InitializationState.Error);

                if (onComplete != null)
                {
                    onComplete(StreamError.DoesNotExist);
                }
            }
        }

        public override void Write(RecordManager toWrite, string sourceBucket)
        {
            var stream = new FileStream(FilePath, FileMode.OpenOrCreate, FileAccess.Write);
            SetWriter(new BinaryWriter(stream));
            WriteRecordManager(toWrite, sourceBucket);
            stream.Close();
        }
    }
}
