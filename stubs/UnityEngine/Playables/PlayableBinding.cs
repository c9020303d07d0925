// Stand-in for UnityEngine.Playables.PlayableBinding: one output of a playable asset, keyed by its source object.
namespace UnityEngine.Playables
{
    public struct PlayableBinding
    {
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public static readonly double DefaultDuration = double.PositiveInfinity;

        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        public System.Type outputTargetType { get; internal set; }
    }
}
