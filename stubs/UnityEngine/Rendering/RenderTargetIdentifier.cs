// Stand-in for UnityEngine.Rendering.RenderTargetIdentifier: names a render target for a command buffer.
namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        public readonly BuiltinRenderTextureType type;
        public readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; texture = null; }
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.None; texture = tex; }

        /// <summary>
        /// Unity also converts from shader property names and IDs.
        /// </summary>
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) { return new RenderTargetIdentifier(type); }
        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }
}
