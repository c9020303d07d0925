// Stand-in for UnityEngine.RuntimeAnimatorController: an animator controller asset with its clips.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
