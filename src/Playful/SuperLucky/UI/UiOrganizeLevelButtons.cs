using UnityEngine;

namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Marks the object that holds a world's level buttons; WorldSwapping keeps a reference to it.
    /// </summary>
    public class UiOrganizeLevelButtons : MonoBehaviour
    {
    }
}
