// Stand-in for UnityEngine.Video.VideoClip (Unity engine): a video asset; only its length and frame rate matter here.
namespace UnityEngine.Video
{
    public sealed class VideoClip : Object
    {
        // Seconds.
        public double length;
        public double frameRate = 30;
    }
}
