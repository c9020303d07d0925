// Stand-in for UnityEngine.TextAsset: a text or binary file among the player's assets.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset() : this(string.Empty) { }

        public TextAsset(string text) { _bytes = Encoding.UTF8.GetBytes(text ?? string.Empty); }

        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text { get { return Encoding.UTF8.GetString(_bytes); } }

        public byte[] bytes { get { return _bytes; } }

        public override string ToString() { return text; }
    }
}
