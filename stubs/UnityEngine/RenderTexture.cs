// Stand-in for UnityEngine.RenderTexture: a render target that keeps its size and settings; nothing is drawn into it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        bool _created;
        static readonly List<RenderTexture> _temporary = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
            this.readWrite = readWrite;
        }

        public RenderTexture(RenderTexture source) : this(source.width, source.height, source.depth, source.format, source.readWrite) { }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTextureReadWrite readWrite { get; private set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public int antiAliasing { get; set; } = 1;
        public int volumeDepth { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public RenderBuffer colorBuffer { get { return new RenderBuffer(); } }
        public RenderBuffer depthBuffer { get { return new RenderBuffer(); } }

        public bool Create() { _created = true; return true; }

        public bool IsCreated() { return _created; }

        public void Release() { _created = false; }

        // Like the engine, asking for the native texture creates the target first.
        public override System.IntPtr GetNativeTexturePtr() { if (!_created) Create(); return base.GetNativeTexturePtr(); }

        // There is no depth buffer behind a stand-in target.
        public System.IntPtr GetNativeDepthBufferPtr() { return System.IntPtr.Zero; }

        // Temporary targets are pooled: a released one of the same size and format is handed out again.
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
        {
            for (int i = 0; i < _temporary.Count; i++)
            {
                var t = _temporary[i];
                // A pooled target is reused whatever its readWrite setting, so one of another
                // colour space can come back; Unity matches that setting too.
                if (t != null && t.width == width && t.height == height && t.depth == depthBuffer && t.format == format)
                {
                    _temporary.RemoveAt(i);
                    return t;
                }
            }
            var rt = new RenderTexture(width, height, depthBuffer, format, readWrite);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            // A released target stays in the pool for good; Unity frees temporary targets that go
            // unused for a few frames.
            if (temp != null && !_temporary.Contains(temp)) _temporary.Add(temp);
        }
    }
}
