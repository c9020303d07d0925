/*
 * Maps CLR types to DataType tags for the serializers. The static constructor registers each
 * supported type in both a type-to-tag and a tag-to-type dictionary. The lookups return
 * DataType.Null for null or for any type without an entry, and the serializers treat that as
 * unsupported when the value itself is not null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Playful.SuperLucky.Records.Serialization
{
    public static class DataTypes
    {
        static Dictionary<Type, DataType> _primitiveTypesByType;
        /// <summary>
        /// Reverse of _primitiveTypesByType, filled by the same RegisterType calls.
        /// </summary>
        static Dictionary<DataType, Type> _typesByPrimitiveType;

        static DataTypes()
        {
            _primitiveTypesByType = new Dictionary<Type, DataType>();
            _typesByPrimitiveType = new Dictionary<DataType, Type>();

            RegisterType<bool>(DataType.Bool);
            RegisterType<byte>(DataType.Byte);
            RegisterType<char>(DataType.Char);
            RegisterType<short>(DataType.Short);
            RegisterType<ushort>(DataType.UShort);
            RegisterType<int>(DataType.Int);
            RegisterType<uint>(DataType.UInt);
            RegisterType<long>(DataType.Long);
            RegisterType<ulong>(DataType.ULong);
            RegisterType<float>(DataType.Float);
            RegisterType<double>(DataType.Double);
            RegisterType<string>(DataType.String);
            RegisterType<Vector2>(DataType.Vector2);
            RegisterType<Vector3>(DataType.Vector3);
            RegisterType<Vector4>(DataType.Vector4);
            RegisterType<Quaternion>(DataType.Quaternion);
            RegisterType<Matrix4x4>(DataType.Matrix4x4);
            RegisterType<Color>(DataType.Color);
            RegisterType<Color32>(DataType.Color32);
        }

        /// <summary>
        /// Registering a type or tag again overwrites the earlier entry in each dictionary.
        /// </summary>
        static void RegisterType<T>(DataType dataType)
        {
            _typesByPrimitiveType[dataType] = typeof(T);
            _primitiveTypesByType[typeof(T)] = dataType;
        }

        public static DataType GetFromType(Type type)
        {
            if (type == null) return DataType.Null;

            DataType dataType;

            // Matches the exact runtime type only: an enum value's type is the enum, not its
            // underlying int, so it falls through to DataType.Null.
            if (_primitiveTypesByType.TryGetValue(type, out dataType))
            {
                return dataType;
            }

            return DataType.Null;
        }

        public static DataType GetFromObject(object instance)
        {
            if (instance == null) return DataType.Null;

            return DataTypes.GetFromType(instance.GetType());
        }
    }
}
