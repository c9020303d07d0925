// Stand-in for UnityEngine.GUIStyle: the look of an immediate-mode GUI element; nothing is drawn.
namespace UnityEngine
{
    public class GUIStyle
    {
    }
}
