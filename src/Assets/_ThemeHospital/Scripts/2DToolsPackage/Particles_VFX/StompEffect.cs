using UnityEngine;

namespace Assets.Scripts.ParticleEffects
{
    public class StompEffect : MonoBehaviour
    {
        public float SpeedMultiplicator = 2.5f;
        private ParticleSystem _particleSystem;

        // Start is called before the first frame update
        private void Start()
        {
            _particleSystem = GetComponent<ParticleSystem>();
            // Fixed local yaw of 240 degrees, set once. Later movement follows this forward
            // direction.
            transform.localEulerAngles = new Vector3(0, 240, 0);
        }

        // Update is called once per frame
        private void Update()
        {
            if (Game.Data.World != null)
            {
                //move with animal
                transform.position += transform.forward * Time.deltaTime * SpeedMultiplicator * Game.Data.World.Animal.Stats[(int)AnimalSystem.Speed];
            }

            // destroy when particle system is done
            if (_particleSystem.time >= _particleSystem.main.duration)
            {
                // Destroys the object once the elapsed time reaches the configured duration.
                Destroy(gameObject);
            }
        }
    }
}
