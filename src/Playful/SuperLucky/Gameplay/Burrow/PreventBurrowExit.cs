using UnityEngine;

namespace Playful.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    /// Objects with this component will set the player into a burrows off mesh link destination even outside of sand tiles that would normally cause it
    /// </summary>
    public class PreventBurrowExit : MonoBehaviour
    {
    }
}
