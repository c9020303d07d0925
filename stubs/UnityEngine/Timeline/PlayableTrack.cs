// Stand-in for UnityEngine.Timeline.PlayableTrack: a track of script playable clips.
namespace UnityEngine.Timeline
{
    public class PlayableTrack : TrackAsset
    {
    }
}
