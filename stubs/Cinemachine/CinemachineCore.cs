// Stand-in for Cinemachine.CinemachineCore: the pipeline stages and the input-axis hook that axes read through.
namespace Cinemachine
{
    public sealed class CinemachineCore
    {
        // The stages of a virtual camera's pipeline, run in this order.
        public enum Stage { Body, Aim, Noise, Finalize }

        public delegate float AxisInputDelegate(string axisName);

        // Unset, axes read no input.
        public static AxisInputDelegate GetInputAxis = axisName => 0f;
    }
}
