/*
 * Runs a research queue. Each Update turns the worker count of complete, enabled research
 * buildings into a speed, advances the current research, and completes it once its percentage
 * reaches 1. With no current research it starts the head of FutureResearch, or else may show the
 * research popup. Knowledge is paid once, when a research actually starts, and is refunded on
 * cancel only if that payment happened. AddToFutureResearch queues prerequisites ahead of their
 * dependents, and RemoveFromFutureResearch drops queued entries whose prerequisites can no longer
 * be met; all state is shared through world.Research.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ResearchSystem
{
	public static void Update(World world)
	{
		int numberOfResearchWorkers = GetNumberOfResearchWorkers(world);
		// With no workers the speed stays zero and progress, completion, queue handling and the
		// popup are all skipped for this frame.
		if (numberOfResearchWorkers <= 0)
		{
			world.Research.ResearchSpeed = 0f;
			return;
		}
		world.Research.ResearchSpeed = 0f;
		float num = 1f;
		int num2 = 0;
		float defaultResearcherAmountInBuilding = Game.Settings.Research.DefaultResearcherAmountInBuilding;
		// Workers fill buildings of DefaultResearcherAmountInBuilding each, and every further
		// group is scaled by ResearchSpeedDecreasePerBuilding. With a default of 4 and a decrease
		// of 0.5, workers 1–4 add 0.25 each. Worker 5 makes num2 reach 5, so the multiplier halves
		// and workers 5–9 add 0.125 each. Worker 10 halves it again.
		for (int i = 0; (float)i < (float)numberOfResearchWorkers; i++)
		{
			num2++;
			if ((float)num2 > defaultResearcherAmountInBuilding)
			{
				num *= Game.Settings.Research.ResearchSpeedDecreasePerBuilding;
				num2 = 0;
			}
			float num3 = 1f / defaultResearcherAmountInBuilding * num;
			world.Research.ResearchSpeed += num3;
		}
		if (world.Research.CurrentResearch != null)
		{
			if (world.Research.CurrentResearchStarted)
			{
				// Progress accrues only after the knowledge cost was paid; until then
				// TryStartResearch is retried every frame.
				world.Research.CurrentResearchAmount += world.Time.DeltaTime * world.Research.ResearchSpeed;
			}
			else
			{
				TryStartResearch(world);
			}
			if (world.Research.ResearchPercentage >= 1f)
			{
				CompleteResearch(world, world.Research.CurrentResearch);
				return;
			}
		}
		else
		{
			if (world.Research.FutureResearch != null && world.Research.FutureResearch.Count > 0)
			{
				// Returning here keeps the popup check out of the frame in which the queue
				// advances.
				StartResearch(world, world.Research.FutureResearch[0]);
				return;
			}
			if (world.Research.ShouldShowPopup && Game.SceneReferences.UIRoot.ResearchPopup.CanShow() && world.CameraMovement.CameraMode == CameraMode.Strategy)
			{
				bool flag = false;
				FieldOccupant fieldOccupant;
				if (WorldUtil.GetFieldOccupant(world, world.Input.SelectedEntity, out fieldOccupant))
				{
					flag = fieldOccupant.HasFunction(BuildingFunction.Research);
				}
				// The popup waits until nothing has been selected for ResearchPopupWaitTime,
				// unless the selected entity is itself a research building.
				if (world.Input.NothingSelectedTime >= Game.Settings.Research.ResearchPopupWaitTime || flag)
				{
					// Shows only if at least one research is ready and affordable with the current
					// knowledge.
					if (Game.Settings.ResearchSettings.Any((ResearchSetting r) => world.Research.IsReadyToBeResearched(r) && !((float)world.Research.KnowledgeAmount < r.KnowledgeCost)))
					{
						UISystem.ShowResearchPopup(world, true);
					}
					// The flag is cleared even when nothing was shown, so the popup is not
					// considered again until CompleteResearch sets it.
					world.Research.ShouldShowPopup = false;
				}
			}
		}
	}

	public static void CancelResearch(World world, ResearchSetting setting)
	{
		if (world.Research.CurrentResearch == setting)
		{
			if (world.Research.CurrentResearchStarted)
			{
				// Refunds the cost that TryStartResearch deducted; unstarted research never paid,
				// so it gets nothing back.
				world.Research.KnowledgeAmount += setting.KnowledgeCost;
			}
			world.Research.CurrentResearch = null;
			world.Research.CurrentResearchId = -1;
			world.Research.CurrentResearchStarted = false;
			world.Research.CurrentResearchAmount = 0f;
			// Also prunes queued entries that depended on the cancelled research.
			RemoveFromFutureResearch(world, setting);
		}
	}

	public static void StartResearch(World world, ResearchSetting research)
	{
		if (world.Research.IsUnlocked(research))
		{
			return;
		}
		ResearchSetting currentResearch = world.Research.CurrentResearch;
		// Debug path: unlocks at once and leaves no current research.
		if (Game.Data.DebugData.NoResearchCost)
		{
			CompleteResearch(world, research);
			world.Research.CurrentResearch = null;
			world.Research.CurrentResearchId = -1;
			world.Research.CurrentResearchStarted = true;
			world.Research.CurrentResearchAmount = 0f;
		}
		else
		{
			world.Research.CurrentResearch = research;
			world.Research.CurrentResearchId = research.ID;
			world.Research.CurrentResearchStarted = false;
			world.Research.CurrentResearchAmount = 0f;
			TryStartResearch(world);
		}
		// The started research and any replaced current research leave the queue. Queued entries
		// whose prerequisites are now gone are pruned too.
		RemoveFromFutureResearch(world, research);
		if (currentResearch != null && currentResearch != research)
		{
			RemoveFromFutureResearch(world, currentResearch);
		}
	}

	public static void TryStartResearch(World world)
	{
		if (world.Research.CurrentResearchStarted)
		{
			return;
		}
		// Requires CurrentResearch to be non-null. The cost is deducted once, because the started
		// flag makes later calls return early.
		if ((float)world.Research.KnowledgeAmount >= world.Research.CurrentResearch.KnowledgeCost)
		{
			world.Research.KnowledgeAmount -= world.Research.CurrentResearch.KnowledgeCost;
			world.Research.CurrentResearchStarted = true;
		}
	}

	public static void CompleteResearch(World world, ResearchSetting research)
	{
		// Guards against unlocking twice, which would repeat the notification and resource
		// unlocks.
		if (world.Research.IsUnlocked(research))
		{
			return;
		}
		UISystem.ShowNotification(world, Game.Settings.Notifications.Researched, "ResearchName", research.GetName(false));
		// Lets Update consider the research popup again once the queue is empty.
		world.Research.ShouldShowPopup = true;
		world.Research.ToggleResearch(research.ID, true);
		world.Research.CurrentResearchStarted = false;
		if (research.IsBuildingResearch)
		{
			ResourceSystem.UnlockResources(world, research.Occupant);
		}
		else
		{
			foreach (ResourceSetting glossaryResourceUnlock in research.GlossaryResourceUnlocks)
			{
				// DiscoveredResources is indexed by resource ID.
				world.DiscoveredResources[glossaryResourceUnlock.ID].Discovered = true;
			}
		}
		// Chains straight into the next queued research; otherwise the current slot is cleared.
		if (world.Research.FutureResearch != null && world.Research.FutureResearch.Count > 0)
		{
			StartResearch(world, world.Research.FutureResearch[0]);
		}
		else
		{
			world.Research.CurrentResearch = null;
			world.Research.CurrentResearchId = -1;
			world.Research.CurrentResearchAmount = 0f;
		}
	}

	public static int GetNumberOfResearchWorkers(World world)
	{
		int num = 0;
		// Only completed, enabled research buildings contribute workers.
		EntityArrayIterator<FieldOccupant_Hot> iterator = world.FieldOccupants.GetIterator((FieldOccupant_Hot o) => o.HasFunction(BuildingFunction.Research) && o.State == FieldOccupantState.Complete && !o.Disabled);
		while (iterator.Next())
		{
			num += iterator.Current.WorkerCount;
		}
		return num;
	}

	public static int GetNumberOfResearchBuildingss(World world)
	{
		int num = 0;
		EntityArrayIterator<FieldOccupant_Hot> iterator = world.FieldOccupants.GetIterator((FieldOccupant_Hot o) => o.HasFunction(BuildingFunction.Research) && o.State == FieldOccupantState.Complete && !o.Disabled);
		while (iterator.Next())
		{
			num++;
		}
		return num;
	}

	public static bool HasResearchBuilding(World world, out FieldOccupant building)
	{
		building = default(FieldOccupant);
		// Unlike the counters above, this also matches disabled buildings, and it returns the
		// first match.
		EntityArrayIterator<FieldOccupant_Hot> iterator = world.FieldOccupants.GetIterator((FieldOccupant_Hot o) => o.HasFunction(BuildingFunction.Research) && o.State == FieldOccupantState.Complete);
		while (iterator.Next())
		{
			building = iterator.Current;
			return true;
		}
		return false;
	}

	public static void AddToFutureResearch(World world, ResearchSetting setting)
	{
		// Skips unlocked, restricted, current or already queued research, so the list holds no
		// duplicates.
		if ((!world.Research.IsUnlocked(setting)) && !world.Research.IsResearchRestricted(setting) && !(world.Research.CurrentResearch == setting) && !world.Research.FutureResearch.Contains(setting))
		{
			if (setting.RequiredResearch != null)
			{
				foreach (ResearchSetting requiredResearch in setting.RequiredResearch)
				{
					// Prerequisites are added before the setting itself, so FutureResearch[0] is
					// always something whose queued requirements come first.
					AddToFutureResearch(world, requiredResearch);
				}
			}
			world.Research.FutureResearch.Add(setting);
		}
	}

	public static void RemoveFromFutureResearch(World world, ResearchSetting setting)
	{
		if (world.Research.FutureResearch.Contains(setting))
		{
			world.Research.FutureResearch.Remove(setting);
		}
		// Iterates a snapshot, because the nested calls remove items from the live list.
		foreach (ResearchSetting item in world.Research.FutureResearch.ToList())
		{
			RemoveFromFutureResearchIfNeeded(world, item);
		}
	}

	private static bool RemoveFromFutureResearchIfNeeded(World world, ResearchSetting setting)
	{
		// A setting that is not unlocked, not queued and not current can no longer be reached, so
		// its dependents must go. For example, with a queue of [A, B] where B requires A, removing
		// A leaves A missing, so B is removed too.
		if (!world.Research.IsUnlocked(setting) && !world.Research.FutureResearch.Contains(setting) && !(world.Research.CurrentResearch == setting))
		{
			return true;
		}
		foreach (ResearchSetting requiredResearch in setting.RequiredResearch)
		{
			if (RemoveFromFutureResearchIfNeeded(world, requiredResearch))
			{
				RemoveFromFutureResearch(world, setting);
				return true;
			}
		}
		return false;
	}

	public static bool IsFutureResearch(World world, ResearchSetting setting, out int order)
	{
		order = world.Research.FutureResearch.IndexOf(setting);
		return order >= 0;
	}

	public static void ClearFutureResearch(World world)
	{
		world.Research.FutureResearch.Clear();
	}

	public static bool IsParent(World world, ResearchSetting setting, ResearchSetting target)
	{
		// Searches the whole requirement chain of setting for target, matching by ID.
		foreach (ResearchSetting requiredResearch in setting.RequiredResearch)
		{
			if (requiredResearch.ID == target.ID)
			{
				return true;
			}
			if (requiredResearch.RequiredResearch != null && requiredResearch.RequiredResearch.Count() > 0)
			{
				foreach (ResearchSetting requiredResearch2 in setting.RequiredResearch)
				{
					if (IsParent(world, requiredResearch2, target))
					{
						return true;
					}
				}
			}
		}
		return false;
	}
}
