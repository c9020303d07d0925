// Stand-in for I2 Localization's LocalizationManager: looks terms up in the registered language sources (the term
// itself where none has it), keeps and switches the current language, and relocalizes the Localize components.
using System.Collections.Generic;
using InControl;
using Playful.SuperLucky.UI;
using TMPro;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        public delegate void OnLocalizeCallback();

        public static event OnLocalizeCallback OnLocalizeEvent;

        // The terms whose translation names the font (and the bold font) of each language.
        public const string FontTerm = "Font";
        public const string BoldFontTerm = "BoldFont";

        public static readonly List<LanguageSourceData> Sources = new List<LanguageSourceData>();

        static string mCurrentLanguage;
        static string mCurrentLanguageCode;

        public static bool IsInitialized { get { return !string.IsNullOrEmpty(CurrentLanguage); } }

        public static void AddSource(LanguageSourceData source)
        {
            if (!Sources.Contains(source)) Sources.Add(source);
        }

        public static void RemoveSource(LanguageSourceData source)
        {
            Sources.Remove(source);
            if (Sources.Count == 0) mCurrentLanguage = mCurrentLanguageCode = null;
        }

        // Without a chosen language, the first language of the first source is the current one.
        public static string CurrentLanguage
        {
            get
            {
                if (string.IsNullOrEmpty(mCurrentLanguage))
                    foreach (LanguageSourceData source in Sources)
                        if (source.mLanguages.Count > 0) { SetLanguage(source.mLanguages[0]); break; }
                return mCurrentLanguage;
            }
            set
            {
                LanguageData language = FindLanguage(value, null);
                if (language != null && language.Name != CurrentLanguage) { SetLanguage(language); LocalizeAll(true); }
            }
        }

        public static string CurrentLanguageCode
        {
            get { return CurrentLanguage == null ? null : mCurrentLanguageCode; }
            set
            {
                LanguageData language = FindLanguage(null, value);
                if (language != null && language.Name != CurrentLanguage) { SetLanguage(language); LocalizeAll(true); }
            }
        }

        // Switches to the language of this code and relocalizes everything, even when it is already current.
        public static void SetCurrentLanguageCodeAndForce(string code)
        {
            LanguageData language = FindLanguage(null, code);
            if (language != null) SetLanguage(language);
            LocalizeAll(true);
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            var names = new List<string>();
            foreach (LanguageSourceData source in Sources)
                foreach (LanguageData language in source.mLanguages)
                    if (!names.Contains(language.Name)) names.Add(language.Name);
            return names;
        }

        public static string GetLanguageCode(string language)
        {
            LanguageData data = FindLanguage(language, null);
            return data != null ? data.Code : null;
        }

        public static LanguageSourceData GetSourceContaining(string term, bool fallbackToFirst = true)
        {
            foreach (LanguageSourceData source in Sources)
                if (source.ContainsTerm(term)) return source;
            return fallbackToFirst && Sources.Count > 0 ? Sources[0] : null;
        }

        public static TermData GetTermData(string term)
        {
            foreach (LanguageSourceData source in Sources)
            {
                TermData data = source.GetTermData(term);
                if (data != null) return data;
            }
            return null;
        }

        // The translation of the term in the current language from the first source that has one.
        public static bool TryGetTermTranslation(string Term, out string Translation)
        {
            Translation = null;
            string language = CurrentLanguage;
            foreach (LanguageSourceData source in Sources)
                if (source.TryGetTranslation(Term, language, out Translation)) return true;
            Translation = null;
            return false;
        }

        // The translation of the term, or the term itself where no source has one.
        public static string GetTranslation(string Term)
        {
            string translation;
            return TryGetTermTranslation(Term, out translation) ? translation : Term;
        }

        // The name of a key or mouse binding in the current language; its name where no source translates it.
        public static string GetTranslationForMouseKeyboardBinding(this BindingSource binding)
        {
            return binding != null ? GetTranslation(binding.Name) : string.Empty;
        }

        // The font named by the current language's font term, from the game's font store.
        public static TMP_FontAsset GetCurrentFont()
        {
            string fontName;
            return TryGetTermTranslation(FontTerm, out fontName) ? FontManager.GetFont(fontName) : null;
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize localize in Object.FindObjectsOfType<Localize>())
                localize.OnLocalize(Force);
            if (OnLocalizeEvent != null) OnLocalizeEvent();
        }

        static void SetLanguage(LanguageData language)
        {
            mCurrentLanguage = language.Name;
            mCurrentLanguageCode = language.Code;
        }

        static LanguageData FindLanguage(string name, string code)
        {
            foreach (LanguageSourceData source in Sources)
            {
                int index = name != null ? source.GetLanguageIndex(name) : source.GetLanguageIndexFromCode(code);
                if (index >= 0) return source.mLanguages[index];
            }
            return null;
        }
    }
}
