/*
 * Removes its whole GameObject in Awake when GameConfiguration reports a restricted SKU.
 * DestroyImmediate takes the object out at once, so its components never reach Start.
 */
namespace Playful.SuperLucky.Startup
{
    using Playful.SuperLucky.Global;
    using UnityEngine;

    public class DestroyIfRestrictedSku : MonoBehaviour
    {
        private void Awake()
        {
            if (GameConfiguration.Instance.IsRestrictedSKU)
            {
                DestroyImmediate(this.gameObject);
            }
        }

        private void OnDisable()
        {
            
        }

        private void OnDestroy()
        {
            
        }
    }
}
