/*
 * Serializable switch for spawning configured game objects in a biome, with an option to hide the
 * biome's own objects.
 */
using System;
using Assets.Scripts.Gameplay.Occupants.Resources;

namespace Assets.Scripts.Gameplay.Systems.Battle
{
    [Serializable]
    public struct SpawnGameObjectsInBiome
    {
        public bool Enabled;
        public bool HideBiomeObjects;
        public GameObjectSpawnSettings[] SpawnSettings;
    }
}
