/*
 * Converts a RecordManager to and from a nested, count-prefixed binary layout: the format version,
 * then each container key with its records, each record ID with one named bucket, each table key
 * with its objects, and each object as a one-byte DataType tag plus its payload. Subclasses set
 * the shared reader or writer with SetReader or SetWriter before calling ReadRecordManager or
 * WriteRecordManager, and every helper below uses those fields. Reading follows the writing order
 * exactly and merges into existing containers, records, buckets and tables through their
 * GetOrCreate calls.
 */
using System.IO;
using Playful.Unity.Debug;
using Playful.SuperLucky.Storage;
using UnityEngine;
using System;

namespace Playful.SuperLucky.Records.Serialization.Binary
{
    public abstract class RecordManagerBinarySerializer : IRecordManagerSerializer
    {
        /// <summary>
        /// WriteRecordManager writes this first and ReadRecordManager rejects any other value, so a
        /// change to the layout needs a new number here.
        /// </summary>
        public const int FormatVersion = 1;

        /// <summary>
        /// Shared by every Read helper; null until SetReader is called.
        /// </summary>
        private BinaryReader _reader;

        /// <summary>
        /// Shared by every Write helper; null until SetWriter is called.
        /// </summary>
        private BinaryWriter _writer;

        /// <summary>
        /// An implementation chooses the source, calls SetReader and then ReadRecordManager, and
        /// reports the outcome through onComplete.
        /// </summary>
        public abstract void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete);

        public abstract void Write(RecordManager toWrite, string sourceBucket);

        /// <summary>
        /// Each float is four bytes, so this payload is 8 bytes; the component order must match
        /// ReadVector2.
        /// </summary>
        private void WriteVector2(Vector2 v)
        {
            _writer.Write(v.x);
            _writer.Write(v.y);
        }

        private void WriteVector3(Vector3 v)
        {
            _writer.Write(v.x);
            _writer.Write(v.y);
            _writer.Write(v.z);
        }

        private void WriteVector4(Vector4 v)
        {
            _writer.Write(v.x);
            _writer.Write(v.y);
            _writer.Write(v.z);
            _writer.Write(v.w);
        }

        private void WriteQuaternion(Quaternion q)
        {
            _writer.Write(q.x);
            _writer.Write(q.y);
            _writer.Write(q.z);
            _writer.Write(q.w);
        }

        /// <summary>
        /// All 16 floats go out in single-index indexer order, the same order ReadMatrix4x4 fills,
        /// so the 64 bytes round-trip.
        /// </summary>
        private void WriteMatrix4x4(Matrix4x4 matrix)
        {
            for (int i = 0; i < 16; i++)
            {
                _writer.Write(matrix[i]);
            }
        }

        private void WriteColor(Color color)
        {
            _writer.Write(color.r);
            _writer.Write(color.g);
            _writer.Write(color.b);
            _writer.Write(color.a);
        }

        /// <summary>
        /// Color32 components are bytes, so this payload is 4 bytes against 16 for WriteColor, and
        /// ReadColor32 reads bytes to match.
        /// </summary>
        private void WriteColor32(Color32 color)
        {
            _writer.Write(color.r);
            _writer.Write(color.g);
            _writer.Write(color.b);
            _writer.Write(color.a);
        }

        /// <summary>
        /// Arguments are evaluated left to right, so the first float read becomes x, in the order
        /// WriteVector2 wrote it.
        /// </summary>
        private Vector2 ReadVector2()
        {
            return new Vector2(_reader.ReadSingle(), _reader.ReadSingle());
        }

