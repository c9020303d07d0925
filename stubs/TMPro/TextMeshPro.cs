// Stand-in for TextMeshPro's world-space text component.
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }

        public TextContainer textContainer
        {
            get
            {
                TextContainer container = GetComponent<TextContainer>();
                return container != null ? container : gameObject.AddComponent<TextContainer>();
            }
        }
    }
}
