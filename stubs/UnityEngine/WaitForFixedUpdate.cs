// Stand-in for UnityEngine.WaitForFixedUpdate: resumes after the next fixed update.
namespace UnityEngine
{
    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
