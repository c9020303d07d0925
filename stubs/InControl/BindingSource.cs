// Stand-in for InControl.BindingSource: one input an action is bound to; two bindings are equal when they read the same input.
using System;

namespace InControl
{
    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }

        public abstract BindingSourceType BindingSourceType { get; }

        // The value now, or in the frame before when previous is set.
        internal abstract float GetValue(InputDevice device, bool previous);

        // A short text that Load turns back into the binding: K:Space+LeftShift, D:Action1, M:LeftButton.
        internal abstract string Save();

        internal static BindingSource Load(string text)
        {
            if (text == null || text.Length < 3 || text[1] != ':') return null;
            string id = text.Substring(2);
            switch (text[0])
            {
                case 'K':
                    var keys = new System.Collections.Generic.List<Key>();
                    foreach (string k in id.Split('+')) if (Enum.TryParse(k, out Key key)) keys.Add(key); else return null;
                    return new KeyBindingSource(keys.ToArray());
                case 'D': return Enum.TryParse(id, out InputControlType control) ? new DeviceBindingSource(control) : null;
                case 'M': return Enum.TryParse(id, out Mouse mouse) ? new MouseBindingSource(mouse) : null;
            }
            return null;
        }

        public bool Equals(BindingSource other) { return other != null && Save() == other.Save(); }

        public override bool Equals(object obj) { return Equals(obj as BindingSource); }

        public override int GetHashCode() { return Save().GetHashCode(); }

        public override string ToString() { return Name; }
    }
}
