// Stand-in for UnityEngine.Texture: the base of textures; keeps its size and settings, holds no pixels.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public virtual Rendering.TextureDimension dimension { get; set; } = Rendering.TextureDimension.Tex2D;

        // No graphics device: there is no native texture.
        public System.IntPtr GetNativeTexturePtr() { return System.IntPtr.Zero; }
    }
}
