// Stand-in for TextMeshPro's TMP_FontAsset: a font asset, known by its name and material; holds no glyphs.
namespace TMPro
{
    public class TMP_FontAsset : TMP_Asset
    {
    }
}
