// Stand-in for UnityEngine.AudioSource (Unity engine): plays nothing, keeps its settings and whether it plays.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public bool loop;
        public float pitch = 1f;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float minDistance = 1f;
        public float maxDistance = 500f;

        private Dictionary<AudioSourceCurveType, AnimationCurve> _curves;
        private bool _playing;
        private float _startTime;

        // Seconds played, advancing in real time at the pitch; a clip that does not loop ends after its length.
        public float time => _playing ? (Time.unscaledTime - _startTime) * System.Math.Abs(pitch) : 0f;

        public bool isPlaying => _playing && clip != null && (loop || time < clip.length);

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            _curves ??= new Dictionary<AudioSourceCurveType, AnimationCurve>();
            _curves[type] = curve;
        }

        public void Play()
        {
            _playing = true;
            _startTime = Time.unscaledTime;
        }

        public void Stop()
        {
            _playing = false;
        }
    }
}
