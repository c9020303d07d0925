// Stand-in for TextMeshPro's TMP_Text: keeps its text, colour, font, visible count and page; lays the characters
// out plainly (fixed advance of half the font size, a line per line feed, a page per <page> tag), without a renderer.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly HashSet<string> RichTextTags = new HashSet<string>
        {
            "b", "i", "u", "s", "color", "size", "font", "font-weight", "alpha", "mark", "link", "style", "material",
            "sup", "sub", "voffset", "cspace", "mspace", "indent", "line-indent", "line-height", "align", "nobr",
            "allcaps", "lowercase", "uppercase", "smallcaps", "rotate", "width", "margin", "pos", "gradient",
            "noparse", "page", "br", "sprite", "space"
        };

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        protected Material m_fontMaterial;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        protected TMP_TextInfo m_textInfo;
        protected Mesh m_mesh;
        bool m_layoutDirty = true;
        Bounds m_textBounds;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; SetVerticesDirty(); }
        }

        public void SetText(string sourceText) { text = sourceText; }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; SetVerticesDirty(); }
        }

        public Material fontSharedMaterial
        {
            get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
            set { m_sharedMaterial = value; }
        }

        // The font's material as this text's own copy, made on first use.
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null && fontSharedMaterial != null) m_fontMaterial = new Material(fontSharedMaterial);
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; }
        }

        public float outlineWidth { get; set; }

        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);

        public bool enableVertexGradient { get; set; }

        public TMP_ColorGradient colorGradientPreset { get; set; }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; SetVerticesDirty(); }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set { m_isRichText = value; SetVerticesDirty(); }
        }

        public int pageToDisplay
        {
            get { return m_pageToDisplay; }
            set { m_pageToDisplay = value; }
        }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            set { m_maxVisibleCharacters = value; }
        }

        public TMP_TextInfo textInfo
        {
            get { if (m_layoutDirty) GenerateTextInfo(); return m_textInfo; }
        }

        public Mesh mesh
        {
            get { if (m_layoutDirty) GenerateTextInfo(); return m_mesh; }
        }

        public Bounds textBounds
        {
            get { if (m_layoutDirty) GenerateTextInfo(); return m_textBounds; }
        }

        public Bounds bounds { get { return textBounds; } }

        public float preferredWidth { get { return textBounds.size.x; } }

        public float preferredHeight { get { return textBounds.size.y; } }

        public override void SetVerticesDirty()
        {
            base.SetVerticesDirty();
            m_layoutDirty = true;
        }

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored and layout always runs, unlike TextMeshPro, which skips
            // an inactive object unless ignoreActiveState is set.
            GenerateTextInfo();
        }

        // The stand-in has no renderer to hand the mesh to; the mesh keeps the vertices it was given.
        public void UpdateGeometry(Mesh mesh, int index)
        {
        }

        void GenerateTextInfo()
        {
            m_layoutDirty = false;
            TMP_TextInfo info = m_textInfo ?? (m_textInfo = new TMP_TextInfo(this));
            info.characterCount = 0;
            info.lineCount = 0;
            info.pageCount = 0;
            System.Array.Clear(info.pageInfo, 0, info.pageInfo.Length);
            var vertices = new List<Vector3>();
            float advance = m_fontSize * 0.5f, x = 0f, width = 0f;
            int line = 0, page = 0;
            string source = m_text ?? string.Empty;
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '<' && m_isRichText)
                {
                    int close = source.IndexOf('>', i + 1);
                    string tag = close > i ? source.Substring(i + 1, close - i - 1) : string.Empty;
                    bool closing = tag.StartsWith("/");
                    string tagName = tag.TrimStart('/').Split('=', ' ')[0].ToLowerInvariant();
                    if (close > i && RichTextTags.Contains(tagName))
                    {
                        if (tagName == "page" && !closing && info.characterCount > 0) { page++; line++; x = 0f; }
                        else if (tagName == "br" && !closing) AddCharacter(info, '\n', i, ref x, ref width, ref line, page, advance, vertices);
                        else if (tagName == "sprite") AddCharacter(info, '\u25A1', i, ref x, ref width, ref line, page, advance, vertices);
                        i = close;
                        continue;
                    }
                }
                AddCharacter(info, c, i, ref x, ref width, ref line, page, advance, vertices);
            }
            if (info.characterCount > 0)
            {
                info.lineCount = line + 1;
                info.pageCount = page + 1;
            }
            float height = info.lineCount * m_fontSize;
            m_textBounds = new Bounds(new Vector3(width * 0.5f, -height * 0.5f, 0f), new Vector3(width, height, 0f));
            if (m_mesh == null) m_mesh = new Mesh();
            m_mesh.vertices = vertices.ToArray();
        }

        static void AddCharacter(TMP_TextInfo info, char c, int sourceIndex, ref float x, ref float width, ref int line, int page, float advance, List<Vector3> vertices)
        {
            int n = info.characterCount;
            if (n >= info.characterInfo.Length) System.Array.Resize(ref info.characterInfo, n * 2);
            if (page >= info.pageInfo.Length) System.Array.Resize(ref info.pageInfo, page * 2);
            bool visible = !char.IsWhiteSpace(c) && !char.IsControl(c);
            info.characterInfo[n] = new TMP_CharacterInfo
            {
                character = c, index = sourceIndex, pageNumber = page, lineNumber = line,
                vertexIndex = vertices.Count, isVisible = visible
            };
            if (n == 0 || info.characterInfo[n - 1].pageNumber != page) info.pageInfo[page].firstCharacterIndex = n;
            info.pageInfo[page].lastCharacterIndex = n;
            if (visible)
            {
                float y = -line * advance * 2f;
                vertices.Add(new Vector3(x, y - advance * 2f, 0f));
                vertices.Add(new Vector3(x, y, 0f));
                vertices.Add(new Vector3(x + advance, y, 0f));
                vertices.Add(new Vector3(x + advance, y - advance * 2f, 0f));
            }
            info.characterCount = n + 1;
            if (c == '\n') { line++; x = 0f; }
            else { x += advance; width = Mathf.Max(width, x); }
        }
    }
}
