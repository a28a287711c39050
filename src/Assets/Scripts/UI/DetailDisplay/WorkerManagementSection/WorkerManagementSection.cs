/*
 * Lets the player choose a WorkerJobType focus for complete buildings that have the
 * WorkerManagement function. Init fills the chooser with every enum value and preselects the
 * occupant's current type. While the chooser is active in the hierarchy, UpdateUi passes the
 * selected value to the occupant on every update.
 */
using I2.Loc;
using System;
using System.Linq;
using UnityEngine;

public class WorkerManagementSection : DetailDisplaySectionOccupant
{
	public ValueChooser JobTypeChooser;

	public override unsafe void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		JobTypeChooser.Init<WorkerJobType>("MainScene/DetailDisplay/WorkerManagement/Focus".ToLocalized(), Enum.GetValues(typeof(WorkerJobType)).OfType<WorkerJobType>().ToList());
		JobTypeChooser.SetSelectedValue(occupant.Cold->WorkerJobType);
		JobTypeChooser.gameObject.SetActive(true);
	}

	/// <summary>
	/// Navigation is offered only while the chooser is active.
	/// </summary>
	public override bool UseNavigator()
	{
		return JobTypeChooser.IsActive();
	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		if(JobTypeChooser.gameObject.activeInHierarchy)
		{

			JobTypeChooser.UpdateUi();
			// The pattern match skips the call when the chooser returns null or a value that is
			// not a WorkerJobType.
			if (JobTypeChooser.GetSelectedValue() is WorkerJobType chosenType)
			{
				occupant.SwitchWorkerJobType(world, chosenType);
			}
		}
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
		{
			if (occupant.HasFunction(BuildingFunction.WorkerManagement))
			{
				return true;
			}
		}
		return false;
	}
}
