/*
 * Lets the player choose which plant a finished plantation building grows. Init fills the seed
 * chooser from the building's plant settings, skipping seeds whose research is still locked, and
 * preselects the seed stored in the occupant's cold data. Each frame, UpdateUi compares the
 * chooser's selection with that stored index. When they differ, it switches the seed through
 * FieldOccupantSystem and rebuilds the temperature display. The seed cost box is shown only for
 * plants that need a seed resource.
 */
using System.Collections.Generic;
using I2.Loc;
using Unity.Mathematics;
using UnityEngine;

public class PlantationSection : DetailDisplaySectionOccupant
{
    public ValueChooser SeedChooser;
    public GameObject SeedDisplay;
    public ResourceBox SeedResourceBox;
    public PlantTemperatureDisplay TemperatureDisplay;
    /// <summary>
    /// Set in Init and returned by UseNavigator; nothing in this class sets it back to false.
    /// </summary>
    private bool visible;

    public override unsafe void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);

        // Entries keep their index into PlantSettings, while activeSeedIndex counts positions in
        // this filtered list. For example, with seeds 0, 1 and 2, seed 1 locked and stored index
        // 2, the list holds 0 and 2 and activeSeedIndex becomes 1.
        var seeds = new List<SeedInfo>();
        int activeSeedIndex = -1;
        int counter = 0;

        for (int i = 0; i < occupant.Settings.Building.Plantation.PlantSettings.Length; i++)
        {
            var item = occupant.Settings.Building.Plantation.PlantSettings[i];
            if (item.NeedsResearch && !world.Research.IsUnlocked(item.RequiredResearch))
            {
                continue;
            }
            // The settings index is narrowed to a byte, the same type compared with
            // Plantation_SeedIndex, so only indices up to 255 stay intact.
            SeedInfo info = new(occupant.Settings.Building.Plantation.PlantSettings[i].Occupant.Name.ToString(), (byte)i);
            seeds.Add(info);
            if (occupant.Cold->Plantation_SeedIndex == info.SeedIndex)
            {
                activeSeedIndex = counter;
            }
            counter++;
        }

        SeedChooser.Init("MainScene/DetailDisplay/Plantation/Plant", seeds);
        SeedChooser.SetSelectedIndex(activeSeedIndex);

        visible = true;
        SeedChooser.gameObject.SetActive(visible);

        // Maps the chooser position back to a PlantSettings index so the temperature display
        // starts on the plant currently stored for the building.
        var seed = occupant.Settings.Building.Plantation.PlantSettings[seeds[activeSeedIndex].SeedIndex].Occupant;

        TemperatureDisplay.Init(world, seed);
    }

    public override bool UseNavigator()
    {
        return visible;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        if (!SeedChooser.gameObject.activeInHierarchy)
        {
            return;
        }
        
        SeedChooser.UpdateUi();

        if (SeedChooser.GetSelectedValue() is SeedInfo info)
        {
            var item = occupant.Settings.Building.Plantation.PlantSettings[info.SeedIndex];
            var settings = item.Occupant;
            // The seed is switched only when the selection differs from the stored one, so an
            // unchanged chooser never reapplies it. The temperature display is re-initialised for
            // the new plant before it is updated.
            if (occupant.Cold->Plantation_SeedIndex != info.SeedIndex)
            {
                FieldOccupantSystem.SwitchSeed(world, occupant, info.SeedIndex);
                TemperatureDisplay.Init(world, settings);
            }
            TemperatureDisplay.UpdateUi(world, settings);

            if (item.RequireSeedResource)
            {
                SeedDisplay.SetActive(true);
                SeedResourceBox.InitCustomAmount(world, item.Seed.Resource.ResourceID, item.Seed.Amount);
            }
            else
            {
                SeedDisplay.SetActive(false);
            }
        }
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type != OccupantType.Building)
        {
            return false;
        }

        if (occupant.State != FieldOccupantState.Complete)
        {
            return false;
        }

        if (!occupant.HasFunction(BuildingFunction.Plantation))
        {
            return false;
        }

        return true;
    }

    private class SeedInfo
    {
        public byte SeedIndex;
        public string SeedName;

        public SeedInfo(string name, byte seed)
        {
            SeedIndex = seed;
            SeedName = name;
        }

        public override string ToString()
        {
            return SeedName;
        }
    }
}
