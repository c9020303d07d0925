// Stand-in for UnityEngine.Playables.IPlayable: anything that wraps a playable handle.
namespace UnityEngine.Playables
{
    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }
}
