// Stand-in for UnityEngine.Display: the one display, as large as the Screen.
namespace UnityEngine
{
    public class Display
    {
        public static Display main { get; } = new Display();

        public int renderingWidth { get { return Screen.width; } }
        public int renderingHeight { get { return Screen.height; } }
        public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
    }
}
