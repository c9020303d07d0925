// Stand-in for Cinemachine.CinemachineCore: the input-axis hook that axes read through.
namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        public delegate float AxisInputDelegate(string axisName);

        // Unset, axes read no input.
        public static AxisInputDelegate GetInputAxis = axisName => 0f;
    }
}
