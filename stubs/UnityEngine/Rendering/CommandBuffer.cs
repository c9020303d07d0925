// Stand-in for UnityEngine.Rendering.CommandBuffer: records the commands it is given (as text); nothing runs them.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer
    {
        readonly List<string> _commands = new List<string>();

        public string name { get; set; } = string.Empty;

        // Each recorded command counts as one fixed-size record.
        public int sizeInBytes { get { return _commands.Count * CommandSize; } }

        const int CommandSize = 16;

        public void Clear() { _commands.Clear(); }
        public void Release() { _commands.Clear(); }
        /// <summary>
        /// A null renderer or material is just recorded here; Unity throws ArgumentNullException
        /// for either.
        /// </summary>
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { _commands.Add("DrawRenderer " + (renderer != null ? renderer.name : "null")); }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { _commands.Add("ClearRenderTarget"); }
        public void SetRenderTarget(RenderTargetIdentifier rt) { _commands.Add("SetRenderTarget"); }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { _commands.Add("SetRenderTarget"); }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { _commands.Add("SetGlobalTexture " + name); }
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat, int pass) { _commands.Add("Blit"); }
        public void IssuePluginEvent(System.IntPtr callback, int eventID) { _commands.Add("IssuePluginEvent " + eventID); }
    }
}
