// Stand-in for UnityEngine.Shader: a named shader and the global shader property store.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> _globals = new Dictionary<int, object>();
        static readonly HashSet<string> _globalKeywords = new HashSet<string>();
        static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// This stub lets code set the render queue, while Unity's Shader.renderQueue is read-only
        /// and comes from the shader.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public bool isSupported { get { return true; } }

        // Shaders are built into the player, so every name finds one.
        public static Shader Find(string name)
        {
            // Unity returns null for a shader name it cannot find. This stub makes and caches a
            // shader for any name, so a null check on the result never fires.
            if (!_shaders.TryGetValue(name, out var shader) || shader == null)
            {
                shader = new Shader { name = name };
                _shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        static T Get<T>(int id) { return _globals.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        public static void SetGlobalFloat(string name, float value) { _globals[PropertyToID(name)] = value; }
        public static void SetGlobalFloat(int nameID, float value) { _globals[nameID] = value; }
        public static float GetGlobalFloat(string name) { return Get<float>(PropertyToID(name)); }
        public static float GetGlobalFloat(int nameID) { return Get<float>(nameID); }
        public static void SetGlobalInt(string name, int value) { _globals[PropertyToID(name)] = (float)value; }
        public static void SetGlobalInt(int nameID, int value) { _globals[nameID] = (float)value; }
        public static void SetGlobalColor(string name, Color value) { _globals[PropertyToID(name)] = value; }
        public static void SetGlobalColor(int nameID, Color value) { _globals[nameID] = value; }
        public static Color GetGlobalColor(string name) { return Get<Color>(PropertyToID(name)); }
        public static void SetGlobalVector(string name, Vector4 value) { _globals[PropertyToID(name)] = value; }
        public static void SetGlobalVector(int nameID, Vector4 value) { _globals[nameID] = value; }
        public static Vector4 GetGlobalVector(string name) { return Get<Vector4>(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID) { return Get<Vector4>(nameID); }
        public static void SetGlobalMatrix(string name, Matrix4x4 value) { _globals[PropertyToID(name)] = value; }
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) { _globals[nameID] = value; }
        public static void SetGlobalTexture(string name, Texture value) { _globals[PropertyToID(name)] = value; }
        public static void SetGlobalTexture(int nameID, Texture value) { _globals[nameID] = value; }
        public static Texture GetGlobalTexture(string name) { return Get<Texture>(PropertyToID(name)); }
        public static Texture GetGlobalTexture(int nameID) { return Get<Texture>(nameID); }
        /// <summary>
        /// The array itself is kept, so later edits to it change the global here; Unity copies the
        /// values when they are set.
        /// </summary>
        public static void SetGlobalFloatArray(string name, float[] values) { _globals[PropertyToID(name)] = values; }
        public static void SetGlobalFloatArray(int nameID, float[] values) { _globals[nameID] = values; }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { _globals[PropertyToID(name)] = values; }
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) { _globals[nameID] = values; }
        public static void SetGlobalVectorArray(string name, List<Vector4> values) { _globals[PropertyToID(name)] = values.ToArray(); }
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) { _globals[nameID] = values.ToArray(); }
        public static void EnableKeyword(string keyword) { _globalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { _globalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return _globalKeywords.Contains(keyword); }
    }
}
