// Stand-in for UnityEngine.DeviceType: the kind of device the player runs on.
namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }
}
