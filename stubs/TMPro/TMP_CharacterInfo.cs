// Stand-in for TextMeshPro's TMP_CharacterInfo: one laid-out character of a text.
namespace TMPro
{
    public struct TMP_CharacterInfo
    {
        public char character;
        public int index;
        public int pageNumber;
        public int lineNumber;
        public int vertexIndex;
        public bool isVisible;
    }
}
