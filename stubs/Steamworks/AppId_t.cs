// Stand-in for Steamworks.AppId_t: a Steam app id.
namespace Steamworks
{
    /// <summary>
    /// Steamworks.NET's AppId_t also has an Invalid constant, a cast back to uint and CompareTo;
    /// this one has none of them.
    /// </summary>
    public struct AppId_t : System.IEquatable<AppId_t>
    {
        public uint m_AppId;

        public AppId_t(uint value) { m_AppId = value; }

        public bool Equals(AppId_t other) { return m_AppId == other.m_AppId; }
        public override bool Equals(object obj) { return obj is AppId_t other && Equals(other); }
        public override int GetHashCode() { return m_AppId.GetHashCode(); }
        public override string ToString() { return m_AppId.ToString(); }
        public static bool operator ==(AppId_t a, AppId_t b) { return a.m_AppId == b.m_AppId; }
        public static bool operator !=(AppId_t a, AppId_t b) { return a.m_AppId != b.m_AppId; }
        public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
    }
}
