/*
 * Removes only this component, not its GameObject, as soon as it wakes.
 */
using Playful.SuperLucky.Config;
using UnityEngine;

namespace Playful.SuperLucky.Debug
{
    public class DevModeObjectToggler : MonoBehaviour
    {
        private void Awake()
        {
            Destroy(this);
        }
    }
}
