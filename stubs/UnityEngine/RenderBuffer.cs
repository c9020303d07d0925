// Stand-in for UnityEngine.RenderBuffer: a colour or depth buffer of a render target; no native memory.
using System;

namespace UnityEngine
{
    public struct RenderBuffer
    {
        public IntPtr GetNativeRenderBufferPtr() { return IntPtr.Zero; }
    }
}
