// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer property overrides, kept by id.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        public MaterialPropertyBlock() { }

        internal MaterialPropertyBlock(MaterialPropertyBlock source) { CopyFrom(source); }

        internal void CopyFrom(MaterialPropertyBlock source) { foreach (var kv in source._values) _values[kv.Key] = kv.Value; }

        public bool isEmpty { get { return _values.Count == 0; } }

        public void Clear() { _values.Clear(); }

        T Get<T>(int id) { return _values.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        public void SetFloat(string name, float value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { _values[nameID] = value; }
        public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public void SetColor(string name, Color value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { _values[nameID] = value; }
        public Color GetColor(string name) { return Get<Color>(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID) { return Get<Color>(nameID); }
        public void SetVector(string name, Vector4 value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { _values[nameID] = value; }
        public Vector4 GetVector(string name) { return Get<Vector4>(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID) { return Get<Vector4>(nameID); }
        public void SetTexture(string name, Texture value) { _values[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { _values[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
    }
}
