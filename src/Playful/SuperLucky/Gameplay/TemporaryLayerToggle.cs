/*
 * Switches objects to another layer for a limited time and then restores them. ApplyToObject adds
 * one toggle to the root and to each active descendant that passes the mask. Each toggle changes
 * its object's layer at once, waits Duration seconds in Start, restores ReturnLayer and then
 * removes itself.
 */
using System.Collections;
using UnityEngine;

namespace Playful.SuperLucky.Gameplay
{
    public class TemporaryLayerToggle : MonoBehaviour
    {
        public float Duration { get; set; }
        public int ReturnLayer { get; set; }

        
        private void Setup(int newLayer, float duration)
        {
            // The current layer is saved before changing it. A second toggle added while one is
            // running takes the layer saved by the earlier one.
            TemporaryLayerToggle[] toggles = GetComponents<TemporaryLayerToggle>();
            ReturnLayer = toggles[0] != this ? toggles[0].ReturnLayer : gameObject.layer;
            gameObject.layer = newLayer;
            
            Duration = duration;
        }

        /// <summary>
        /// Setup is called straight after AddComponent and Start runs later, so Duration is already
        /// set when the wait begins.
        /// </summary>
        private IEnumerator Start()
        {
            yield return new WaitForSeconds(Duration);

            gameObject.layer = ReturnLayer;
            
            Destroy(this);
        }

        private static void ApplyToSingleObject(GameObject target, int newLayer, float duration)
        {
            TemporaryLayerToggle toggle = target.AddComponent<TemporaryLayerToggle>();
            toggle.Setup(newLayer, duration);
        }
        
        public static void ApplyToObject(GameObject root, int newLayer, float duration, int requiredMask = 0)
        {
            Transform[] childTransforms = root.GetComponentsInChildren<Transform>();
            for (int i = 0; i < childTransforms.Length; i++)
            {
                Transform childTransform = childTransforms[i];
                
                // A mask of 0 takes every object. Otherwise an object on layer 8 needs bit 256 (1
                // << 8) set in requiredMask.
                if (requiredMask != 0)
                {
                    int layerMask = 1 << childTransform.gameObject.layer;
                    if ((layerMask & requiredMask) == 0)
                    {
                        continue;
                    }
                }
                
                ApplyToSingleObject(childTransform.gameObject, newLayer, duration);
            }
        }
    }
}
