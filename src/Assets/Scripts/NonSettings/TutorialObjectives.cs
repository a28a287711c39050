/*
 * Evaluates tutorial objectives against a World: each concrete class overrides IsFulfilled to test
 * one game condition, such as research, occupant or resource counts, camera or UI state, biome
 * events or workers. Some classes also override GetAmountText to show progress as "current /
 * target", or WasFailed. The abstract base wraps IsFulfilled in WasFulfilled, which latches the
 * first success unless CanReset is set; Reset clears that latch. Many checks walk
 * world.FieldOccupants with a filtered iterator inside unsafe blocks and read per-occupant data
 * through the Cold pointer. Several classes keep private runtime state (the latch, a camera
 * baseline, a cached UI component), so each instance tracks its own run of the condition.
 */
using System;
using System.Linq;
using MSLib.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

/// <summary>
/// Target shared by occupant objectives: the counts for all listed settings are summed and then
/// compared with Amount using ComparisonType, which defaults to "at least".
/// </summary>
[Serializable]
public class OccupantAmount
{
	public OccupantSettings[] Occupants;
	public int Amount;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
}

public abstract class TutorialObjective : ITutorialObjective
{
	public bool CanReset;
	public TranslationTerm ObjectiveTranslationTerm;
	/// <summary>
	/// Latch written only by WasFulfilled and cleared by Reset; NonSerialized keeps it out of
	/// serialized data, so it starts false.
	/// </summary>
	[NonSerialized] bool _fulfilled;

	public abstract bool IsFulfilled(World world);

	public void Reset()
	{
		_fulfilled = false;
	}

	/// <summary>
	/// With CanReset the live result is returned on every call, so the objective can become
	/// unfulfilled again. Otherwise the first true result is stored, and IsFulfilled is not called
	/// again until Reset.
	/// </summary>
	public bool WasFulfilled(World world)
	{
		if (CanReset)
			return IsFulfilled(world);

		if (_fulfilled)
			return true;

		_fulfilled = IsFulfilled(world);
		return _fulfilled;
	}

	public virtual bool WasFailed(World world)
	{
		return false;
	}

	/// <summary>
	/// Falls back from the translated term to its placeholder string, and then to an empty string.
	/// </summary>
	public string GetObjectiveText(World world)
	{
		if (!ObjectiveTranslationTerm.IsEmpty())
			return ObjectiveTranslationTerm.ToString();
		else if (!string.IsNullOrEmpty(ObjectiveTranslationTerm.PlaceHolderString))
			return ObjectiveTranslationTerm.PlaceHolderString;
		else
			return "";
	}

	/// <summary>
	/// Default is no progress text; count-based objectives override this with "current / target".
	/// </summary>
	public virtual string GetAmountText(World world)
	{
		return "";
	}
}

[Serializable]
public class TutorialObjectiveResearch : TutorialObjective
{
	public ResearchSetting Research;
	public bool FullfilledWhenSelected;

	/// <summary>
	/// With FullfilledWhenSelected, choosing this research as the current one is enough; otherwise
	/// it must be unlocked.
	/// </summary>
	public override bool IsFulfilled(World world)
	{
		if (FullfilledWhenSelected)
			return world.Research.CurrentResearch == Research || world.Research.IsUnlocked(Research);

		return world.Research.IsUnlocked(Research);
	}
}

[Serializable]
public class TutorialObjectiveOccupant : TutorialObjective
{
	public OccupantAmount OccupantAmount;
	public bool FulfilledWhenPlaced = false;

	public override bool IsFulfilled(World world)
	{
		if (OccupantAmount.Occupants == null || OccupantAmount.Occupants.Length == 0)
		{
			// No Camps were specified
			return true;
		}

		// Sums the counts for every listed setting. An occupant that is placed but not complete
		// counts only when FulfilledWhenPlaced is set. Example: with Amount 3 and two settings
		// that have 1 and 2 complete occupants, count is 3, which passes EqualOrGreaterThan.
		int count = 0;
		foreach (var occupant in OccupantAmount.Occupants)
		{
			count += WorldUtil.GetFieldOccupantCount(world,
				o => o.Settings == occupant && (FulfilledWhenPlaced || o.State == FieldOccupantState.Complete));
		}

		return ConditionHelper.Compare(count, OccupantAmount.ComparisonType, OccupantAmount.Amount);
	}
	
