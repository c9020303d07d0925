// Stand-in for UnityEngine.MotionVectorGenerationMode.
namespace UnityEngine
{
    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }
}
