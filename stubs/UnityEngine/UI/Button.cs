// Stand-in for UnityEngine.UI.Button: a Selectable that is pressed.
namespace UnityEngine.UI
{
    public class Button : Selectable
    {
    }
}
