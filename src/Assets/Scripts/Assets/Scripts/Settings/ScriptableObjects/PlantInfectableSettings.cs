/*
 * Settings for a plant that can become infected: susceptibility, the plant occupants it may turn
 * into, and an optional particle effect. Validate checks them and reports the first problem.
 */
using System.Linq;
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public struct PlantInfectableSettings
{
    [Required]
    public float Susceptibility;
    [Required]
    public OccupantSettings[] InfectionOccupants;

    public bool PlayParticleEffect;
    public GameObject EffectPrefab;
    public float EffectDuration;

    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        // Zero and negative susceptibility both fail.
        if (Susceptibility <= 0)
        {
            message = "Susceptibility must be higher than 0";
            return false;
        }

        if (InfectionOccupants == null || InfectionOccupants.Length == 0)
        {
            message = "Infection occupant is required";
            return false;
        }

        // Null entries are skipped in the size check, so they reach the loop below and are
        // reported as not being plants.
        if (InfectionOccupants.Any(o => o != null && o.Size != occupantSettings.Size))
        {
            message = "Infectable->InfectionOccupants need to have the same size";
            return false;
        }

        foreach (var occupant in InfectionOccupants)
        {
            if (occupant == null || occupant.Type != OccupantType.Plant)
            {
                message = "Infection occupants must be plants";
                return false;
            }
        }

        return true;
    }
}
