/*
 * Settings for a plant used as a mining spot: the resource, its total amount, the positions to
 * mine from and the animation. Validate requires a resource and an amount of at least 1.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[System.Serializable]
public struct PlantMiningSettings
{
    public ResourceSetting MiningResource;
    public int TotalAmount;

    public Vector2[] MiningPositions;
    public AnimationType MiningAnimationType;

    public bool Validate(OccupantSettings occupantSettings, ref string message)
    {
        if (MiningResource == null)
        {
            message = "Mining->Must have minable resource";
            return false;
        }

        if (TotalAmount <= 0)
        {
            message = "Mining->Initial amount must be larger than 0";
            return false;
        }

        return true;
    }
}
