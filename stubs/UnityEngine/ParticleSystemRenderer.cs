// Stand-in for UnityEngine.ParticleSystemRenderer: the renderer of a ParticleSystem (nothing is drawn).
namespace UnityEngine
{
    public class ParticleSystemRenderer : Renderer
    {
    }
}
