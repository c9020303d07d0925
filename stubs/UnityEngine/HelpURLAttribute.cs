// Stand-in for UnityEngine.HelpURLAttribute: an inspector attribute; it only marks the code.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class HelpURLAttribute : Attribute
    {
        public readonly string URL;

        public HelpURLAttribute(string url) { URL = url; }
    }
}
