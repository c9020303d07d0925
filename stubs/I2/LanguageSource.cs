// Stand-in for I2 Localization's LanguageSource: a scene component that holds a source and lends it to the
// LocalizationManager while it is enabled.
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSource : MonoBehaviour
    {
        public LanguageSourceData mSource = new LanguageSourceData();

        public LanguageSourceData SourceData { get { return mSource; } }

        void OnEnable() { LocalizationManager.AddSource(mSource); }

        void OnDisable() { LocalizationManager.RemoveSource(mSource); }
    }
}
