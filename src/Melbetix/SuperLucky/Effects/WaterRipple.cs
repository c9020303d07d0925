/*
 * Each frame this component updates, it asks the shared ripple renderer to keep rendering for two
 * more frames.
 */
using UnityEngine;

namespace Playful.SuperLucky.Effects
{
    public class WaterRipple : MonoBehaviour
    {
        private void Update()
        {
            if (WaterRippleRenderer.Instance != null)
            {
                WaterRippleRenderer.Instance.ActiveRipples();
            }
        }
    }
}
