// Stand-in for UnityEngine.WaitForEndOfFrame: resumes at the end of the current frame.
namespace UnityEngine
{
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
