/*
 * Tracks worker and amenity productivity and the village's bed count. Only the two productivity
 * values are saved; TotalHousing is recomputed from completed housing buildings through Int or
 * CalculateTotalHousing. The derived values clamp the sum only from below. With worker 0.3 and
 * amenities -0.5, TrueProductivity is 0, and if MinimumProductivity is 0.1, EffectiveProductivity
 * is 0.1.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class Productivity
{
    // The worker productivity
    public float WorkerProductivity;
    // The productivity from amenities
    public float AmenitiesProductivity;
    public int TotalHousing;

    // The effective productivity is clamped to the minimum productivity from the upkeep settings
    public float EffectiveProductivity => Mathf.Clamp(this.WorkerProductivity + this.AmenitiesProductivity, Game.Settings.UpkeepSettings.MinimumProductivity, float.MaxValue);
    // The true productivity is the actual value
    public float TrueProductivity => Mathf.Clamp(this.WorkerProductivity + this.AmenitiesProductivity, 0, float.MaxValue);

    public void Int(World world)
    {
        CalculateTotalHousing(world);
    }
    
    public void CalculateTotalHousing(World world, int bedsInChange = 0)
    {
        var housingBuildings = FieldOccupantSystem.GetBuildings(
            world, 
            o => o.HasFunction(BuildingFunction.Housing)
        );
        // Only completed housing buildings count, plus bedsInChange. Two complete 4-bed houses,
        // one unfinished house and bedsInChange 2 give 10.
        TotalHousing = bedsInChange + housingBuildings
            .Where(o => o.State == FieldOccupantState.Complete)
            .Sum(o => o.Settings.Building.Housing.NoOfBeds);
    }

    public void Save(BinaryWriter writer)
    {
        writer.Write(WorkerProductivity);
        writer.Write(AmenitiesProductivity);
    }

    public void Load(BinaryReader reader, uint version)
    {
        WorkerProductivity = reader.ReadSingle();
        AmenitiesProductivity = reader.ReadSingle();
    }
}
