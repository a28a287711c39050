/*
 * Each frame, maps the camera zoom through the AlphaOverZoom curve and writes the result to the
 * material's _TransparencyMultiplicator property; it does nothing without a Renderer.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class ChangeParticleAlphaWithZoom : MonoBehaviour
    {
        private Renderer _renderer;

        public AnimationCurve AlphaOverZoom;

        public void Awake()
        {
            _renderer = GetComponent<Renderer>();
        }

        private void Update()
        {
            if (_renderer == null)
            {
                return;
            }
            float factor = AlphaOverZoom.Evaluate(Game.Data.World.CameraMovement.Zoom);

            _renderer.material.SetFloat("_TransparencyMultiplicator", factor);
        }
    }
}
