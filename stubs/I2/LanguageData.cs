// Stand-in for I2 Localization's LanguageData: one language of a source, by name and code.
namespace I2.Loc
{
    [System.Serializable]
    public class LanguageData
    {
        public string Name;
        public string Code;
    }
}
