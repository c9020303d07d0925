// Stand-in for UnityEngine.Playables.DirectorUpdateMode: which clock advances a director.
namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        DSPClock,
        GameTime,
        UnscaledGameTime,
        Manual
    }
}
