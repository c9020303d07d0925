using Playful.Unity.Storage;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Playful.SuperLucky.UI {
    /// <summary>
    /// A class that stores fonts; semi-managed via initialize/get calls.
    /// </summary>
    public static class FontManager {
        // Don't do new fonts in here; do em in the appropriate Fonts/Non-Autoload/Page.
        // Japanese fonts are managed differently; if they don't do that someday (or lose support) the autoloaded Gameplay font may need to move.
        private static readonly string[] FontsToAutoLoad = { "LuckysTale-Body SDF", "LuckysTale-Bold SDF", "JapaneseGameplayFontTMP" };

        // Begin private storage
        private static Dictionary<string, TMP_FontAsset> _fonts = new Dictionary<string, TMP_FontAsset>();

        /// <summary>
        /// Initial loading of certain fonts for performance. Pipe the returns of GetFont() to TextMeshPro components.
        /// </summary>
        public static void Initialize() {
            // Clearing first lets Initialize run again without Add throwing on duplicate keys.
            _fonts.Clear();
            for (int i = 0; i < FontsToAutoLoad.Length; i++) {
                var font = ResourceLoader.LoadFont<TMP_FontAsset>(FontsToAutoLoad[i]);
                // A missing font is logged and skipped, so later GetFont calls for it return null
                // instead of failing here.
                if (font == null) {
                    UnityEngine.Debug.Log("Failed to load font: " + FontsToAutoLoad[i]);
                    continue;
                }
                _fonts.Add(FontsToAutoLoad[i], font);
            }
        }

        /// <summary>
        /// Fetch a manager-stored font, usually for assigning to TextMesh controls so they can be freed/swapped when unused/a controlled object.
        /// If a request fails, you'll see whether you caused the problem or not on the Initialize call.
        /// </summary>
        /// <param name="fontName">Name of the TMP_Font file, without the file extension and not directly including the parent path.</param>
        public static TMP_FontAsset GetFont(string fontName) {
            // Returns null for a name that was never loaded; callers have to handle that.
            TMP_FontAsset fontOut = null;
            _fonts.TryGetValue(fontName, out fontOut);
            return fontOut;
        }
    }
}
