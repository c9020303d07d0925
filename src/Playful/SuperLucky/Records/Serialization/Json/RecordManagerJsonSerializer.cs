/*
 * Builds a SimpleJSON tree from a RecordManager: an object keyed by container, holding objects
 * keyed by record, holding objects keyed by table, where each table is an array of strings of the
 * form TypeName:value. Only the bucket named sourceBucket of each record is written. Write stores
 * the result in Node, where callers pick it up, and SetNode can replace it. Read parses nothing;
 * it only reports StreamError.GenericError.
 */
using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using Playful.Unity.Debug;
using SimpleJSON;
using Playful.SuperLucky.Storage;

namespace Playful.SuperLucky.Records.Serialization.Json
{
    public class RecordManagerJsonSerializer : IRecordManagerSerializer
    {
        public RecordManagerJsonSerializer()
        {
        }

        /// <summary>
        /// Holds whatever the last Write or SetNode put there.
        /// </summary>
        public JSONNode Node { get; private set; }

        public void SetNode(JSONNode node)
        {
            Node = node;
        }

        /// <summary>
        /// Lowercase, unlike bool.ToString(), which gives True and False.
        /// </summary>
        string WriteBool(bool value)
        {
            return value ? "true" : "false";
        }

        // Generic array writer using a params array
        string WriteArray(params object[] array)
        {
            // Each element is boxed, cast to IFormattable and formatted with the invariant
            // culture, so decimals always use a dot; an element that is not IFormattable throws.
            // Example: WriteArray(1.5f, 2f) gives 1.5,2.
            StringBuilder buffer = new StringBuilder();

            for (int i = 0; i < array.Length; i++)
            {
                buffer.Append(((IFormattable)array[i]).ToString(null, CultureInfo.InvariantCulture));

                if (i < array.Length - 1)
                {
                    buffer.Append(",");
                }
            }

            return buffer.ToString();
        }

        string WriteVector2(Vector2 v)
        {
            return WriteArray(v.x, v.y);
        }

        string WriteVector3(Vector3 v)
        {
            return WriteArray(v.x, v.y, v.z);
        }

        string WriteVector4(Vector4 v)
        {
            return WriteArray(v.x, v.y, v.z, v.w);
        }

        string WriteQuaternion(Quaternion v)
        {
            return WriteArray(v.x, v.y, v.z, v.w);
        }

        /// <summary>
        /// Same comma-separated form as WriteArray, over all 16 elements in single-index indexer
        /// order, with no comma after index 15.
        /// </summary>
        string WriteMatrix4x4(Matrix4x4 m)
        {
            StringBuilder buffer = new StringBuilder();

            for (int i = 0; i < 16; i++)
            {
                buffer.Append(m[i].ToString(CultureInfo.InvariantCulture));

                if (i < 15)
                {
                    buffer.Append(",");
                }
            }

            return buffer.ToString();
        }

        string WriteColor(Color color)
        {
            return WriteArray(color.r, color.g, color.b, color.a);
        }

        string WriteColor32(Color32 color)
        {
            // Color32 components are bytes, so this gives whole numbers from 0 to 255 where
            // WriteColor gives floats.
            return WriteArray(color.r, color.g, color.b, color.a);
        }

        /// <summary>
        /// The prefix is the DataType name and a colon, so an int 3 becomes Int:3 and a Vector3(1,
        /// 2, 3) becomes Vector3:1,2,3.
        /// </summary>
        string WriteObject(object value)
        {
            DataType dataType = DataTypes.GetFromObject(value);

            if (value != null && dataType == DataType.Null)
            {
                throw new System.NotImplementedException(string.Format("Type {0} is not supported as a primitive data type.",
                    value.GetType()));
            }

            string typePrefix = dataType + ":";

            switch (dataType)
            {
                case DataType.Bool:
                    return typePrefix + WriteBool((bool)value);
                case DataType.Byte:
                case DataType.Char:
                case DataType.Short:
                case DataType.UShort:
                case DataType.Int:
                case DataType.UInt:
                case DataType.Long:
                case DataType.ULong:
                case DataType.Float:
                case DataType.Double:
                case DataType.String:
                    // These append value through its default ToString under the current culture,
                    // whereas the vector, color and matrix writers use the invariant culture.
                    return typePrefix + value;
                case DataType.Vector2:
                    return typePrefix + WriteVector2((Vector2)value);
                case DataType.Vector3:
                    return typePrefix + WriteVector3((Vector3)value);
                case DataType.Vector4:
                    return typePrefix + WriteVector4((Vector4)value);
                case DataType.Quaternion:
                    return typePrefix + WriteQuaternion((Quaternion)value);
                case DataType.Color:
                    return typePrefix + WriteColor((Color)value);
                case DataType.Color32:
                    return typePrefix + WriteColor32((Color32)value);
                case DataType.Matrix4x4:
                    return typePrefix + WriteMatrix4x4((Matrix4x4)value);
                default:
                    throw new System.NotImplementedException(string.Format("DataType {0} is not supported by writer in RecordManagerJSONSerializer.",
                        value.GetType()));
            }
        }

        /// <summary>
        /// One array entry per object, in the order the table's read stream yields them.
        /// </summary>
        JSONNode WriteTable(ObjectTable table)
        {
            JSONArray tableNode = new JSONArray();
            var accessStream = table.OpenForReading();

            while (accessStream.HasRoom)
            {
                tableNode.Add(WriteObject(accessStream.ReadOne()));
            }

            return tableNode;
        }

        JSONNode WriteTableBucket(TableBucket bucket)
        {
            JSONClass bucketNode = new JSONClass();

            foreach (var kvp in bucket.EachTable)
            {
                bucketNode[kvp.Key] = WriteTable(kvp.Value);
            }

            return bucketNode;
        }

        /// <summary>
        /// Each record is keyed by its EachRecord key, whereas the binary serializer writes the
        /// record's ID instead.
        /// </summary>
        JSONNode WriteRecordContainer(RecordContainer container, string sourceBucket)
        {
            JSONClass containerNode = new JSONClass();

            foreach (var kvp in container.EachRecord)
            {
                var record = kvp.Value;
                var bucket = record.GetBucket(sourceBucket);

                // Skip pushing this bucket to the node tree
                // if it has no tables to begin with
                if (bucket == null || bucket.TableCount == 0)
                {
                    continue;
                }

                containerNode[kvp.Key] = WriteTableBucket(bucket);
            }

            return containerNode;
        }

        JSONNode WriteRecordManager(RecordManager manager, string sourceBucket)
        {
            JSONClass managerNode = new JSONClass();

            foreach (var kvp in manager.EachContainer)
            {
                // Every container gets a key, even when all its records were skipped and its
                // object is empty.
                managerNode[kvp.Key] = WriteRecordContainer(kvp.Value, sourceBucket);
            }

            return managerNode;
        }

        /// <summary>
        /// Leaves toRead untouched and never sets its state; the only effect is the GenericError
        /// callback.
        /// </summary>
        public void Read(RecordManager toRead, string destinationBucket, Action<StreamError> onComplete)
        {
            if (onComplete != null)
            {
                onComplete(StreamError.GenericError);
            }
        }

        public void Write(RecordManager toWrite, string sourceBucket)
        {
            // Rebuilds the whole tree on each call and discards the previous Node.
            Node = WriteRecordManager(toWrite, sourceBucket);
        }
    }
}
