// Stand-in for UnityEngine.UI.Image: shows a Sprite; keeps its sprite and fill settings.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public Sprite overrideSprite { get; set; }

        public Type type { get; set; }

        public FillMethod fillMethod { get; set; }

        public bool preserveAspect { get; set; }

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        public override Texture mainTexture
        {
            get
            {
                Sprite s = overrideSprite != null ? overrideSprite : m_Sprite;
                return s != null ? s.texture : null;
            }
        }

        public enum Type { Simple, Sliced, Tiled, Filled }

        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
    }
}
