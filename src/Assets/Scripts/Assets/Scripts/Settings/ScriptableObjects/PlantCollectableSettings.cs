/*
 * Settings for harvesting a plant: random resource amounts, collect duration, an optional particle
 * effect and global event, the animation to play, and the occupants the plant may turn into
 * afterwards. Validate checks the resources and follow-up occupants and reports the first problem.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Settings;

[System.Serializable]
public struct PlantCollectableSettings
{

    public RandomResourceAmount[] Resources;

    public float CollectDuration;

    public bool PlayParticleEffectOnCollect;
    public GameObject EffectPrefab;
    public float EffectDuration;

    public bool TriggerEventOnCollect;
    public GlobalEventSetting Event;

    public AnimationType CollectAnimationType;

    public PlantCollectableNextOccupantSettings[] NextOccupants;

    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        for (int i = 0; i < Resources.Length; i++)
        {
            if (!Resources[i].Valid())
            {
                message = "Collectable->Resources not valid";
                return false;
            }
        }

        for (int i = 0; i < NextOccupants.Length; i++)
        {
            var nextOccupant = NextOccupants[i];

            // Employers are checked only when HasEmployerCondition is on, so nulls in an unused
            // list pass. Because of the order, a follow-up with both a null occupant and a null
            // employer reports the employer first.
            if (nextOccupant.HasEmployerCondition
                && nextOccupant.Employers.Length != 0
                && nextOccupant.Employers.Any(e => e == null))
            {
                message = "Collectable->NextOccupants->Employers can't contain null";
                return false;
            }

            if (nextOccupant.Occupant == null)
            {
                message = "Collectable->NextOccupants->Occupant can't be null";
                return false;
            }

            // Sizes must match exactly, so a 2x2 plant cannot list a 1x1 follow-up.
            if (nextOccupant.Occupant.Size != occupantSettings.Size)
            {
                message = "Collectable->NextOccupant->Occupant must have the same size";
                return false;
            }
        }

        return true;
    }
}
