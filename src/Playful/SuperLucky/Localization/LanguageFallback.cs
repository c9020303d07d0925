/*
 * Maps the Windows user locale to one of the localization language names used by the game, and
 * looks up the font a language should use. The static constructor fills a table from culture names
 * such as "de-AT" to language names such as "German"; several English regions, Chinese, Dutch and
 * Korean all map to "English". GetFallbackLanguageName reads the user's default locale ID through
 * the Windows API, turns it into a culture name and looks that up, falling back to the "en-US"
 * entry. GetFontFromLanguageString reads the localized font term for a language from the I2
 * localization data and resolves it through FontManager.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using Playful.Unity.Debug;
using I2.Loc;
using TMPro;

namespace Playful.SuperLucky.Localization
{
    public class LanguageFallback
    {
        /// <summary>
        /// Keys are exact culture names and lookups do no prefix matching, so "de-LU" would not
        /// match the "de" entry and ends up as "English".
        /// </summary>
        private static Dictionary<string, string> _fallbackMatrix;

        /// <summary>
        /// Windows API returning the user's default locale ID; where KERNEL32 cannot be loaded the
        /// call throws, which the try block in GetFallbackLanguageName catches and logs.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        private static extern int GetUserDefaultLCID();

        static LanguageFallback()
        {
            _fallbackMatrix = new Dictionary<string, string>();

            AddPair("de", "German");
            AddPair("de-CH", "German");
            AddPair("de-AT", "German");
            AddPair("de-DE", "German");

            AddPair("en-AE", "English");
            AddPair("en-AU", "English");
            AddPair("en-CA", "English");
            AddPair("en-GB", "English");
            AddPair("en-HK", "English");
            AddPair("en-IE", "English");
            AddPair("en-IL", "English");
            AddPair("en-IN", "English");
            AddPair("en-NZ", "English");
            AddPair("en-SA", "English");
            AddPair("en-SG", "English");
            AddPair("en-US", "English");
            AddPair("en-ZA", "English");

            AddPair("es-AR", "Spanish (Mexico)");
            AddPair("es-CL", "Spanish (Mexico)");
            AddPair("es-CO", "Spanish (Mexico)");
            AddPair("es-419", "Spanish (Mexico)");
            AddPair("es", "Spanish (Castilian)");
            AddPair("es-ES", "Spanish (Castilian)");
            AddPair("es-MX", "Spanish (Mexico)");

            AddPair("fr-BE", "French");
            AddPair("fr-CA", "French (Canada)");
            AddPair("fr-CH", "French");
            AddPair("fr", "French");
            AddPair("fr-FR", "French");

            AddPair("it", "Italian");
            AddPair("it-IT", "Italian");

            AddPair("ja", "Japanese");
            AddPair("ja-JP", "Japanese");

            AddPair("pt", "Portuguese (Brazil)");
            AddPair("pt-BR", "Portuguese (Brazil)");

            AddPair("zh-CN", "English");
            AddPair("zh-Hant", "English");
            AddPair("zh-Hans", "English");
            AddPair("zh-TW", "English");

            AddPair("nl", "English");
            AddPair("ko", "English");
        }

        /// <summary>
        /// Uses the indexer, so adding a key twice keeps the last value instead of throwing.
        /// </summary>
        private static void AddPair(string key, string value)
        {
            _fallbackMatrix[key] = value;
        }

        /// <summary>
        /// Returns the font looked up for languageName, or the font of the current language when
        /// no font name is found.
        /// </summary>
        public static TMP_FontAsset GetFontFromLanguageString(string languageName)
        {
            // The language index comes from the source that holds the font term, so it selects the
            // matching translation of that term.
            LanguageSourceData sourceData = LocalizationManager.GetSourceContaining(LocalizationManager.FontTerm, true);
            int id = sourceData.GetLanguageIndex(languageName, true);

            TermData fontTerm = LocalizationManager.GetTermData(LocalizationManager.FontTerm);
            string fontName = "";
            if (fontTerm != null)
                fontName = fontTerm.GetTranslation(id);
            else
                DebugPlayful.LogError("Font term not found in Localization Spreadsheet: " + LocalizationManager.FontTerm);

            // An empty name, including the case where the term is missing, falls back to the font
            // of the currently active language.
            if (string.IsNullOrEmpty(fontName))
                return LocalizationManager.GetCurrentFont();
            return Playful.SuperLucky.UI.FontManager.GetFont(fontName);
        }

        public static string GetFallbackLanguageName()
        {
            string fallback = null;

            // Starts as "en-US" so a failed locale lookup still yields a key that is in the table.
            string locale = "en-US";
            try
            {
                int lcid = GetUserDefaultLCID();

                var ci = System.Globalization.CultureInfo.GetCultureInfo(lcid);
                locale = ci.Name;
            }
            catch (System.Exception e)
            {
                DebugPlayful.LogErrorFormat("CultureInfo.GetCultureInfo didn't like the language ID:  " + e.Message);
            }

            // Example: a French (Canada) locale gives "fr-CA" and so "French (Canada)"; an
            // unmapped "sv-SE" leaves fallback null, and the "en-US" entry then returns "English".
            _fallbackMatrix.TryGetValue(locale, out fallback);
            if (string.IsNullOrEmpty(fallback))
                _fallbackMatrix.TryGetValue("en-US", out fallback);

            return fallback;
        }
    }
}
