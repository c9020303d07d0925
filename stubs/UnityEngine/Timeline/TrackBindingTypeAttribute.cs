// Stand-in for UnityEngine.Timeline.TrackBindingTypeAttribute: the kind of object a track is bound to.
using System;

namespace UnityEngine.Timeline
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;

        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }
}
