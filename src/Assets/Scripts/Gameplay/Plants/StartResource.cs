/*
 * Serializable start placement: a resource setting and an integer amount at a grid position.
 */
using System;
using Assets.Scripts.Gameplay.Map.Domain;
using Assets.Scripts.Services.SaveLoad;
using Assets.Scripts.Settings;

namespace Assets.Scripts.Gameplay.Plants
{
    [Serializable]
    public struct StartResource
    {
        public GridPosition Position;
        public ResourceSetting Resource;
        public int Amount;
    }
}
