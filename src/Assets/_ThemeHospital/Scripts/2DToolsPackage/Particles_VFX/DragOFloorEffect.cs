/*
 * Drives two particle systems, smoke and debris. Each frame it tints the smoke's start colour with
 * the current biome's stomp colour. ToggleParticleSystems and TurnEmissionOff switch the emission
 * of both systems.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class DragOnFloorEffect : MonoBehaviour
    {
        public ParticleSystem ParticleSystemSmoke;
        public ParticleSystem ParticleSystemDebris;
        private ParticleSystem.MainModule _main;

        // Start is called before the first frame update
        private void Start()
        {
            // The main module struct is a handle onto the system, so later writes through this
            // cached copy still reach it.
            _main = ParticleSystemSmoke.main;
        }

        // Update is called once per frame
        private void Update()
        {
            if (Game.Data.World != null)
            {
                _main.startColor = BiomeSystem.GetCurrentBiome(Game.Data.World).BiomeTile.StompParticleColor;
            }
        }

        public void ToggleParticleSystems()
        {
            ParticleSystem.EmissionModule em = ParticleSystemSmoke.emission;
            // Each system flips on its own, so two systems in different states stay opposite.
            em.enabled = !em.enabled;
            em = ParticleSystemDebris.emission;
            em.enabled = !em.enabled;
        }

        public void TurnEmissionOff()
        {
            ParticleSystem.EmissionModule em = ParticleSystemSmoke.emission;
            em.enabled = false;
            em = ParticleSystemDebris.emission;
            em.enabled = false;
        }
    }
}
