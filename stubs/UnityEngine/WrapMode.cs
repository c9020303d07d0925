// Stand-in for UnityEngine.WrapMode: how a clip or curve repeats.
namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        PingPong = 4,
        Default = 0,
        ClampForever = 8,
        Clamp = 1,
        Repeat = 2,
        Hold = 8
    }
}
