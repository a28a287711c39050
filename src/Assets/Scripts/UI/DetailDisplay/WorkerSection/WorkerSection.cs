/*
 * For complete buildings that allow workers, this shows one icon per worker slot up to the
 * maximum. Plus and minus buttons change the target worker count. A focus button moves the camera
 * to each assigned worker in turn. Init destroys the old icons, creates new ones and resets the
 * focus index. UpdateUi sets button availability, handles presses and refreshes every icon with
 * its slot's worker, its target and filled flags, and the building's disabled flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class WorkerSection : DetailDisplaySectionOccupant
{
	public Transform WorkerIconContainer;
	public WorkerIcon WorkerIconPrefab;
	public ExposedButton PlusButton;
	public ExposedButton MinusButton;
	public ExposedButton FocusWorkerButton;
	public GameObject FullStaffRequiredWarning;

	private List<WorkerIcon> _workerIcons = new List<WorkerIcon>();
	private int _focusWorkedIndex;

	public override void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		var min = occupant.Settings.Building.MinWorkerCount;
		var max = occupant.Settings.Building.MaxWorkerCount;

		// Without the includeInactive argument, only active icons are found and destroyed.
		foreach (var icon in WorkerIconContainer.GetComponentsInChildren<WorkerIcon>())
		{
			Destroy(icon.gameObject);
		}

		_workerIcons = new List<WorkerIcon>();
		for (int workerCount = 0; workerCount < max; workerCount++)
		{
			var workerIcon = Instantiate(WorkerIconPrefab, WorkerIconContainer);
			workerIcon.Init();
			_workerIcons.Add(workerIcon);
		}

		// The warning is shown when the minimum is at least the maximum, so the building needs
		// full staff.
		FullStaffRequiredWarning.SetActive(min >= max);
		_focusWorkedIndex = 0;
	}

    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete)
        {
            if (occupant.Settings.Building.MaxWorkerCount>0)
            {
				return true;
            }
        }
		return false;
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
	{
		var workerMax = occupant.Settings.Building.MaxWorkerCount;
		var workerMin = occupant.Settings.Building.MinWorkerCount;
		PlusButton.interactable = occupant.TargetWorkerCount < workerMax;
		MinusButton.interactable = occupant.TargetWorkerCount > workerMin;

		// On a gamepad, presses count only while the Navigator is enabled. With other input
		// devices they always count.
		var canUseNavigator = UISystem.GetCurrentInputDeviceType() != InputDeviceType.Gamepad || Navigator.enabled;
		if (PlusButton.Pressed()&&canUseNavigator)
		{
			// Capped at the maximum. For example, 3 with a maximum of 3 stays 3.
			occupant.TargetWorkerCount = (byte)Mathf.Min((occupant.TargetWorkerCount + 1), workerMax);
		}
		if (MinusButton.Pressed()&&canUseNavigator)
		{
			// The floor here is 0, not the minimum; the button is only interactable while the
			// target is above the minimum.
			occupant.TargetWorkerCount = (byte)Mathf.Max((occupant.TargetWorkerCount - 1), 0);
		}

		if(FocusWorkerButton.Pressed()&&canUseNavigator)
		{
			if(occupant.WorkerCount>0)
			{
				if(WorldUtil.GetWorker(world, occupant.Workers[_focusWorkedIndex], out var worker))
				{
					CameraMovementSystem.MoveCameraTowardsOccupantPosition(world, worker.Position, (EntityID)worker.ID);
				}
				// The index wraps around the current worker count: with 3 workers it runs 0, 1, 2,
				// 0.
				_focusWorkedIndex = (_focusWorkedIndex + 1) % occupant.WorkerCount;

			}
		}

		for (int workerIndex = 0; workerIndex < _workerIcons.Count; workerIndex++)
		{
			Worker worker = null;
			// The count check comes first, so slots beyond the assigned workers never index
			// Workers and get a null worker.
			if (occupant.WorkerCount> workerIndex&&WorldUtil.GetWorker(world, occupant.Workers[workerIndex], out var currentWorker))
			{
				worker = currentWorker;
			}

			_workerIcons[workerIndex].UpdateUi(world, worker, occupant.TargetWorkerCount > workerIndex, occupant.WorkerCount > workerIndex, occupant.Disabled);
		}
	}
}
