// Stand-in for UnityEngine.ParticleSystem (Unity engine): draws nothing; runs its duration on the game clock and keeps the particles emitted.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Created on first use, so that a copy of a prefab does not share it.
        private List<Particle> _particles;
        private float? _startTime;
        private bool _stopped;
        private float _stopTime;

        internal float _duration = 5f;
        internal int _maxParticles = 1000;
        internal float _startLifetime = 5f;
        internal MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        /// <summary>
        /// The emission flag is only stored: the stub never emits on its own, so only Emit adds
        /// particles, whereas Unity's emission module spawns particles over time while it is
        /// enabled.
        /// </summary>
        internal bool _emissionEnabled = true;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        // Seconds since the system started (on first use: it plays on awake), up to its duration.
        public float time
        {
            get
            {
                _startTime ??= Time.time;
                return Math.Min(_duration, (_stopped ? _stopTime : Time.time) - _startTime.Value);
            }
        }

        public void Emit(int count)
        {
            _particles ??= new List<Particle>();
            for (int i = 0; i < count && _particles.Count < _maxParticles; i++)
            {
                // Each particle stays at the system's position for its start lifetime, with no
                // speed or simulation, whereas Unity gives particles a start speed and moves them.
                _particles.Add(new Particle
                {
                    position = transform.position,
                    startLifetime = _startLifetime,
                    remainingLifetime = _startLifetime,
                    _birthTime = Time.time
                });
            }
        }

        // Copies the living particles into the array and returns how many there are.
        public int GetParticles(Particle[] particles)
        {
            float now = Time.time;
            _particles ??= new List<Particle>();
            _particles.RemoveAll(p => now - p._birthTime >= p.startLifetime);
            int count = Math.Min(particles.Length, _particles.Count);
            for (int i = 0; i < count; i++)
            {
                Particle particle = _particles[i];
                particle.remainingLifetime = particle.startLifetime - (now - particle._birthTime);
                particles[i] = particle;
            }
            return count;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles = new List<Particle>();
            for (int i = 0; i < size; i++)
            {
                _particles.Add(particles[i]);
            }
        }

        public void Stop()
        {
            if (!_stopped)
            {
                _startTime ??= Time.time;
                _stopped = true;
                _stopTime = Time.time;
            }
        }

        public struct Particle
        {
            internal float _birthTime;

            public Vector3 position { get; set; }

            public float remainingLifetime { get; set; }

            public float startLifetime { get; set; }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
            }

            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            /// <summary>
            /// The duration and maxParticles properties are read-only here, whereas Unity's
            /// MainModule lets both be set.
            /// </summary>
            public float duration => _system._duration;

            public int maxParticles => _system._maxParticles;

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool enabled
            {
                get => _system._emissionEnabled;
                set => _system._emissionEnabled = value;
            }
        }
    }
}
