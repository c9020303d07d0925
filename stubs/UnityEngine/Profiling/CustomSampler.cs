// Stand-in for UnityEngine.Profiling.CustomSampler: a named profiler sample; it measures nothing.
namespace UnityEngine.Profiling
{
    public class CustomSampler
    {
        public string name { get; private set; }

        public static CustomSampler Create(string name) { return new CustomSampler { name = name }; }

        public void Begin() { }

        public void Begin(Object targetObject) { }

        public void End() { }
    }
}
