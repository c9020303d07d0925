// Stand-in for UnityEngine.Material: keeps the properties and keywords that are set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> _properties = new Dictionary<int, object>();
        readonly HashSet<string> _keywords = new HashSet<string>();
        Shader _shader;
        int _renderQueue = -1;

        public Material(Shader shader) { _shader = shader; name = shader != null ? shader.name : string.Empty; }

        public Material(Material source)
        {
            _shader = source._shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get { return _shader; } set { _shader = value; } }

        public int renderQueue
        {
            get { return _renderQueue >= 0 ? _renderQueue : (_shader != null ? _shader.renderQueue : 2000); }
            set { _renderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public string[] shaderKeywords { get { return new List<string>(_keywords).ToArray(); } set { _keywords.Clear(); if (value != null) _keywords.UnionWith(value); } }

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var kv in source._properties) _properties[kv.Key] = kv.Value;
            _keywords.Clear();
            _keywords.UnionWith(source._keywords);
            _renderQueue = source._renderQueue;
        }

        T Get<T>(int id) { return _properties.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        // A property exists once something has been set on it.
        public bool HasProperty(string name) { return _properties.ContainsKey(Shader.PropertyToID(name)); }
        public bool HasProperty(int nameID) { return _properties.ContainsKey(nameID); }

        public void SetFloat(string name, float value) { _properties[Shader.PropertyToID(name)] = value; }
        public void SetFloat(int nameID, float value) { _properties[nameID] = value; }
        public float GetFloat(string name) { return Get<float>(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return Get<float>(nameID); }
        public void SetInt(string name, int value) { SetFloat(name, value); }
        public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
        public int GetInt(string name) { return (int)GetFloat(name); }
        public int GetInt(int nameID) { return (int)GetFloat(nameID); }
        public void SetColor(string name, Color value) { _properties[Shader.PropertyToID(name)] = value; }
        public void SetColor(int nameID, Color value) { _properties[nameID] = value; }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID)
        {
            if (_properties.TryGetValue(nameID, out var v) && v is Vector4 vec) return vec;
            return Get<Color>(nameID);
        }
        public void SetVector(string name, Vector4 value) { _properties[Shader.PropertyToID(name)] = value; }
        public void SetVector(int nameID, Vector4 value) { _properties[nameID] = value; }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID)
        {
            if (_properties.TryGetValue(nameID, out var v) && v is Color c) return c;
            return Get<Vector4>(nameID);
        }
        public void SetMatrix(string name, Matrix4x4 value) { _properties[Shader.PropertyToID(name)] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { _properties[nameID] = value; }
        public void SetTexture(string name, Texture value) { _properties[Shader.PropertyToID(name)] = value; }
        public void SetTexture(int nameID, Texture value) { _properties[nameID] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(Shader.PropertyToID(name)); }
        public Texture GetTexture(int nameID) { return Get<Texture>(nameID); }
        /// <summary>
        /// Kept under its own key here, apart from the texture's _ST vector; Unity writes the
        /// offset into that vector's z and w, so GetVector on it shows the change there but not in
        /// this stub.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) { _properties[Shader.PropertyToID(name + "_ST_Offset")] = (Vector4)value; }
        public void SetTextureOffset(int nameID, Vector2 value) { _properties[-nameID] = (Vector4)value; }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }

        // No renderer: a pass is never drawn.
        public bool SetPass(int pass) { return false; }
    }
}
