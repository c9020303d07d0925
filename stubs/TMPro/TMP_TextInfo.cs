// Stand-in for TextMeshPro's TMP_TextInfo: the characters and pages of the last layout of a text.
namespace TMPro
{
    public class TMP_TextInfo
    {
        public TMP_Text textComponent;
        public int characterCount;
        public int pageCount;
        public int lineCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[8];
        public TMP_PageInfo[] pageInfo = new TMP_PageInfo[16];

        public TMP_TextInfo() { }

        public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
    }
}
