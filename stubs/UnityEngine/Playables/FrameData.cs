// Stand-in for UnityEngine.Playables.FrameData: what a playable is told about the frame being evaluated.
namespace UnityEngine.Playables
{
    public struct FrameData
    {
        public enum EvaluationType
        {
            Evaluate,
            Playback
        }

        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveWeight { get; internal set; }
        public float effectiveSpeed { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
    }
}
