// Stand-in for UnityEngine.AddComponentMenu: an inspector attribute; it only marks the code.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public readonly string componentMenu;

        public AddComponentMenu(string menuName) { componentMenu = menuName; }

        public AddComponentMenu(string menuName, int order) { componentMenu = menuName; }
    }
}
