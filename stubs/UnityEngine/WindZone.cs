// Stand-in for UnityEngine.WindZone: keeps its wind settings; there is no tree or particle wind solver.
namespace UnityEngine
{
    public class WindZone : Component
    {
        public float windMain { get; set; } = 1f;
        public float windTurbulence { get; set; } = 1f;
        public float windPulseMagnitude { get; set; } = 0.5f;
        public float windPulseFrequency { get; set; } = 0.01f;
    }
}
