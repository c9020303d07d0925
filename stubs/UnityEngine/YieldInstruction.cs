// Stand-in for UnityEngine.YieldInstruction: the base of the things a coroutine can wait on.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }
}
