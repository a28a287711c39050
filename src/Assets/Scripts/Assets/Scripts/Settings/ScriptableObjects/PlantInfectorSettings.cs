/*
 * Settings for a plant that infects others: an infection radius and time range. Validate only
 * requires the radius to be at least 1.
 */
using UnityEngine;

[System.Serializable]
public struct PlantInfectorSettings
{
    public int InfectionRadius;
    public Range InfectionTime;

    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (InfectionRadius <= 0)
        {
            message = "Infection Radius must be larger than 0";
            return false;
        }
        return true;
    }
}
