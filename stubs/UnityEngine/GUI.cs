// Stand-in for UnityEngine.GUI: the immediate-mode GUI's state; there is no screen to draw on.
namespace UnityEngine
{
    public static class GUI
    {
        static GUISkin _skin;

        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get { return _skin ?? (_skin = ScriptableObject.CreateInstance<GUISkin>()); }
            set { _skin = value; }
        }
    }
}
