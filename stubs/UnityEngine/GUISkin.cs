// Stand-in for UnityEngine.GUISkin: the styles of the immediate-mode GUI.
namespace UnityEngine
{
    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();
    }
}
