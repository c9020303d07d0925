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

        // No graphics device: the native handle is a stand-in number, unique to this texture and never zero.
        public virtual System.IntPtr GetNativeTexturePtr() { return new System.IntPtr(GetInstanceID() != 0 ? GetInstanceID() : int.MinValue); }
    }
}
