// Stand-in for UnityEngine.RuntimePlatform.
namespace UnityEngine
{
    /// <summary>
    /// Lists fewer platforms than Unity.
    /// </summary>
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        Android = 11,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32
    }
}
