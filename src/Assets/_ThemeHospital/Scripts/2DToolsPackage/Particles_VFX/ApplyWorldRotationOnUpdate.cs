/*
 * Each frame, once a world exists, sets this object's rotation to the camera's current rotation.
 */
using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class ApplyWorldRotationOnUpdate : MonoBehaviour
    {
        public void Update()
        {
            World world = Game.Data.World;
            if (world == null)
            {
                return;
            }
            transform.rotation = world.CameraMovement.CurrentRotation;
        }
    }
}
