// Stand-in for UnityEngine.AnimatorClipInfo: a clip playing on an Animator layer.
namespace UnityEngine
{
    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }
}
