// Stand-in for I2 Localization's LanguageSourceData: the languages and terms of one source.
using System.Collections.Generic;

namespace I2.Loc
{
    [System.Serializable]
    public class LanguageSourceData
    {
        public List<LanguageData> mLanguages = new List<LanguageData>();
        public List<TermData> mTerms = new List<TermData>();

        // A language is found by its full name; allowing the region to be dropped, "Spanish (Mexico)" also finds
        // "Spanish" and the other way round. -1 when the source lacks it.
        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Name, language, System.StringComparison.OrdinalIgnoreCase)) return i;
            if (!AllowDiscartingRegion || string.IsNullOrEmpty(language)) return -1;
            string bare = WithoutRegion(language);
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(WithoutRegion(mLanguages[i].Name), bare, System.StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public int GetLanguageIndexFromCode(string code)
        {
            for (int i = 0; i < mLanguages.Count; i++)
                if (string.Equals(mLanguages[i].Code, code, System.StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        public TermData GetTermData(string term)
        {
            if (string.IsNullOrEmpty(term)) return null;
            for (int i = 0; i < mTerms.Count; i++)
                if (mTerms[i].Term == term) return mTerms[i];
            return null;
        }

        public bool ContainsTerm(string term) { return GetTermData(term) != null; }

        // The translation of a term in a language; false where the source lacks the term, the language or a text.
        public bool TryGetTranslation(string term, string language, out string translation)
        {
            translation = null;
            TermData data = GetTermData(term);
            int index = GetLanguageIndex(language);
            if (data == null || index < 0) return false;
            translation = data.GetTranslation(index);
            return !string.IsNullOrEmpty(translation);
        }

        static string WithoutRegion(string language)
        {
            int paren = language.IndexOf(" (", System.StringComparison.Ordinal);
            return paren > 0 ? language.Substring(0, paren) : language;
        }
    }
}
