/*
 * Adds a button to finished research buildings that opens the tech tree through
 * UISystem.ShowTechTree.
 */
using UnityEngine;

public class ResearchSection : DetailDisplaySectionOccupant
{
    public ExposedButton OpenResearchButton;
        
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
        
        if (!occupant.HasFunction(BuildingFunction.Research))
        {
            return false;
        }
            
        return true;
    }

    /// <summary>
    /// Reacts only to a press in the current frame and keeps no state of its own.
    /// </summary>
    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (OpenResearchButton.Pressed())
        {
            UISystem.ShowTechTree(world, true);
        }
    }
}
