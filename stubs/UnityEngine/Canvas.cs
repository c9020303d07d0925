// Stand-in for UnityEngine.Canvas: the root of a UI tree; keeps its settings, draws nothing.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public bool pixelPerfect { get; set; }

        public int sortingOrder { get; set; }
    }
}
