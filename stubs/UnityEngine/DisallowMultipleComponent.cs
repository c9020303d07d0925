// Stand-in for UnityEngine.DisallowMultipleComponent: an inspector attribute; it only marks the code.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DisallowMultipleComponent : Attribute
    {

    }
}
