/*
 * Shows the resources held by, or gained from, the selected occupant in a ResourceGrid.
 * ShouldBeVisible decides which buildings, plants and resource stacks qualify. Init fills the
 * grid, in instant mode for collectable plants. UpdateUi refreshes the grid each frame, titles it
 * as an inventory for buildings and as a resource otherwise, and hides the title while the grid is
 * empty.
 */
using I2.Loc;
using UnityEngine;
using Assets.Scripts.Settings;

public class ResourceSection : DetailDisplaySectionOccupant
{
    public TMPro.TextMeshProUGUI Title;
    public ResourceGrid ResourceGrid;

    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);
        bool instant = occupant.HasFunction(PlantFunction.Collectable);
        ResourceGrid.InitFromOccupant(world, occupant, instant);
    }

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        // A building qualifies when it is complete or damaged and has a resource-related function,
        // can use a tool, is disabled storage, or has limited charges.
        if (occupant.Settings.Type == OccupantType.Building)
        {
            if (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Damaged)
            {
                if (occupant.HasFunction(BuildingFunction.Collection) ||
                    occupant.HasFunction(BuildingFunction.Plantation) ||
                    occupant.HasFunction(BuildingFunction.Production) ||
                    occupant.HasFunction(BuildingFunction.Scavenging) ||
                    occupant.HasFunction(BuildingFunction.Gathering) ||
                    occupant.HasFunction(BuildingFunction.Mining) ||
                    occupant.HasFunction(BuildingFunction.AnimalMissionGiver) ||
                    occupant.Settings.Building.CanUseTool() ||
                    (occupant.HasFunction(BuildingFunction.Storage) && occupant.Disabled) ||
                    FieldOccupantUtil.HasLimitedCharges(occupant))
                {
                    return true;
                }
            }
        }
        
        // This check reads the plant settings whatever the occupant type or state, so a mining
        // spot always shows the section.
        if (occupant.Settings.Plant.HasFunction(PlantFunction.MiningSpot))
        {
            return true;
        }

        
        // A plant needs to be complete or being deconstructed, collectable, and list at least one
        // collectable resource.
        if (occupant.Settings.Type == OccupantType.Plant)
        {
            if (occupant.State == FieldOccupantState.Complete ||
                occupant.State == FieldOccupantState.Deconstruction)
            {
                if (occupant.HasFunction(PlantFunction.Collectable))
                {
                    if (occupant.Settings.Plant.Collectable.Resources.Length > 0)
                    {
                        return true;
                    }
                }
            }
        }
        
        if (occupant.Settings.Type == OccupantType.ResourceStack)
        {
            return true;
        }

        return false;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        var title = occupant.Type == OccupantType.Building
            ? LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Inventory")
            : LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Resource");
        HelperMethods.SetLocalizedString(Title, title);

        // The second argument is true only for buildings, and the lambda selects each entry's
        // Input value.
        ResourceGrid.UpdateUi(world, occupant.Type == OccupantType.Building, r => r.Input);
        Title.gameObject.SetActive(!ResourceGrid.IsEmpty());
    }
}
