// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine): mixes nothing; keeps its snapshots.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[0];

        // The snapshot last transitioned to.
        public AudioMixerSnapshot CurrentSnapshot { get; internal set; }

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            foreach (AudioMixerSnapshot snapshot in snapshots)
            {
                if (snapshot != null && snapshot.name == name)
                {
                    snapshot.audioMixer = this;
                    return snapshot;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores nothing and returns true; Unity returns false for an unexposed parameter name.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            return true;
        }
    }
}
