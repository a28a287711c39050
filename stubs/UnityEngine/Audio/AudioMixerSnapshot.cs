// Stand-in for UnityEngine.Audio.AudioMixerSnapshot (Unity engine): a named mixer state; transitioning records it on its mixer.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer;

        public void TransitionTo(float timeToReach)
        {
            if (audioMixer != null)
            {
                audioMixer.CurrentSnapshot = this;
            }
        }
    }
}
