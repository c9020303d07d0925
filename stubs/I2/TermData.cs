// Stand-in for I2 Localization's TermData: a term and its translation in each language of its source.
namespace I2.Loc
{
    [System.Serializable]
    public class TermData
    {
        public string Term;
        public string[] Languages = new string[0];

        public string GetTranslation(int idx, string specialization = null, bool editMode = false)
        {
            return idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
        }
    }
}
