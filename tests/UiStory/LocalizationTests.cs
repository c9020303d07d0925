/*
 * Checks that an I2 Localize label takes its text and font from the current language, that
 * FontManager finds fonts by name, and that UITextMeshProUGUIStyle applies the style-sheet variant
 * matching the label's font. The test builds a language source and inactive labels, then switches
 * the language through the saved setting and the label's hover state. At each switch it checks
 * text, font, material and gradient.
 */
using System;
using I2.Loc;
using Playful.Events;
using Playful.SuperLucky.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.UiStory
{
    // Localized labels through I2, the fonts of the game's font store and the style sheets of those fonts.
    public class LocalizationTests
    {
        // The first font the game loads at start (its gameplay body font).
        static readonly string BodyFont = ((string[])typeof(FontManager).GetField("FontsToAutoLoad",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))[0];

        public LocalizationTests()
        {
            // xUnit makes a new instance for each test, so the engine loop is reset before every
            // test.
            EngineLoop.Reset();
        }

        // A style sheet asset: per font, the gradient and material its labels take.
        static FontStyleSheet Sheet(params (TMP_FontAsset font, TMP_ColorGradient gradient, Material material)[] variants)
        {
            var sheet = ScriptableObject.CreateInstance<FontStyleSheet>();
            // StyleVariant is a private nested type, so the variants are created and filled by
            // reflection and stored in an array of that exact type, which the sheet's
            // _styleVariants field takes.
            Type variantType = typeof(FontStyleSheet).GetNestedType("StyleVariant", System.Reflection.BindingFlags.NonPublic);
            Array array = Array.CreateInstance(variantType, variants.Length);
            for (int i = 0; i < variants.Length; i++)
            {
                object variant = Activator.CreateInstance(variantType);
                Scene.Set(variant, "Font", variants[i].font);
                Scene.Set(variant, "Gradient", variants[i].gradient);
                Scene.Set(variant, "Material", variants[i].material);
                array.SetValue(variant, i);
            }
            Scene.Set(sheet, "_styleVariants", array);
            return sheet;
        }

        /// <summary>
        /// An inactive label whose Localize gets a primary term for the text and a secondary term
        /// for the font; fontTerm defaults to empty for labels that only localize their text.
        /// </summary>
        static TextMeshProUGUI Label(string term, string fontTerm = "", Transform parent = null)
        {
            var go = Scene.Object(term, parent);
            var text = go.AddComponent<TextMeshProUGUI>();
            var localize = go.AddComponent<Localize>();
            localize.mTerm = term;
            localize.mTermSecondary = fontTerm;
            return text;
        }

        [Fact]
        public void ALanguageSwitchRelocalizesLabelsWithTheLanguagesFontAndItsStyle()
        {
            // The FontTerm row names a font for each language: the body font for English and
            // JapaneseGameplayFontTMP for Japanese.
            Scene.Languages(new[] { "English/en", "Japanese/ja" },
                new[] { "menu_play", "Play", "プレイ" },
                new[] { LocalizationManager.FontTerm, BodyFont, "JapaneseGameplayFontTMP" });
            LocalizationManager.CurrentLanguage = "English";
            FontManager.Initialize();
            TMP_FontAsset body = FontManager.GetFont(BodyFont), japanese = FontManager.GetFont("JapaneseGameplayFontTMP");
            Assert.NotNull(body);
            Assert.NotNull(japanese);
            // An unknown font name gives null, not a fallback font.
            Assert.Null(FontManager.GetFont("Comic SDF"));
            var gradient = ScriptableObject.CreateInstance<TMP_ColorGradient>();
            Material plain = new Material(Shader.Find("TextMeshPro/Distance Field")), glow = new Material(plain), hover = new Material(plain);

            // A menu button's label: localized, with the font its language names, styled by its state.
            TextMeshProUGUI label = Label("menu_play", LocalizationManager.FontTerm);
            var style = label.gameObject.AddComponent<UITextMeshProUGUIStyle>();
            Scene.Set(style, "_label", label);
            Scene.Set(style, "_normalStyle", Sheet((body, null, plain), (japanese, gradient, glow)));
            Scene.Set(style, "_hoveredStyle", Sheet((body, null, hover)));
            // menu_credits has no term in the source, so the label shows the term name itself.
            TextMeshProUGUI untranslated = Label("menu_credits");
            label.gameObject.SetActive(true);
            untranslated.gameObject.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Equal("Play", label.text);
            Assert.Same(body, label.font);
            Assert.Same(plain, label.fontSharedMaterial);
            // The English body variant has no gradient, so the vertex gradient stays off.
            Assert.False(label.enableVertexGradient);
            Assert.Equal("menu_credits", untranslated.text);

            // The saved language applies at once: texts, fonts, and the style of the new font.
            string saved = PersistentSettings.Instance.LanguageCodeSetting;
            PersistentSettings.Instance.LanguageCodeSetting = "ja";
            PersistentSettings.Instance.ApplySettings();
            // The setting is put back right after ApplySettings; the language has already
            // switched, and the saved setting is left as it was.
            PersistentSettings.Instance.LanguageCodeSetting = saved;
            Assert.Equal("Japanese", LocalizationManager.CurrentLanguage);
            Assert.Equal("プレイ", label.text);
            Assert.Same(japanese, label.font);
            Assert.Same(japanese, LocalizationManager.GetCurrentFont());
            // The normal sheet's Japanese variant brings the glow material and the gradient.
            Assert.Same(glow, label.fontSharedMaterial);
            Assert.True(label.enableVertexGradient);
            Assert.Same(gradient, label.colorGradientPreset);

            // The hovered sheet has no variant for this font: the label keeps its style.
            label.transform.SendEvent(new UISelectEvent(label.gameObject, true));
            Assert.Same(glow, label.fontSharedMaterial);
            LocalizationManager.CurrentLanguage = "English";
            // Back in English while still selected, the label gets the body font, and the hovered
            // sheet has a variant for it: the hover material.
            Assert.Same(hover, label.fontSharedMaterial);
            Assert.Equal("Play", label.text);
        }
    }
}