        private Vector3 ReadVector3()
        {
            return new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        private Vector4 ReadVector4()
        {
            return new Vector4(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        private Quaternion ReadQuaternion()
        {
            return new Quaternion(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        private Matrix4x4 ReadMatrix4x4()
        {
            Matrix4x4 matrix = new Matrix4x4();

            for (int i = 0; i < 16; i++)
            {
                matrix[i] = _reader.ReadSingle();
            }

            return matrix;
        }

        private Color ReadColor()
        {
            return new Color(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        private Color32 ReadColor32()
        {
            return new Color32(_reader.ReadByte(), _reader.ReadByte(), _reader.ReadByte(), _reader.ReadByte());
        }

        /// <summary>
        /// Example: the int 5 becomes the Int tag byte plus four bytes, and a Vector3 becomes its
        /// tag plus 12 bytes; ReadObject reads the tag first to know how much follows.
        /// </summary>
        private void WriteObject(object value)
        {
            // DataType.Null comes back both for null and for any unregistered type, such as an
            // enum value, so this check tells the two apart.
            DataType dataType = DataTypes.GetFromObject(value);

            if (value != null && dataType == DataType.Null)
            {
                throw new System.NotImplementedException(string.Format("Type {0} is not supported as a primitive data type.",
                    value.GetType()));
            }

            // The tag is written even for null, so a null costs one byte and reads back as null.
            _writer.Write((byte)dataType);

            switch (dataType)
            {
                case DataType.Null:
                    return; // Nothing to write
                case DataType.Bool:
                    _writer.Write((bool)value);
                    break;
                case DataType.Byte:
                    _writer.Write((byte)value);
                    break;
                case DataType.Char:
                    _writer.Write((char)value);
                    break;
                case DataType.Short:
                    _writer.Write((short)value);
                    break;
                case DataType.UShort:
                    _writer.Write((ushort)value);
                    break;
                case DataType.Int:
                    _writer.Write((int)value);
                    break;
                case DataType.UInt:
                    _writer.Write((uint)value);
                    break;
                case DataType.Long:
                    _writer.Write((long)value);
                    break;
                case DataType.ULong:
                    _writer.Write((ulong)value);
                    break;
                case DataType.Float:
                    _writer.Write((float)value);
                    break;
                case DataType.Double:
                    _writer.Write((double)value);
                    break;
                case DataType.String:
                    _writer.Write((string)value);
                    break;
                case DataType.Vector2:
                    WriteVector2((Vector2)value);
                    break;
                case DataType.Vector3:
                    WriteVector3((Vector3)value);
                    break;
                case DataType.Vector4:
                    WriteVector4((Vector4)value);
                    break;
                case DataType.Quaternion:
                    WriteQuaternion((Quaternion)value);
                    break;
                case DataType.Matrix4x4:
                    WriteMatrix4x4((Matrix4x4)value);
                    break;
                case DataType.Color:
                    WriteColor((Color)value);
                    break;
                case DataType.Color32:
                    WriteColor32((Color32)value);
                    break;
                default:
                    throw new System.NotImplementedException(string.Format("DataType {0} is not supported by writer in RecordManagerBinarySerializer.",
                        value.GetType()));
            }
        }

        /// <summary>
        /// The tag byte decides how many bytes follow and which boxed type comes back, so a value
        /// written as ushort reads back as ushort, not int. An unknown tag throws.
        /// </summary>
        private object ReadObject()
        {
            DataType dataType = (DataType)_reader.ReadByte();

            switch (dataType)
            {
                case DataType.Null:
                    return null;
                case DataType.Bool:
                    return _reader.ReadBoolean();
                case DataType.Byte:
                    return _reader.ReadByte();
                case DataType.Char:
                    return _reader.ReadChar();
                case DataType.Short:
                    return _reader.ReadInt16();
                case DataType.UShort:
                    return _reader.ReadUInt16();
                case DataType.Int:
                    return _reader.ReadInt32();
                case DataType.UInt:
                    return _reader.ReadUInt32();
                case DataType.Long:
                    return _reader.ReadInt64();
                case DataType.ULong:
                    return _reader.ReadUInt64();
                case DataType.Float:
                    return _reader.ReadSingle();
                case DataType.Double:
                    return _reader.ReadDouble();
                case DataType.String:
                    return _reader.ReadString();
                case DataType.Vector2:
                    return ReadVector2();
                case DataType.Vector3:
                    return ReadVector3();
                case DataType.Vector4:
                    return ReadVector4();
                case DataType.Quaternion:
                    return ReadQuaternion();
                case DataType.Matrix4x4:
                    return ReadMatrix4x4();
                case DataType.Color:
                    return ReadColor();
                case DataType.Color32:
                    return ReadColor32();
                default:
                    throw new System.NotImplementedException(string.Format("DataType {0} is not supported by reader in RecordManagerBinarySerializer.",
                        dataType));
            }
        }

        /// <summary>
        /// ReadTable reads exactly ObjectCount objects, so this count must equal the number of
        /// objects the read stream yields or every later value is misread.
        /// </summary>
        public void WriteTable(ObjectTable table)
        {
            _writer.Write(table.ObjectCount);
            var stream = table.OpenForReading();

            while (stream.HasRoom)
            {
                WriteObject(stream.ReadOne());
            }
        }

        /// <summary>
        /// Objects are appended through the table's writing stream; a count of 0 reads nothing.
        /// </summary>
        public void ReadTable(ObjectTable table)
        {
            int tableCount = _reader.ReadInt32();
            var stream = table.OpenForWriting();

            for (int i = 0; i < tableCount; i++)
            {
                stream.WriteOne(ReadObject());
            }
        }

        /// <summary>
        /// Each table is written as its key string and then its contents, after the TableCount that
        /// ReadBucket uses to know how many pairs follow.
        /// </summary>
        public void WriteBucket(TableBucket bucket)
        {
            _writer.Write(bucket.TableCount);

            foreach (var kvp in bucket.EachTable)
            {
                _writer.Write(kvp.Key);
                WriteTable(kvp.Value);
            }
        }

        /// <summary>
        /// Tables are found or created by key, so an existing table of the same name receives the
        /// data.
        /// </summary>
        public void ReadBucket(TableBucket bucket)
        {
            int tableCount = _reader.ReadInt32();

            for (int i = 0; i < tableCount; i++)
            {
                var key = _reader.ReadString();
                var table = bucket.GetOrCreateTable(key);
                ReadTable(table);
            }
        }

        /// <summary>
        /// Because the count precedes the records, the records are gathered first, leaving out any
        /// whose source bucket is missing or has no tables. Example: of three records, one without
        /// the bucket and one with an empty one, the count written is 1 and only the third record's
        /// ID and bucket follow.
        /// </summary>
        public void WriteRecordContainer(RecordContainer container, string sourceBucket)
        {
            // First, count the number of valid records
            System.Collections.Generic.List<Record> validRecords = new System.Collections.Generic.List<Record>();
            foreach (var kvp in container.EachRecord)
            {
                var record = kvp.Value;
                var bucket = record.GetBucket(sourceBucket);

                if (bucket != null && bucket.TableCount != 0)
                {
                    validRecords.Add(record);
                }
            }

            _writer.Write(validRecords.Count);

            for (int i = 0; i < validRecords.Count; i++)
            {
                Record valid = validRecords[i];
                // Read back with ReadString and used as the record key.
                _writer.Write(valid.ID);
                WriteBucket(valid.GetBucket(sourceBucket));
            }
        }

        /// <summary>
        /// Data goes into the bucket named destinationBucket, which need not match the bucket name
        /// it was written from.
        /// </summary>
        public void ReadRecordContainer(RecordContainer container, string destinationBucket)
        {
            int recordCount = _reader.ReadInt32();

            for (int i = 0; i < recordCount; i++)
            {
                var key = _reader.ReadString();
                var record = container.GetOrCreateRecord(key);
                var bucket = record.GetOrCreateBucket(destinationBucket);
                ReadBucket(bucket);
            }
        }

        /// <summary>
        /// On a version mismatch the error is logged and nothing more is read, leaving toRead
        /// unchanged; RecordManagerFileStreamSerializer and RecordManagerStorageSerializer still
        /// set the manager to Initialized afterwards.
        /// </summary>
        protected void ReadRecordManager(RecordManager toRead, string destinationBucket)
        {
            int version = _reader.ReadInt32();

            if (version != FormatVersion)
            {
                DebugPlayful.LogErrorFormat("Version mismatch in binary save file! Got {0}, expected {1}",
                    version, FormatVersion);
                return;
            }

            int containerCount = _reader.ReadInt32();

            for (int i = 0; i < containerCount; i++)
            {
                var containerKey = _reader.ReadString();
                var container = toRead.GetOrCreateRecordContainer(containerKey);
                ReadRecordContainer(container, destinationBucket);
            }
        }

        /// <summary>
        /// Every container is written, and one with no valid records carries a record count of 0;
        /// ContainerCount must equal what EachContainer yields for the reader to stay aligned.
        /// </summary>
        protected void WriteRecordManager(RecordManager toWrite, string sourceBucket)
        {
            _writer.Write(FormatVersion);

            _writer.Write(toWrite.ContainerCount);

            foreach (var kvp in toWrite.EachContainer)
            {
                _writer.Write(kvp.Key);
                WriteRecordContainer(kvp.Value, sourceBucket);
            }
        }

        /// <summary>
        /// Replaces the reader without closing the old one; the subclass owns and closes the
        /// stream.
        /// </summary>
        protected void SetReader(BinaryReader reader)
        {
            _reader = reader;
        }

        protected void SetWriter(BinaryWriter writer)
        {
            _writer = writer;
        }
    }
}
