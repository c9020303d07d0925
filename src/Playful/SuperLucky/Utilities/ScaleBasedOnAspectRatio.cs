/*
 * Sets the local scale once, at Start, to (aspect, 1, 1) times _scaleMultiplier; a 1920x1080
 * screen gives about (1.78, 1, 1). Later resolution changes are not applied.
 */
using UnityEngine;

namespace Playful.SuperLucky.Utilities
{
    public class ScaleBasedOnAspectRatio : MonoBehaviour
    {
        [SerializeField]
        private bool _useWorldScale;
        [SerializeField]
        private float _scaleMultiplier = 1f;

        private void Start()
        {
            float aspectRatio = (float)Screen.width / (float)Screen.height;

            Vector3 newScale = new Vector3(aspectRatio, 1f, 1f) * _scaleMultiplier;
            if(_useWorldScale && transform.parent != null)
            {
                // Divides all three axes by the parent's world x scale only, to cancel it.
                newScale /= transform.parent.lossyScale.x;
            }

            transform.localScale = newScale;
        }
    }
}
