// Stand-in for I2 Localization's Localize: puts the translation of its term (the term itself where no source has
// one) into the text component beside it, and the font (from the game's font store) named by its secondary term.
using Playful.SuperLucky.UI;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        public string mTerm = string.Empty;
        public string mTermSecondary = string.Empty;
        public string FinalTerm;
        public string FinalSecondaryTerm;
        string LastLocalizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public string SecondaryTerm
        {
            get { return mTermSecondary; }
            set { mTermSecondary = value; }
        }

        void OnEnable() { OnLocalize(); }

        public void SetTerm(string primary)
        {
            if (!string.IsNullOrEmpty(primary)) FinalTerm = mTerm = primary;
            OnLocalize(true);
        }

        public void SetTerm(string primary, string secondary)
        {
            if (!string.IsNullOrEmpty(primary)) FinalTerm = mTerm = primary;
            FinalSecondaryTerm = mTermSecondary = secondary;
            OnLocalize(true);
        }

        // Without force, a component already localized to the current language is left as it is.
        public void OnLocalize(bool Force = false)
        {
            if (!Force && (!enabled || !gameObject.activeInHierarchy)) return;
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && LastLocalizedLanguage == language) return;
            LastLocalizedLanguage = language;
            if (string.IsNullOrEmpty(FinalTerm)) FinalTerm = mTerm;
            if (string.IsNullOrEmpty(FinalTerm)) return;
            TMP_Text label = GetComponent<TMP_Text>();
            if (label == null) return;
            label.text = LocalizationManager.GetTranslation(FinalTerm);
            string fontName;
            if (!string.IsNullOrEmpty(mTermSecondary) && LocalizationManager.TryGetTermTranslation(mTermSecondary, out fontName))
            {
                TMP_FontAsset font = FontManager.GetFont(fontName);
                if (font != null) label.font = font;
            }
        }
    }
}
