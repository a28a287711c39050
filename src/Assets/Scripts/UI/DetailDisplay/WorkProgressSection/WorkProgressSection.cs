/*
 * Shows a progress bar for the occupant's current work, except for None, Standby and Production
 * work, and except for research while no research is selected. The percentage comes from the
 * occupant's work, or from the global research state when the work is research. Animal missions
 * use the mission title and show a preparing label at zero. Scavenging missions at full progress
 * can show an awaiting-decision label instead.
 */
using I2.Loc;
using Utilities;
using Assets.Scripts.Settings;

public class WorkProgressSection : DetailDisplaySectionOccupant
{
	public ProgressBar Progress;

	public override unsafe bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		if (occupant.Cold->Work.Type == WorkType.Research && world.Research.CurrentResearch == null)
		{
			return false;
		}
		if (occupant.Cold->Work.Type != WorkType.None && occupant.Cold->Work.Type != WorkType.Standby && occupant.Cold->Work.Type != WorkType.Production)
		{
			return true;
		}
		return false;
	}

	public override unsafe void UpdateUi(World world, FieldOccupant occupant)
	{
		// Truncates the value: 0.456 becomes 45.
		int percentage = (int)(occupant.Cold->Work.Percentage * 100f);
		if (occupant.Cold->Work.Type == WorkType.Research)
		{
			percentage = (int)(world.Research.ResearchPercentage * 100f);
		}

		string title = HelperMethods.ToLocalizedString(occupant.Cold->Work.Type, true);
		if (occupant.Cold->Work.Type == WorkType.AnimalMission)
		{
			AnimalMission mission = Game.Settings.AnimalMissions[(int)occupant.Cold->AnimalMissionId];
			title = mission.Title.ToString();
			// At zero or below, the bar shows the preparing label and the cooldown below is left
			// untouched.
			if (percentage <= 0)
			{
				Progress.UpdateUi(title, 100, percentage, "MainScene/AnimalView/PrepareMission".ToLocalized());
				return;
			}
			// Once a mission shows progress, a delayed cooldown is started at the current world
			// time and its delay and requester are cleared. This changes game state from inside UI
			// code.
			if (world.Animal.AnimalMissionCooldowns[(int)mission.ID].Delayed)
			{
				world.Animal.AnimalMissionCooldowns[(int)mission.ID].StartTime = world.Time.Time;
				world.Animal.AnimalMissionCooldowns[(int)mission.ID].Delayed = false;
				world.Animal.AnimalMissionCooldowns[(int)mission.ID].Requester = FieldOccupantID.None;
			}
		}

		// At 100 or more, a mission whose outcome decision is enabled and postponable shows the
		// awaiting-decision label instead of the plain bar.
		if (occupant.Cold->Work.Type == WorkType.Scavenging && percentage >= 100)
		{
			ScavengingMission scavengingMission = Game.Settings.ScavengingMissions[(int)occupant.Cold->ScavengingMissionId];
			if (scavengingMission.Outcome.Decision.Enabled && scavengingMission.Outcome.Decision.Postponable)
			{
				Progress.UpdateUi(title, 100, percentage, "MainScene/Scavenging/AwaitingDecision".ToLocalized());
				return;
			}
		}

		Progress.UpdateUi(title, 100, percentage);
	}
}
