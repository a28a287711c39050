/*
 * Adds a button to finished horn towers, and to animal mission givers whose mission is not shown
 * in the strategy view. The button moves the camera to animal mode and opens the animal
 * interaction display on the building's mission category.
 */
using UnityEngine;

public class ShowAnimalButtonSection : DetailDisplaySectionOccupant
{
    public ExposedButton ShowAnimalInteractions;
    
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

        if (occupant.HasFunction(BuildingFunction.HornTower)
            || (occupant.HasFunction(BuildingFunction.AnimalMissionGiver) && !occupant.Settings.Building.Mission.ShowInStrategyView))
        {
            return true;
        }

        return false;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (ShowAnimalInteractions.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Animal);
            // The category comes from the building's mission settings, also when the building is a
            // horn tower.
            Game.SceneReferences.UIRoot.AnimalInteractionDisplay.SelectCategory(world,
                occupant.Settings.Building.Mission.Category);
        }
    }
}
