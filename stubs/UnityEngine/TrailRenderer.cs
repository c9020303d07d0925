// Stand-in for UnityEngine.TrailRenderer: keeps its settings; it lays down no points.
namespace UnityEngine
{
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public Color startColor { get; set; } = Color.white;

        public void Clear() { }
    }
}
