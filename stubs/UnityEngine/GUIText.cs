// Stand-in for UnityEngine.GUIText: the legacy screen text component; keeps its text.
namespace UnityEngine
{
    public sealed class GUIText : Behaviour
    {
        public string text { get; set; } = string.Empty;
    }
}
