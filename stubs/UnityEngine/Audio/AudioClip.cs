// Stand-in for UnityEngine.AudioClip (Unity engine): a sound asset; only its length is read.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
    }
}
