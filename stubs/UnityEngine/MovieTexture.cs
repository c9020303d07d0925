// Stand-in for UnityEngine.MovieTexture: a movie as a texture; keeps its length and play state, decodes nothing.
namespace UnityEngine
{
    public sealed class MovieTexture : Texture
    {
        public float duration { get; set; }

        public bool loop { get; set; }

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
    }
}
