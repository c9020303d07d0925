// Stand-in for InControl.InControlInputModule: the component that feeds the pad to the UI event system.
namespace InControl
{
    public class InControlInputModule : UnityEngine.MonoBehaviour
    {
    }
}
