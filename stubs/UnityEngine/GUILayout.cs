// Stand-in for UnityEngine.GUILayout: immediate-mode layout calls; nothing is drawn.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void BeginVertical(GUIStyle style) { }

        public static void EndVertical() { }

        public static void Label(string text) { }
    }
}
