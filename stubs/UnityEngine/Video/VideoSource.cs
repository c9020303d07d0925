// Stand-in for UnityEngine.Video.VideoSource: where a video player takes its video from.
namespace UnityEngine.Video
{
    public enum VideoSource
    {
        VideoClip,
        Url
    }
}
