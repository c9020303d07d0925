// Stand-in for UnityEngine.AnimationClip: a clip's length and settings; it holds no curves.
namespace UnityEngine
{
    public class AnimationClip : Motion
    {
        public float length { get; set; }
        public float frameRate { get; set; } = 60f;
        public bool legacy { get; set; }
        public WrapMode wrapMode { get; set; }
    }
}
