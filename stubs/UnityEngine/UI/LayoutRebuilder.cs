// Stand-in for UnityEngine.UI.LayoutRebuilder: nothing is laid out without a renderer, so a rebuild changes nothing.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
