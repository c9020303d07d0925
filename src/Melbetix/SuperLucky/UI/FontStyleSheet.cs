/*
 * Restyles TMP labels per font. ApplyStyle looks up the variant whose font name matches the
 * label's font and copies that variant's gradient and material onto the label. When no variant
 * matches, it logs an error and leaves the label unchanged.
 */
using Playful.Unity.Debug;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.UI
{
    [CreateAssetMenu(menuName = "Playful/FontStyleSheet")]
    public class FontStyleSheet : ScriptableObject
    {

        [System.Serializable]
        private class StyleVariant
        {
            public TMP_FontAsset Font;
            public TMP_ColorGradient Gradient;
            public Material Material;
        }
        [SerializeField]
        private StyleVariant[] _styleVariants;

        private StyleVariant GetVariant(TMP_FontAsset font)
        {
            for (int i = 0; i < _styleVariants.Length; i++)
            {
                // Fonts are matched by name rather than by reference, and the first matching entry
                // wins.
                if (_styleVariants[i].Font.name == font.name)
                {
                    return _styleVariants[i];
                }
            }

            return null;
        }


        public void ApplyStyle(TMP_Text label)
        {
            StyleVariant variant = GetVariant(label.font);
            if (variant == null)
            {
                DebugPlayful.LogErrorFormat("Failed to find style variant for style<{0}> and font<{1}>", name, label.font.name);
                return;
            }

            // The vertex gradient is switched off when the variant has no gradient.
            label.enableVertexGradient = variant.Gradient != null;
            label.colorGradientPreset = variant.Gradient;
            label.fontSharedMaterial = variant.Material;
        }
    }
}
