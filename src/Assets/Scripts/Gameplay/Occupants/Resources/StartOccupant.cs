/*
 * Serializable start placement of an occupant setting at a grid position.
 */
using System;
using Assets.Scripts.Gameplay.Map.Domain;
using Assets.Scripts.Services.SaveLoad;

namespace Assets.Scripts.Gameplay.Occupants.Resources
{
    [Serializable]
    public struct StartOccupant
    {
        public GridPosition Position;
        public OccupantSettings Occupant;
    }
}
