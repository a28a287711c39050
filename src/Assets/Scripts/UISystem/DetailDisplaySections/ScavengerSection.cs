/*
 * Gives finished scavenging buildings a world map button. Once a scavenging mission has finished
 * and its outcome has a decision, it also shows a button that opens the decision panel for that
 * building's global event.
 */
using System.Linq;
using UnityEngine;
using Assets.Scripts.Settings;

/// <summary>
/// Controls the scavengers map interactions
/// </summary>
public class ScavengerSection : DetailDisplaySectionOccupant
{
    public ExposedButton ShowWorldMap;
    public ExposedButton OpenDecisonButton;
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
                
        if (!occupant.HasFunction(BuildingFunction.Scavenging))
        {
            return false;
        }

        return true;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        if (occupant.Cold->Work.Type == WorkType.Scavenging)
        {
            // The mission is looked up by the ScavengingMissionId in cold data, and only while the
            // building's work is scavenging.
            var mission = Game.Settings.ScavengingMissions[occupant.Cold->ScavengingMissionId];
            OpenDecisonButton.SetActive(mission.Outcome.Decision.Enabled && occupant.Cold->Work.Finished);

            if (OpenDecisonButton.Pressed())
            {
                // Takes the first active event tied to this building's ID; if none is found, the
                // press is ignored. Other windows are closed before the panel opens.
                var ev = world.GlobalEvents.ActiveEvents.FirstOrDefault(c => c.ScavengingBuildingId == occupant.ID.ID);
                
                if (ev != null)
                {
                    UISystem.CloseAllOtherWindows(null, world);
                    UISystem.ShowDecisionPanel(world, ev);
                }
            }
        }
        else
        {
            OpenDecisonButton.SetActive(false);
        }
        
        if (ShowWorldMap.Pressed())
        {
            CameraMovementSystem.TransitionTo(world, CameraMode.Overview);
        }
    }
}
