// Stand-in for UnityEngine.Texture3D: a volume texture that holds its pixels in memory.
namespace UnityEngine
{
    public sealed class Texture3D : Texture
    {
        Color[] _pixels;

        /// <summary>
        /// The format and mip chain are ignored; the pixels are kept as Color values.
        /// </summary>
        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            dimension = Rendering.TextureDimension.Tex3D;
            _pixels = new Color[width * height * depth];
        }

        public int depth { get; private set; }

        public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }

        public void Apply() { }
    }
}
