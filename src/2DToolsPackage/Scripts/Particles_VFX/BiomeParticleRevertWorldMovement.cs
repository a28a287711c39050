/*
 * Each frame, once a world exists, copies the parent's local position and rotation onto this
 * object's world position and rotation.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class BiomeParticleRevertWorldMovement : MonoBehaviour
    {
        public void Update()
        {
            World world = Game.Data.World;
            if (world == null)
            {
                return;
            }
            transform.position = transform.parent.localPosition;
            transform.rotation = transform.parent.localRotation;
        }
    }
}
