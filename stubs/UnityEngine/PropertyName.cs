// Stand-in for UnityEngine.PropertyName: a name used as a key (exposed references).
namespace UnityEngine
{
    public struct PropertyName : System.IEquatable<PropertyName>
    {
        readonly string _name;

        public PropertyName(string name) { _name = name ?? string.Empty; }

        public static implicit operator PropertyName(string name) { return new PropertyName(name); }

        public static bool IsNullOrEmpty(PropertyName prop) { return string.IsNullOrEmpty(prop._name); }

        public bool Equals(PropertyName other) { return (_name ?? string.Empty) == (other._name ?? string.Empty); }

        public override bool Equals(object obj) { return obj is PropertyName other && Equals(other); }

        public override int GetHashCode() { return (_name ?? string.Empty).GetHashCode(); }

        public static bool operator ==(PropertyName a, PropertyName b) { return a.Equals(b); }

        public static bool operator !=(PropertyName a, PropertyName b) { return !a.Equals(b); }

        public override string ToString() { return _name ?? string.Empty; }
    }
}