	/// <summary>
	/// Uses the same filter as IsFulfilled, so the shown count matches the value that is compared.
	/// </summary>
	public override string GetAmountText(World world)
	{
		int count = 0;
		foreach (var occ in OccupantAmount.Occupants)
		{
			count += WorldUtil.GetFieldOccupantCount(world,
				o => o.Settings == occ && (FulfilledWhenPlaced || o.State == FieldOccupantState.Complete));
		}

		return $"{count} / {OccupantAmount.Amount}";
	}
}

[Serializable]
public class TutorialObjectiveResource : TutorialObjective
{
	public ResourceAmount ResourceAmount;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

	public override bool IsFulfilled(World world)
	{
		// Reads the available amount for the configured resource's ID.
		int amount = ResourceSystem.GetAvailableResourceAmount(world, ResourceAmount.Resource.ResourceID);
		return ConditionHelper.Compare(amount, ComparisonType, ResourceAmount.Amount);
	}

	public override string GetAmountText(World world)
	{
		int amount = ResourceSystem.GetAvailableResourceAmount(world, ResourceAmount.Resource.ResourceID);
		return $"{amount} / {ResourceAmount.Amount}";
	}
}

[Serializable]
public class TutorialObjectiveScavengingMission : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			var iterator = world.FieldOccupants.GetIterator(o =>
				o.Type == OccupantType.Building && o.State == FieldOccupantState.Complete &&
				o.HasFunction(BuildingFunction.Scavenging));
			// Succeeds on the first complete scavenging building whose mission id is 0 or more; a
			// negative id does not count.
			while (iterator.Next())
			{
				if (iterator.Current.Cold->ScavengingMissionId >= 0)
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectiveAnimalMission : TutorialObjective
{
	public AnimalMission Mission;

	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			var iterator = world.FieldOccupants.GetIterator(o =>
				o.Type == OccupantType.Building && o.State == FieldOccupantState.Complete &&
				o.HasFunction(BuildingFunction.AnimalMissionGiver));

			// Needs a complete mission-giver building whose assigned mission ID equals exactly
			// this Mission's ID.
			while (iterator.Next())
			{
				if (iterator.Current.Cold->AnimalMissionId == Mission.ID)
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectivePlot : TutorialObjective
{
	public OccupantSettings Occupant;

	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			// The iterator narrows the search to complete buildings whose settings allow a
			// customizable plot; a match also needs the configured settings and a plot present.
			var iterator = world.FieldOccupants.GetIterator(o =>
				o.Type == OccupantType.Building && o.State == FieldOccupantState.Complete &&
				o.Settings.Building.HasCustomizablePlot);
			while (iterator.Next())
			{
				if (iterator.Current.Settings == Occupant && iterator.Current.Cold->HasPlot)
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectiveHornCommand : TutorialObjective
{
	public bool Any;
	public AnimalHornCommand HornCommand;

	public override bool IsFulfilled(World world)
	{
		// With Any, any last horn state other than None counts; otherwise it must equal the
		// configured command's desired movement state.
		if (Any)
			return world.Animal.LastHornCommand != AnimalMovementState.None;

		return world.Animal.LastHornCommand == HornCommand.DesiredMovementState;
	}
}

[Serializable]
public class TutorialObjectiveTutorial : TutorialObjective
{
	public TutorialSetting Tutorial;

	public override bool IsFulfilled(World world)
	{
		// Delegates to the tutorial system, so one tutorial can require that another has been
		// cleared.
		return world.Tutorial.IsTutorialCleared(world, Tutorial);
	}
}

[Serializable]
public class TutorialObjectiveWorkers : TutorialObjective
{
	public int Workers;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

	public override bool IsFulfilled(World world)
	{
		// Compares the raw size of world.Workers with no filtering, unlike
		// TutorialObjectiveWorkerType, which skips dead workers.
		return ConditionHelper.Compare(world.Workers.Count, ComparisonType, Workers);
	}

	public override string GetAmountText(World world)
	{
		return $"{world.Workers.Count} / {Workers}";
	}
}

[Serializable]
public class TutorialObjectiveHappiness : TutorialObjective
{
	public float Happiness;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

	public override bool IsFulfilled(World world)
	{
		// Happiness uses the same scale as TrueProductivity; the text multiplies both by 100.
		// Example: TrueProductivity 0.756 and Happiness 0.8 display "75 / 80", because the current
		// value is floored and the target is formatted with F0.
		return ConditionHelper.Compare(world.Productivity.TrueProductivity, ComparisonType,
			Happiness);
	}

	public override string GetAmountText(World world)
	{
		int productivity = Mathf.FloorToInt(world.Productivity.TrueProductivity * 100f);
		return $"{productivity} / {Happiness * 100:F0}";
	}
}

[Serializable]
public class TutorialObjectivePlaytime : TutorialObjective
{
	public float Days;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

	public override bool IsFulfilled(World world)
	{
		// Elapsed days are computed as a fraction, world time divided by SecondsPerDay. Example:
		// SecondsPerDay 600 and Time 900 give 1.5, which passes Days 1.5 with EqualOrGreaterThan.
		// The amount text shows world.Time.Days instead.
		return ConditionHelper.Compare(world.Time.Time / Game.Settings.SecondsPerDay, ComparisonType,
			Days);
	}

	public override string GetAmountText(World world)
	{
		return $"{world.Time.Days} / {Days}";
	}
}

[Serializable]
public class TutorialObjectiveAnimalStat : TutorialObjective
{
	public AnimalStatCondition Condition;

	public override bool IsFulfilled(World world)
	{
		return Condition.IsValid(world);
	}

	public override string GetAmountText(World world)
	{
		// Shows the animal's current value for the condition's stat ID next to the condition's
		// target value.
		return $"{world.Animal.Stats[Condition.AnimalStat.ID]} / {Condition.Value}";
	}
}

[Serializable]
public class TutorialObjectiveView : TutorialObjective
{
	public CameraMode TargetView;

	public override bool IsFulfilled(World world)
	{
		// True only while a camera transition toward TargetView is under way, not once the view is
		// reached with no transition flagged.
		return world.CameraMovement.IsInCameraTransition
		       && world.CameraMovement.TargetCameraMode == TargetView;
	}
}

[Serializable]
public class TutorialObjectiveBiomeEvent : TutorialObjective
{
	public bool AnyWithDecision;
	public BiomeEventSetting Event;

	public override bool IsFulfilled(World world)
	{
		// AnyWithDecision accepts any initialised current event whose decision is enabled.
		// Otherwise the current event must be this Event and must be initialised.
		if (AnyWithDecision)
			return (world.BiomeTrack.CurrentBiomeEvent != null) &&
			       world.BiomeTrack.EventInitialised &&
			       world.BiomeTrack.CurrentBiomeEvent.Event.Decision.Enabled;
		else
			return (world.BiomeTrack.CurrentBiomeEvent == Event) && world.BiomeTrack.EventInitialised;
	}
}

[Serializable]
public class TutorialObjectiveMoveCamera : TutorialObjective
{
	/// <summary>
	/// Runtime-only baseline for camera movement; it is captured on the first call made after
	/// loading finishes.
	/// </summary>
	bool _started;
	Vector3 _previosGroundPosition;

	public override bool IsFulfilled(World world)
	{
		if (!Game.Data.FinishedLoading)
			return false;

		// The first call after loading records the ground position and therefore returns false.
		// Any later call where the position differs from it returns true. Unity's Vector3 ==
		// compares approximately, so tiny drift does not count.
		if (!_started)
		{
			_previosGroundPosition = world.CameraMovement.GroundPosition;
			_started = true;
		}

		var nextGroundPos = world.CameraMovement.GroundPosition;
		if (nextGroundPos != _previosGroundPosition)
		{
			return true;
		}

		_previosGroundPosition = nextGroundPos;
		return false;
	}
}

[Serializable]
public class TutorialObjectivePause : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		if (!Game.Data.FinishedLoading)
			return false;

		// Both flags are needed, so a pause that was not made manually does not count.
		return world.Time.IsPaused && world.Time.IsManuallyPaused;
	}
}

[Serializable]
public class TutorialObjectiveUiComponent : TutorialObjective
{
	public string UiComponentReference;
	CloseableUIComponent _uiComponent = null;

	public override bool IsFulfilled(World world)
	{
		// The component is resolved once by reflection: UiComponentReference must name a public
		// field on UIRoot's type that holds a CloseableUIComponent. If lookup fails, an error is
		// logged and true is returned, so the objective passes. Nothing is cached in that case,
		// and the lookup repeats on the next call.
		if (_uiComponent == null)
		{
			var comp = Game.SceneReferences.UIRoot.GetType().GetField(UiComponentReference)
				?.GetValue(Game.SceneReferences.UIRoot) as CloseableUIComponent;
			if (comp is null)
			{
				Debug.LogError($"UiRoot doesn't have a reference to {UiComponentReference}");
				return true;
			}

			_uiComponent = comp;
		}

		return _uiComponent.IsShown();
	}
}

[Serializable]
public class TutorialObjectiveBuildingWorkerCount : TutorialObjective
{
	public OccupantSettings BuildingType;
	public int WorkerCount;
	public ENumberComparisonType ComparisonType;

	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			var iterator = world.FieldOccupants.GetIterator(o =>
				o.Type == OccupantType.Building && o.State == FieldOccupantState.Complete &&
				o.Settings == BuildingType);
			while (iterator.Next())
			{
				// One matching building whose target worker count passes the comparison is enough;
				// counts are not summed across buildings.
				if (ConditionHelper.Compare(iterator.Current.TargetWorkerCount, ComparisonType, WorkerCount))
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectiveBuildingPause : TutorialObjective
{
	public OccupantSettings BuildingType;
	public bool IsPaused;

	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			var iterator = world.FieldOccupants.GetIterator(o =>
				o.Type == OccupantType.Building && o.State == FieldOccupantState.Complete &&
				o.Settings == BuildingType);
			while (iterator.Next())
			{
				// Compares Disabled with IsPaused, so with IsPaused false any enabled matching
				// building fulfils the objective.
				if (iterator.Current.Disabled == IsPaused)
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectiveWorkerType : TutorialObjective
{
	public WorkerJobType JobType;
	public int Amount;
	public bool WorkerPostOnly;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

	public override bool IsFulfilled(World world)
	{
		// Counts living workers for which GetFreeWorkerJobType succeeds with the wanted job type;
		// with WorkerPostOnly, the worker must also have a post.
		int count = 0;
		foreach (var worker in world.Workers.Values)
		{
			if (worker.IsDead)
				continue;

			if (WorkerSystem.GetFreeWorkerJobType(worker, world, out var jobType, out var hasPost))
			{
				if (jobType == JobType && (!WorkerPostOnly || hasPost))
					count++;
			}
		}

		return ConditionHelper.Compare(count, ComparisonType, Amount);
	}

	public override string GetAmountText(World world)
	{
		// Repeats the IsFulfilled count, so the text and the check agree.
		int count = 0;
		foreach (var worker in world.Workers.Values)
		{
			if (worker.IsDead)
				continue;

			if (WorkerSystem.GetFreeWorkerJobType(worker, world, out var jobType, out var hasPost))
			{
				if (jobType == JobType && (!WorkerPostOnly || hasPost))
					count++;
			}
		}

		return $"{count} / {Amount}";
	}
}

[Serializable]
public class TutorialObjectiveBiome : TutorialObjective
{
	public BiomeSetting Biome;

	public override bool IsFulfilled(World world)
	{
		return world.BiomeTrack.CurrentBiome == Biome;
	}
}

[Serializable]
public class TutorialObjectivePlantation : TutorialObjective
{
	public OccupantSettings BuildingType;
	public OccupantSettings PlantationOccupant;

	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			var iterator = world.FieldOccupants.GetIterator(o =>
				o.Type == OccupantType.Building && o.State == FieldOccupantState.Complete &&
				o.Settings == BuildingType);
			while (iterator.Next())
			{
				var fo = iterator.Current;
				// Looks up the plant by the building's stored seed index, so Plantation_SeedIndex
				// must be within the PlantSettings range.
				if (fo.Settings.Building.Plantation.PlantSettings[(int)fo.Cold->Plantation_SeedIndex].Occupant ==
				    PlantationOccupant)
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectiveDecision : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		// Needs an active event whose decision has been made while its runtime is still within the
		// decision duration.
		foreach (var e in world.GlobalEvents.ActiveEvents)
		{
			if (e.DecisionMade && e.GetRuntime(world) <= e.Config.Decision.DecisionDuration)
				return true;
		}

		return false;
	}

	public override bool WasFailed(World world)
	{
		// Failed when every active event is past its decision window; with no active events at
		// all, All returns true, so this also reports failed.
		return world.GlobalEvents.ActiveEvents.All(e => e.GetRuntime(world) > e.Config.Decision.DecisionDuration);
	}
}

[Serializable]
public class TutorialObjectiveKnowledge : TutorialObjective
{
	public int KnowledgeAmount;
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;

	public override bool IsFulfilled(World world)
	{
		return ConditionHelper.Compare(world.Research.KnowledgeAmount, ComparisonType, KnowledgeAmount);
	}

	public override string GetAmountText(World world)
	{
		return $"{world.Research.KnowledgeAmount} / {KnowledgeAmount}";
	}
}

[Serializable]
public class TutorialObjectiveWaypointApproach : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		return world.WorldMap.NextWaypointWarningShown;
	}
}

[Serializable]
public class TutorialObjectiveWaypoint : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		// True while less than 30 of world.Time.Time has passed since the last direction command.
		return world.Time.Time - world.Animal.LastCommandDirectionTime < 30;
	}
}

[Serializable]
public class TutorialObjectiveTimeScale : TutorialObjective
{
	public int TimeScale;

	public override bool IsFulfilled(World world)
	{
		// Requires the selected time scale to equal TimeScale exactly.
		return world.Time.SelectedTimeScale == TimeScale;
	}
}

[Serializable]
public class TutorialObjectiveWorkersPoisoned : TutorialObjective
{
	public ENumberComparisonType ComparisonType = ENumberComparisonType.EqualOrGreaterThan;
	public int Workers;

	public override bool IsFulfilled(World world)
	{
		// Counts workers whose Poison is above zero, enumerating world.Workers as key/value pairs.
		return ConditionHelper.Compare(world.Workers.Count(w => w.Value.Poison > 0), ComparisonType, Workers);
	}

	public override string GetAmountText(World world)
	{
		return $"{world.Workers.Count(w => w.Value.Poison > 0)} / {Workers}";
	}
}

[Serializable]
public class TutorialObjectivePriority : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		unsafe
		{
			// Passing a null filter visits every occupant; any occupant with a priority above zero
			// fulfils the objective.
			var iterator = world.FieldOccupants.GetIterator(null);
			while (iterator.Next())
			{
				if (iterator.Current.Cold->Priority > 0)
					return true;
			}
		}

		return false;
	}
}

[Serializable]
public class TutorialObjectiveBiomePoison : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		// True if the current biome has a positive amount of either air or ground poison.
		return world.BiomeTrack.CurrentBiome.PoisonAmountAir > 0 ||
		       world.BiomeTrack.CurrentBiome.PoisonAmountGround > 0;
	}
}

