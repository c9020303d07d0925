// Stand-in for UnityEngine.ComputeShader: keeps the values set on it; there is no GPU, so a dispatch runs nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        readonly List<string> _kernels = new List<string>();
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        // Kernels are numbered in the order they are first asked for.
        public int FindKernel(string name)
        {
            int i = _kernels.IndexOf(name);
            if (i < 0) { _kernels.Add(name); i = _kernels.Count - 1; }
            return i;
        }

        public void SetVector(string name, Vector4 val) { _values[name] = val; }
        public void SetInt(string name, int val) { _values[name] = val; }
        public void SetFloat(string name, float val) { _values[name] = val; }
        public void SetTexture(int kernelIndex, string name, Texture texture) { _values[kernelIndex + "/" + name] = texture; }
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
