// Stand-in for UnityEngine.Font: a font asset; keeps its name and material, draws nothing.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font() { }

        public Font(string name) { this.name = name; }

        public Material material { get; set; }

        public int fontSize { get; set; }
    }
}
