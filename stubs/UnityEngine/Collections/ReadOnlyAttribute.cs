// Stand-in for UnityEngine.Collections.ReadOnlyAttribute: marks a field as read-only.
using System;

namespace UnityEngine.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }
}
