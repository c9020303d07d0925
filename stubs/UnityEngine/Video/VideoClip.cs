// Stand-in for UnityEngine.Video.VideoClip: a video asset, known by its path and length; holds no frames.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        public string originalPath { get; set; }
        public double length { get; set; }
        public double frameRate { get; set; } = 30.0;
        public ulong frameCount { get { return (ulong)(length * frameRate); } }
    }
}
