/*
 * Each frame keeps the RectTransform's current height and sets its width to
 * GameConfiguration.ViewportAspectRatio times that height; for example, a ratio of 1.5 and a
 * height of 400 give a width of 600.
 */
using Playful.SuperLucky.Global;
using UnityEngine;

namespace Playful.SuperLucky.Camera
{
    [ExecuteInEditMode]
    public class RectTransformResizer : MonoBehaviour
    {
        private RectTransform _rectTransform;

        private void Start()
        {
            _rectTransform = GetComponent<RectTransform>();
            // Disabling here stops Update from running without a RectTransform to resize.
            if (_rectTransform == null)
            {
                enabled = false;
            }
        }

        private void Update()
        {
            float assumedHeight = _rectTransform.sizeDelta.y;
            _rectTransform.sizeDelta = new Vector2(
                GameConfiguration.ViewportAspectRatio * assumedHeight, assumedHeight);
        }
    }
}
