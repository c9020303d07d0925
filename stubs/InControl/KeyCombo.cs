// Stand-in for InControl.KeyCombo: the keys that must all be held for a key binding.
using System.Collections.Generic;

namespace InControl
{
    public struct KeyCombo
    {
        readonly Key[] _includes;

        public KeyCombo(params Key[] keys)
        {
            _includes = keys ?? new Key[0];
        }

        public int IncludeCount { get { return _includes == null ? 0 : _includes.Length; } }

        public Key GetInclude(int index) { return _includes[index]; }

        public Key Get(int index) { return GetInclude(index); }

        internal bool IsPressed(bool previous)
        {
            if (IncludeCount == 0) return false;
            foreach (Key key in _includes) if (!KeyInfo.Of(key).IsPressed(previous)) return false;
            return true;
        }

        public override string ToString()
        {
            var names = new List<string>();
            for (int i = 0; i < IncludeCount; i++) names.Add(KeyInfo.Of(_includes[i]).Name);
            return string.Join(" + ", names);
        }

        internal string Save()
        {
            var ids = new List<string>();
            for (int i = 0; i < IncludeCount; i++) ids.Add(_includes[i].ToString());
            return string.Join("+", ids);
        }
    }
}
