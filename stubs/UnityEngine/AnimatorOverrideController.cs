// Stand-in for UnityEngine.AnimatorOverrideController: an animator controller asset that replaces some clips of another.
namespace UnityEngine
{
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }
}
