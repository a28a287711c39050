/*
 * Steers each live particle of SingleSporeParticleSystem from that system's position to this
 * object's position over its lifetime, adding a noise wobble that fades out at landing. LateUpdate
 * reads the particles into a reused buffer, rewrites their positions and writes them back,
 * replacing the positions the system simulated. The wobble offset is the same for every particle
 * in a frame; only its size differs with age.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class PoisonousSporeLanding : MonoBehaviour
    {
        public float WiggleSpeed = 4f;
        public float WiggleSize = 0.2f;
        public float OctaveSize = 3f;
        public float OctaveAmplitude = 0.33f;
        public float OctaveOffsetSpeed = 0.2f;
        /// <summary>
        /// Fade exponent: the wobble scale is 1 - (1 - f)^WiggleFallOff, where f is the
        /// remaining-lifetime fraction. With f = 0.5 and 4 this gives 0.9375, and with f = 0 it
        /// gives 0.
        /// </summary>
        public int WiggleFallOff = 4;
        public ParticleSystem SingleSporeParticleSystem;


        ParticleSystem.Particle[] _particles;
        float _timer;
        float _offset;

        void OnEnable()
        {
            if (_particles == null)
            {
                // Sized once to maxParticles on first enable; GetParticles fills at most this many
                // entries.
                _particles = new ParticleSystem.Particle[SingleSporeParticleSystem.main.maxParticles];
            }
        }

        void LateUpdate()
        {
            // timer
            _timer += Time.deltaTime * WiggleSpeed;
            _offset += Time.deltaTime * OctaveOffsetSpeed;
            // retrieve the particles
            int aliveParticles = SingleSporeParticleSystem.GetParticles(_particles);

            // f = remaining / start lifetime runs from 1 at birth to 0 at death, so Lerp puts a
            // new particle at the system's position and a dying one at this object's position.
            for (int i = 0; i < aliveParticles; i++)
            {
                // get the time fraction of the particle lifetime
                float lifetimeFraction = _particles[i].remainingLifetime / _particles[i].startLifetime;

                // Each axis reads Perlin noise on its own row, shifted by 0.5 to centre on zero,
                // plus a faster octave drifting with _offset and scaled by OctaveAmplitude.
                Vector3 basewiggle1 = Vector3.right * (Mathf.PerlinNoise(_timer, 0f) - 0.5f + (Mathf.PerlinNoise((_timer + _offset) * OctaveSize, 500f) - 0.5f) * OctaveAmplitude);
                Vector3 basewiggle2 = Vector3.forward * (Mathf.PerlinNoise(_timer, 1000f) - 0.5f + (Mathf.PerlinNoise((_timer + _offset) * OctaveSize, 1500f) - 0.5f) * OctaveAmplitude);
                // The vertical term is cut to a fifth of the horizontal ones.
                Vector3 basewiggle3 = 0.2f * Vector3.up * (Mathf.PerlinNoise(_timer, 2000f) - 0.5f + (Mathf.PerlinNoise((_timer + _offset) * OctaveSize, 2500f) - 0.5f) * OctaveAmplitude);

                // stacking them
                Vector3 wigglePosition = (basewiggle1 + basewiggle2 + basewiggle3) * WiggleSize * (1 - Mathf.Pow(1 - lifetimeFraction, WiggleFallOff));

                // particle position
                _particles[i].position = Vector3.Lerp(transform.position, SingleSporeParticleSystem.transform.position, lifetimeFraction) + wigglePosition;
            }

            // update the particles
            SingleSporeParticleSystem.SetParticles(_particles, aliveParticles);
        }
    }
}
