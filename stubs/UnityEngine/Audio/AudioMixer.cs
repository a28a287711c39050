// Stand-in for UnityEngine.Audio.AudioMixer (Unity engine): mixes nothing; keeps its exposed values and snapshots.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[0];

        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();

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

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return _values.TryGetValue(name, out value);
        }
    }
}
