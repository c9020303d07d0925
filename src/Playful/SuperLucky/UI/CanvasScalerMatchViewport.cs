using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Serialization;


namespace Playful.SuperLucky.Ui
{
    /// <summary>
    /// Canvas scaler that also incorporates the subcamera viewport rect.
    /// </summary>
    public class CanvasScalerMatchViewport : CanvasScaler
    {
        /// <summary>
        /// Any log base gives the same scale factor; base 2 makes the log values read as doublings
        /// or halvings.
        /// </summary>
        public const float kLogBase = 2;
        private Canvas m_Canvas;

        /// <summary>
        /// The canvas is cached before base.OnEnable, because the base can run scaling that reads
        /// m_Canvas.
        /// </summary>
        protected override void OnEnable()
        {
            m_Canvas = GetComponent<Canvas>();
            base.OnEnable();
        }

        protected override void HandleScaleWithScreenSize()
        {
            // Screen size is scaled by the camera's normalized viewport rect. A camera covering
            // the left half of a 1920x1080 screen scales as if the screen were 960x1080.
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);

            // We don't use Screen.dpi, as that can change during the game session,
            // due to the user changing monitors or whatever else.

            UnityEngine.Camera camera = null;
            // Other render modes leave camera null and use the full screen size.
            if (m_Canvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                camera = m_Canvas.worldCamera;
            }
            else if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                // Overlay canvases have no camera of their own, so Camera.main's rect is used.
                camera = UnityEngine.Camera.main;
            }

            if (camera != null)
            {
                screenSize.x *= camera.rect.width;
                screenSize.y *= camera.rect.height;
            }

            // Stays 0 if the match mode matches no case.
            float scaleFactor = 0;
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.MatchWidthOrHeight:
                    {
                        // We take the log of the relative width and height before taking the average.
                        // Then we transform it back in the original space.
                        // the reason to transform in and out of logarithmic space is to have better behavior.
                        // If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
                        // In normal space the average would be (0.5 + 2) / 2 = 1.25
                        // In logarithmic space the average is (-1 + 1) / 2 = 0
                        float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                        float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                        // Example: reference 1920x1080 and viewport 960x1080 give logWidth -1 and
                        // logHeight 0. A match value of 0.5 gives -0.5, and the scale is 2^-0.5 ≈
                        // 0.71.
                        float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                        scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                        break;
                    }
                case ScreenMatchMode.Expand:
                    {
                        // Expand takes the smaller ratio, so the whole reference area fits. Shrink
                        // takes the larger one, so it fills the viewport.
                        scaleFactor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                    }
                case ScreenMatchMode.Shrink:
                    {
                        scaleFactor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                    }
            }

            SetScaleFactor(scaleFactor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }
    }

}
