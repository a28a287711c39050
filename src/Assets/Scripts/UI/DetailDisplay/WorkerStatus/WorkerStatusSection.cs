/*
 * Shows what a worker is doing, a set of status icons and a follow-camera toggle. The task text is
 * chosen in priority order: death first, then waiting for a service worker, then idle, then the
 * description of the current subtask. Icons cover homelessness, the two levels of hunger and
 * poison, and unfulfilled needs. The Happy icon appears only when none of these apply. On a
 * gamepad, a status button counts as toggled only while it is selected, and its hover panel
 * follows that toggle.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class WorkerStatusSection : DetailDisplaySectionWorker
{
	public TextMeshProUGUI CurrentTaskText;

	public FlatHoverButton Happy;
	public FlatHoverButton Poisoned;
	public FlatHoverButton BadlyPoisoned;
	public FlatHoverButton Hungry;
	public FlatHoverButton Starving;
	public FlatHoverButton Homeless;
	public FlatHoverButton FoodQuality;
	public FlatHoverButton FoodVariety;
	public FlatHoverButton HousingQuality;
	public ExposedButton FollowWorkerButton;

	private List<FlatHoverButton> _stati = new List<FlatHoverButton>();

	private void InitStates()
	{
		_stati.Add(Happy);
		_stati.Add(Poisoned);
		_stati.Add(BadlyPoisoned);
		_stati.Add(Hungry);
		_stati.Add(Starving);
		_stati.Add(Homeless);
		_stati.Add(HousingQuality);
		_stati.Add(FoodQuality);
		_stati.Add(FoodVariety);
		FollowWorkerButton.interactable = true;
		foreach (var element in _stati)
		{
			element.Init();
		}
	}

	public override void Init(World world, Worker worker)
	{
		// The guard keeps repeated Init calls from adding the status buttons to the list again.
		if (_stati.Count == 0)
		{
			InitStates();
		}

		Enable();
		// UpdateUi runs before base.Init, so the texts and icons are filled in on the first frame.
		UpdateUi(world, worker);
		base.Init(world, worker);

	}

	public override bool ShouldBeVisible(World world, Worker worker)
	{
		return true;
	}
	public override unsafe void UpdateUi(World world, Worker worker)
	{
		// While the section is inactive in the hierarchy, nothing is updated, including the follow
		// button.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		if(worker.IsDead)
		{
			HelperMethods.SetLocalizedString(CurrentTaskText, "MainScene/DetailDisplay/TaskDescriptions/Dead".ToLocalized());
			// The generic death text is replaced for starvation and poison. Any other reason keeps
			// the generic text.
			switch (worker.DeathReason)
			{
				case EWorkerDeathReason.Starved:
					HelperMethods.SetLocalizedString(CurrentTaskText, "MainScene/DetailDisplay/TaskDescriptions/DeadStarved".ToLocalized());
					break;
				case EWorkerDeathReason.Poisoned:
					HelperMethods.SetLocalizedString(CurrentTaskText, "MainScene/DetailDisplay/TaskDescriptions/DeadPoison".ToLocalized());
					break;
			}
		}
		else if (worker.ServiceWorker != WorkerID.None&&WorldUtil.GetWorker(world, worker.ServiceWorker, out _))
		{
			HelperMethods.SetLocalizedString(CurrentTaskText, "MainScene/DetailDisplay/TaskDescriptions/WaitForDoctor".ToLocalized());
		}
		else if (worker.Task == null || worker.IdleTask)
		{
			HelperMethods.SetLocalizedString(CurrentTaskText, "MainScene/TopBar/PopulationDetails/Idle".ToLocalized());
		}
		else
		{
			HelperMethods.SetLocalizedString(CurrentTaskText, worker.Task[worker.SubTaskIndex].GetDescription(world));
		}

		Homeless.gameObject.SetActive(!worker.IsDead & worker.IsHomeless);
		// Hunger 1 shows Hungry and 2 or more shows Starving. Poison uses the same split.
		Hungry.gameObject.SetActive(!worker.IsDead & worker.Hunger == 1);
		Starving.gameObject.SetActive(!worker.IsDead & worker.Hunger >= 2);
		Poisoned.gameObject.SetActive(!worker.IsDead & worker.Poison == 1);
		BadlyPoisoned.gameObject.SetActive(!worker.IsDead & worker.Poison >= 2);

		var dict = WorldUtil.GetCurrentNeedDictionary(world);
		var needTypes = (NeedType[])Enum.GetValues(typeof(NeedType));
		var needsAreFullfilled = true;
		foreach (NeedType needType in needTypes)
		{
			// A need counts as fulfilled when there is no need dictionary or the need has no
			// entry. Only needs with a setting are checked against their threshold.
			var fullfilled = dict == null || !dict.ContainsKey(needType) || WorkerSystem.IsNeedFulfilled(world, worker, needType, dict[needType].ThresholdToFulfill);
			switch (needType)
			{
				case NeedType.FoodQuality:
					FoodQuality.gameObject.SetActive(!worker.IsDead & !fullfilled);
					break;
				case NeedType.FoodVariety:
					FoodVariety.gameObject.SetActive(!worker.IsDead & !fullfilled);
					break;
				case NeedType.HousingQuality:
					// A homeless worker shows the Homeless icon and never the HousingQuality icon.
					HousingQuality.gameObject.SetActive(!worker.IsDead & !worker.IsHomeless & !fullfilled);
					break;
				default:
					break;
			}
			if(!fullfilled)
			{
				needsAreFullfilled = false;
			}
		}
		// Happy requires hunger and poison below 1 and every checked need fulfilled.
		Happy.gameObject.SetActive(!worker.IsDead & worker.Hunger < 1 & worker.Poison <1& needsAreFullfilled);

		var deviceType = UISystem.GetCurrentInputDeviceType();
		if (deviceType == InputDeviceType.Gamepad)
		{
			Navigator.UpdateUI();
			var selected = UnityEngine.EventSystems.EventSystem.current?.currentSelectedGameObject;
			// Each status button is toggled on only while it is the selected object, and forced
			// off if it is disabled.
			foreach (var stat in _stati)
			{
				stat.Button.Toggle(selected == stat.Button.gameObject);
				if (!stat.Button.enabled)
				{
					stat.Button.Toggle(false);
				}
			}
		}

		foreach (var stat in _stati)
		{
			if (deviceType == InputDeviceType.Gamepad)
			{
				// On a gamepad, the hover panel is shown only for the toggled button. With other
				// devices, every button is untoggled.
				stat.HoverObject.SetActive(stat.Button.IsToggled());
			}
			else
			{
				stat.Button.Toggle(false);
			}
		}
		// The toggle reflects whether the camera is currently force-moving to this worker, so the
		// press handling below reads the current follow state.
		FollowWorkerButton.Toggle(world.CameraMovement.ForcedMovingID == (EntityID)worker.ID);

		if(FollowWorkerButton.Pressed())
		{
			// A press starts following when not following, and otherwise clears the forced
			// movement and its target.
			if(!FollowWorkerButton.IsToggled())
			{
				CameraMovementSystem.MoveCameraTowardsOccupantPosition(world, worker.Position, (EntityID)worker.ID);
			}
			else
			{
				world.CameraMovement.IsForcedMoving = false;
				world.CameraMovement.ForcedMovingID = EntityID.None;
			}
		}
	}


}
