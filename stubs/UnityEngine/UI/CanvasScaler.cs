// Stand-in for UnityEngine.UI.CanvasScaler: works out its Canvas's scale factor from the screen size each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] protected float m_MatchWidthOrHeight;
        Canvas m_Canvas;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }

        // The scale used in ConstantPixelSize mode.
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }

        float m_CurrentReferencePixelsPerUnit = 100f;

        protected override void OnEnable()
        {
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected virtual void Update() { Handle(); }

        protected virtual void Handle()
        {
            if (m_Canvas == null) return;
            // ConstantPhysicalSize falls to the branch below and is treated as ConstantPixelSize
            // here, while Unity scales that mode by the screen's DPI.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize) HandleScaleWithScreenSize();
            else
            {
                SetScaleFactor(m_ScaleFactor);
                SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
            }
        }

        protected virtual void HandleScaleWithScreenSize()
        {
            float widthRatio = Screen.width / m_ReferenceResolution.x, heightRatio = Screen.height / m_ReferenceResolution.y;
            float factor;
            if (m_ScreenMatchMode == ScreenMatchMode.Expand) factor = Mathf.Min(widthRatio, heightRatio);
            else if (m_ScreenMatchMode == ScreenMatchMode.Shrink) factor = Mathf.Max(widthRatio, heightRatio);
            else factor = Mathf.Pow(2f, Mathf.Lerp(Mathf.Log(widthRatio, 2f), Mathf.Log(heightRatio, 2f), m_MatchWidthOrHeight));
            SetScaleFactor(factor);
            SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
        }

        protected void SetScaleFactor(float factor)
        {
            if (m_Canvas != null) m_Canvas.scaleFactor = factor;
        }

        /// <summary>
        /// The value is only kept in a field here, whereas Unity also passes it on to the canvas's
        /// referencePixelsPerUnit.
        /// </summary>
        protected void SetReferencePixelsPerUnit(float pixelsPerUnit) { m_CurrentReferencePixelsPerUnit = pixelsPerUnit; }

        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
    }
}
