// Stand-in for UnityEngine.Video.VideoPlayer (Unity engine): shows nothing; once played, its frame runs on unscaled game time to the clip's last frame.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        private VideoClip _clip;
        private bool _playing;
        private float _startTime;

        public event ErrorEventHandler errorReceived;

        public VideoClip clip
        {
            get => _clip;
            set
            {
                _clip = value;
                isPrepared = false;
                _playing = false;
            }
        }

        public bool isPrepared { get; private set; }

        public bool isPlaying => _playing && frame < (long)frameCount - 1;

        public ulong frameCount => _clip == null ? 0 : (ulong)System.Math.Max(1, (long)System.Math.Round(_clip.length * _clip.frameRate));

        // -1 before playing; then the frame shown, held at the last one when the clip has ended.
        public long frame
        {
            get
            {
                if (!_playing)
                {
                    return -1;
                }
                long played = (long)((Time.unscaledTime - _startTime) * _clip.frameRate);
                return System.Math.Min(played, (long)frameCount - 1);
            }
        }

        public void SetDirectAudioVolume(ushort trackIndex, float volume)
        {
        }

        // Without a clip there is nothing to prepare: the player reports an error.
        public void Prepare()
        {
            if (_clip == null)
            {
                errorReceived?.Invoke(this, "No video clip to prepare.");
                return;
            }
            isPrepared = true;
        }

        public void Play()
        {
            Prepare();
            if (!isPrepared)
            {
                return;
            }
            _playing = true;
            _startTime = Time.unscaledTime;
        }

        public void Stop()
        {
            _playing = false;
        }
    }
}