[Serializable]
public class TutorialObjectiveBiomePoisonToolTip : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		return Game.SceneReferences.UIRoot.TopBarDisplay.BiomeDetails.ToxicityToolTipShown(world);
	}
}

[Serializable]
public class TutorialObjectiveStatusEffect : TutorialObjective
{
	public bool Any;
	public StatusEffectSetting StatusEffect;

	public override bool IsFulfilled(World world)
	{
		if (Any)
		{
			return world.StatusEffects.ActiveEffects.Count > 0;
		}
		else
		{
			return world.StatusEffects.ActiveEffects.Any(e => e.Setting == StatusEffect);
		}
	}
}

[Serializable]
public class TutorialObjectiveStatusEffectToolTip : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		// Scans the top bar's status effect children; a child without a StatusEffectUi is skipped.
		foreach (var child in Game.SceneReferences.UIRoot.TopBarDisplay.StatusEffectParent)
		{
			var statusEffect = ((Transform) child).GetComponent<StatusEffectUi>();
			if (statusEffect != null && statusEffect.ToolTipShown)
				return true;
		}

		return false;
	}

	public override bool WasFailed(World world)
	{
		// Reports failure whenever no status effect is active.
		return world.StatusEffects.ActiveEffects.Count <= 0;
	}
}

[Serializable]
public class TutorialObjectiveMinimize : TutorialObjective
{
	public override bool IsFulfilled(World world)
	{
		// Asks each TutorialUi under the tutorial holder whether this objective instance was
		// fulfilled by minimizing.
		foreach (var child in Game.SceneReferences.UIRoot.SideInformationHolder.TutorialHolderTransfrom)
		{
			var ui = ((Transform) child).GetComponent<TutorialUi>();
			if (ui != null && ui.MinimizedObjectiveFulfilled(this))
			{
				return true;
			}
		}

		return false;
	}
}
