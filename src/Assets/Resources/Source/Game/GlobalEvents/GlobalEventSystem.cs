/*
 * Runs the active global events each frame. The ScheduleEvent overloads build a GlobalEventData
 * from a setting, an event type and a seed, then add it to world.GlobalEvents. Update calls
 * UpdateEvent on a snapshot of the active list and removes the events that report finished.
 * UpdateEvent applies one-time effects on the first pass, then calls each feature updater, which
 * checks its config's Enabled flag plus a per-event flag such as NotificationShown or
 * WorkersSpawned so its effect fires once after its delay. UpdatedOnce is set last.
 */
using Assets.Scripts.HelperStructs;
using TalraDor.Linq;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;
using Assets.Scripts.Gameplay.Scanner;

public static class GlobalEventSystem
{
	public static void PreLoadInit(World world) { }

	public static void Init(World world) { }

	public static void Update(World world)
	{
		List<GlobalEventData> finishedEvents = new();

		// This iterates a copy because UpdateEvent can schedule new events through TriggerEvents
		// or decision outcomes, which appends to ActiveEvents; such events first run on the next
		// Update.
		foreach (var eventData in world.GlobalEvents.ActiveEvents.ToList())
		{
			UpdateEvent(world, eventData);
			if (eventData.HasFinished(world))
			{
				finishedEvents.Add(eventData);
			}
		}
		// Removal waits until every event has been updated, so HasFinished sees the state after
		// this frame's update.
		foreach (var finishedEvent in finishedEvents)
		{
			world.GlobalEvents.RemoveEvent(finishedEvent);
		}
		finishedEvents.Clear();
	}

	public static GlobalEventData ScheduleEvent(World world, BiomeEventSetting setting)
	{
		// Overloads without a seed draw a fresh one here; overloads taking a seed let a caller
		// reuse one, as UpdateDecisions does with its own event's seed.
		var seed = new Random().Next();
		var eventData = new GlobalEventData(world, EGlobalEventType.BiomeEvent, (int)setting.ID, setting.Event, seed);
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}
	public static GlobalEventData ScheduleEvent(World world, AnimalMission setting)
	{
		var seed = new Random().Next();
		var eventData = new GlobalEventData(world, EGlobalEventType.AnimalMission, (int)setting.ID, setting.Outcome, seed);
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}

	public static GlobalEventData ScheduleEvent(World world, GlobalEventSetting setting)
	{
		var seed = new Random().Next();
		var eventData = new GlobalEventData(world, EGlobalEventType.GlobalEvent, (int)setting.ID, setting.Configuration, seed);
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}

	public static GlobalEventData ScheduleEvent(World world, GlobalEventSetting setting, int seed)
	{
		var eventData = new GlobalEventData(world, EGlobalEventType.GlobalEvent, (int)setting.ID, setting.Configuration, seed);
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}

	/// <summary>
	/// Used for decision outcomes: it keeps the scavenging building id, so the outcome's worker
	/// effects and resources target that building rather than the whole world.
	/// </summary>
	public static GlobalEventData ScheduleEvent(World world, GlobalEventSetting setting, FieldOccupantID scavengingBuildingId, int seed)
	{
		var eventData = new GlobalEventData(world, EGlobalEventType.ScavengingMissionDecisionOutcome, (int)setting.ID, setting.Configuration, seed);
		eventData.ScavengingBuildingId = scavengingBuildingId;
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}

	public static GlobalEventData ScheduleEvent(World world, ScavengingMission mission, FieldOccupantID scavengingBuildingId)
	{
		var seed = new Random().Next();
		var eventData = new GlobalEventData(world, EGlobalEventType.ScavengingMission, (int)mission.ID, mission.Outcome, seed);
		eventData.ScavengingBuildingId = scavengingBuildingId;
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}

	public static GlobalEventData ScheduleEvent(World world, ScavengingMission mission, FieldOccupantID scavengingBuildingId, int seed)
	{
		var eventData = new GlobalEventData(world, EGlobalEventType.ScavengingMission, (int)mission.ID, mission.Outcome, seed);
		eventData.ScavengingBuildingId = scavengingBuildingId;
		world.GlobalEvents.AddEvent(eventData);
		return eventData;
	}

	public static void UpdateEvent(World world, GlobalEventData eventData)
	{
		// OneTime Effects

		if (!eventData.UpdatedOnce)
		{
			// Everything in this block runs only on the first call for an event, before
			// UpdatedOnce is set at the end of the method.
			if (eventData.Config.AnimalStatChange.Enabled)
			{
				foreach (var change in eventData.Config.AnimalStatChange.Changes)
				{
					change.Apply(world);
				}
			}
			if (eventData.Config.ApplyStatusEffects.Enabled)
			{
				foreach (var statusEffect in eventData.Config.ApplyStatusEffects.Effects)
				{

					// An effect that is already active is adapted rather than added a second time.
					if (!StatusEffectSystem.HasStatusEffect(world, statusEffect.Effect))
					{
						StatusEffectSystem.AddStatusEffect(world, statusEffect.Effect);
					} else
					{
						StatusEffectSystem.AdaptStatusEffect(world, statusEffect.Effect);
					}
				}
			}
			if (eventData.Config.RemoveStatusEffects.Enabled)
			{
				foreach (var statusEffect in eventData.Config.RemoveStatusEffects.Effects)
				{
					if (StatusEffectSystem.HasStatusEffect(world, statusEffect.Effect))
					{
						StatusEffectSystem.RemoveStatusEffect(world, statusEffect.Effect);
					}
				}
			}

			if (eventData.Config.TriggerEvents.Enabled)
			{
				foreach (var gEvent in eventData.Config.TriggerEvents.Events)
				{
					// The scheduled events are appended to ActiveEvents and start on the next
					// Update, because Update iterates a snapshot.
					ScheduleEvent(world, gEvent);
				}
			}

			if (eventData.Config.RemoveStatusEffects.Enabled)
			{
				foreach (var statusEffect in eventData.Config.RemoveStatusEffects.Effects)
				{
					if (StatusEffectSystem.HasStatusEffect(world, statusEffect.Effect))
					{
						StatusEffectSystem.RemoveStatusEffect(world, statusEffect.Effect);
					}
				}
			}

		}

		// These run every frame. UpdateWorkerAffect, UpdateKnowledge and the non-postponable
		// decision panel act only while UpdatedOnce is still false; the others rely on their own
		// flags and delays.
		UpdateResources(world, eventData);
		UpdateKnowledge(world, eventData);
		UpdateNotification(world, eventData);
		UpdateDecisions(world, eventData);
		UpdateEarthQuakes(world, eventData);
		UpdateWorkerSpawn(world, eventData);
		UpdateWorkerAffect(world, eventData);
		UpdateOccupantSpawn(world, eventData);
		UpdateShowPopup(world, eventData);

		// This is set after all updaters so that the first-pass checks inside them still see
		// false.
		eventData.UpdatedOnce = true;
	}

	/// <summary>
	/// On the first pass only, this applies the configured effect WorkerAffectAmount times. With
	/// OnlyAffectScavengers it calls the employee variants with the event's scavenging building;
	/// otherwise it calls the variants that take only the worker type. A Poison effect with amount
	/// 3 makes three calls, each picking at random.
	/// </summary>
	private static void UpdateWorkerAffect(World world, GlobalEventData eventData)
	{
		var setting = eventData.Config.AffectWorkers;
		if (!setting.Enabled)
			return;

		if (eventData.UpdatedOnce)
			return;

		switch (setting.Effect)
		{
			case AffectWorker.EWorkerAffectType.Kill:
				for (int i = 0; i < eventData.Data.WorkerAffectAmount; i++)
				{
					if (setting.OnlyAffectScavengers)
					{
						WorkerSystem.KillRandomEmployee(world, setting.Worker, EWorkerDeathReason.None, eventData.ScavengingBuildingId);
					} else
					{
						WorkerSystem.KillRandomWorker(world, setting.Worker, EWorkerDeathReason.None);
					}
				}
				break;
			case AffectWorker.EWorkerAffectType.Poison:
				for (int i = 0; i < eventData.Data.WorkerAffectAmount; i++)
				{
					if (setting.OnlyAffectScavengers)
					{
						WorkerSystem.PoisonRandomHealthyEmployee(world, setting.Worker, eventData.ScavengingBuildingId);
					} else
					{
						WorkerSystem.PoisonRandomHealthyWorker(world, setting.Worker);
					}
				}
				break;
			case AffectWorker.EWorkerAffectType.MakeHungry:
				for (int i = 0; i < eventData.Data.WorkerAffectAmount; i++)
				{
					if (setting.OnlyAffectScavengers)
					{
						WorkerSystem.MakeRandomEmployeeHungry(world, setting.Worker, eventData.ScavengingBuildingId);
					} else
					{
						WorkerSystem.MakeRandomWorkerHungry(world, setting.Worker);
					}
				}
				break;
		}
	}

	/// <summary>
	/// Resource changes are guarded by ResourceReceived and ResourceRemoved instead of UpdatedOnce.
	/// Amounts come from Data arrays indexed in step with the config lists, so
	/// Data.AddedResourceAmounts[i] pairs with Resources[i].
	/// </summary>
	private unsafe static void UpdateResources(World world, GlobalEventData eventData)
	{
		// OneTime Effects
		if (!eventData.ResourceReceived)
		{
			if (eventData.Config.ReceiveResources.Enabled)
			{
				for (int i = 0; i < eventData.Config.ReceiveResources.Resources.Count; i++)
				{
					var resource = eventData.Config.ReceiveResources.Resources[i].Resource.ResourceID;
					var amount = eventData.Data.AddedResourceAmounts[i];

					// For a scavenging event the amount goes into the building's slot at its
					// position, growing capacity if needed, and that slot becomes an output. Other
					// events create a new stack in the full animal region and log a warning when
					// that fails.
					if (eventData.ScavengingBuildingId != FieldOccupantID.None)
					{
						if (WorldUtil.GetFieldOccupant(world, eventData.ScavengingBuildingId, out var scavengingOccupant))
						{
							var slot = world.ResourceSlot(resource, scavengingOccupant.Position);
							slot->AddUnreservedResourcedAndIncreaseCapacityIfNecessary(Game.Data.World, eventData.Data.AddedResourceAmounts[i]);
							slot->ChangeToOutput(world, Priority.Medium);
						}
					} else
					{
						if (!WorldUtil.TryCreateResourceStack(world, AnimalRegionType.FullAnimal, resource, amount, Priority.Medium, false))
							Debug.LogWarning("Did not find free field to create resource stack");
					}
				}
				eventData.ResourceReceived = true;
			}

			// ResourceReceived is set only when receiving is enabled, so the outer guard does not
			// stop this block; ResourceRemoved is what keeps the loss from repeating.
			if (eventData.Config.LoseResources.Enabled && !eventData.ResourceRemoved)
			{
				for (int i = 0; i < eventData.Config.LoseResources.Resources.Count; i++)
				{
					var resource = eventData.Config.LoseResources.Resources[i].Resource.ResourceID;
					var amount = eventData.Data.LostResourceAmounts[i];
					WorldUtil.TryRemoveResourceGlobally(world, resource, amount);
				}
				eventData.ResourceRemoved = true;
			}
		}
	}

	private static void UpdateKnowledge(World world, GlobalEventData eventData)
	{
		// OneTime Effects
		if (!eventData.UpdatedOnce)
		{
			if (eventData.Config.ReceiveKnowledge.Enabled)
			{
				world.Research.KnowledgeAmount += eventData.Data.ReceivedKnowledgeAmount;
			}
			if (eventData.Config.LoseKnowledge.Enabled)
			{
				// The loss is clamped at zero: with 5 knowledge and a loss of 8 the result is 0,
				// not -3.
				world.Research.KnowledgeAmount = Mathf.Max(0, world.Research.KnowledgeAmount - eventData.Data.LostKnowledgeAmount);
			}
		}
	}

	private static void UpdateNotification(World world, GlobalEventData eventData)
	{
		var runtime = eventData.GetRuntime(world);

		// continuous effect
		var setting = eventData.Config.ShowNotification;
		if (setting.Enabled && !eventData.NotificationShown)
		{
			// The comparison is strict, so even a Delay of 0 waits until runtime is above 0.
			if (runtime > setting.Delay)
			{
				UISystem.ShowNotification(world, setting.Notification, eventData.Data.GetLocalizationParameters());
				eventData.NotificationShown = true;
			}
		}
	}

	/// <summary>
	/// Only PopupShown ends this block. While the popup is pending and runtime is past
	/// MovementDelay, the camera transition is requested again on each frame, and
	/// CameraMovementTriggered is set true on the first call in either branch.
	/// </summary>
	private static void UpdateShowPopup(World world, GlobalEventData eventData)
	{
		var runtime = eventData.GetRuntime(world);

		var setting = eventData.Config.ShowPopup;
		if (setting.Enabled && !eventData.PopupShown)
		{

			if (setting.ChangeCameraMovement && runtime > setting.MovementDelay)
			{
				eventData.CameraMovementTriggered = true;

				// A building target uses the first building whose SettingsId matches; the camera
				// moves only when that result's ID is not None.
				if (setting.MoveToOccupant != null)
				{
					// move to specific occupant, i.e. World Shelter
					var occupants = FieldOccupantSystem.GetBuildings(world, h => h.SettingsId == setting.MoveToOccupant.ID);
					var occupant = occupants.FirstOrDefault();
					if (occupant.ID != FieldOccupantID.None)
					{
						CameraMovementSystem.MoveCameraTowardsOccupant(world, occupant.ID);
					}
				} else
				{
					CameraMovementSystem.TransitionTo(world, setting.CameraTarget);
				}
			} else
			{
				eventData.CameraMovementTriggered = true;
			}

			if (runtime > setting.Delay)
			{

				// Popup types other than these two show nothing, but they still mark PopupShown
				// once the delay has passed.
				switch (setting.PopupType)
				{
					case EPopupType.DeadOnbu:
						{
							UISystem.ShowDeadOnbuPanel(world, true);
							break;
						}
					case EPopupType.GameEndPanel:
						{
							UISystem.ShowGameEndPanel(world, true);
							break;
						}
				}
				eventData.PopupShown = true;
			}
		}
	}

	/// <summary>
	/// Non-postponable decisions close other windows and open the decision panel on the first pass.
	/// If no decision has been made once runtime exceeds DecisionDuration, an answer is picked
	/// automatically.
	/// </summary>
	private static void UpdateDecisions(World world, GlobalEventData eventData)
	{
		if (!eventData.Config.Decision.Enabled)
			return;

		if (!eventData.UpdatedOnce && !eventData.Config.Decision.Postponable)
		{
			UISystem.CloseAllOtherWindows(world: world);
			UISystem.ShowDecisionPanel(world, eventData);
		}

		var runtime = eventData.GetRuntime(world);

		// continuous effect
		var setting = eventData.Config.Decision;

		if (!eventData.DecisionMade && runtime > eventData.Config.Decision.DecisionDuration)
		{
			// A Random seeded from the event seed makes the fallback answer and outcome repeat for
			// the same seed and world state. A default answer wins over requirements; otherwise a
			// random answer with fulfilled requirements is used. The outcome is drawn by Chance
			// weight and scheduled with the same seed and scavenging building.
			var random = new Random(eventData.Seed);
			var selectedAnswer = setting.Answers.FirstOrDefault(d => d.IsDefaultDecision) ?? setting.Answers.Where(d => d.AreRequirementsFullfilled(world)).ToList().RandomItem(random);
			var outcome = selectedAnswer.Outcomes.RandomItemProbability(o => o.Chance, random);
			if (outcome?.Outcome != null)
			{
				ScheduleEvent(world, outcome.Outcome, eventData.ScavengingBuildingId, eventData.Seed);
			}

			eventData.DecisionMade = true;
		}
	}

	/// <summary>
	/// This works in two phases. The first call only fills ReservedSpawns. Later calls spawn each
	/// entry once its delay has passed and remove it when done.
	/// </summary>
	private static void UpdateOccupantSpawn(World world, GlobalEventData eventSetting)
	{

		if (!eventSetting.Config.SpawnOccupants.Enabled)
			return;

		var setting = eventSetting.Config.SpawnOccupants;

		if (!eventSetting.OccupantSpawnInitialized)
		{
			foreach (var oSetting in setting.Occupants)
			{
				// Each entry gets a seed from Random.Next(0, ushort.MaxValue), which ranges from 0
				// to 65534, and a delay equal to the section Delay plus a random per-occupant
				// delay.
				var amount = oSetting.Count.Random();
				var random = new Random();

				for (int i = 0; i < amount; i++)
				{
					eventSetting.ReservedSpawns.Add(new EventOccupantSpawnData
					{
						Settings = oSetting.Occupant,
						Seed = (ushort)random.Next(0, ushort.MaxValue),
						SpawnDelay = setting.Delay + oSetting.SpawnDelay.Random(),
						HasParticleEffect = oSetting.PreSpawnEffect,
						ParticleEffectDuration = oSetting.EffectDuration,
						ParticleEffectSpawned = false
					});
				}
			}
			eventSetting.OccupantSpawnInitialized = true;
			eventSetting.OccupantsSpawned = false;
		} else
		{
			if (!eventSetting.OccupantsSpawned)
			{
				var toBeRemoved = new List<EventOccupantSpawnData>();

				var runtime = eventSetting.GetRuntime(world);
				for (int i = 0; i < eventSetting.ReservedSpawns.Count; i++)
				{
					var spawn = eventSetting.ReservedSpawns[i];

					// Entries with an effect take two steps: at SpawnDelay they pick a position
					// and start the effect, and after ParticleEffectDuration more seconds they
					// place the occupant.
					if (spawn.HasParticleEffect)
					{
						if (spawn.ParticleEffectSpawned)
						{
							// for loaded games
							if (spawn.ActiveParticleEffect == null && !spawn.ParticleEffectSpawnedAfterLoad)
							{
								var state = PCG.CreateState(spawn.Seed, 5);
								var offset = (Vector3)Utilities.RandomUtil.AbsRange(ref state, spawn.Settings.RandomOffset);
								var effect = setting.Occupants.FirstOrDefault(o => o.Occupant == spawn.Settings).EffectPrefab;
								if (effect != null)
									spawn.ActiveParticleEffect = UnityEngine.MonoBehaviour.Instantiate(effect, spawn.SpawnPosition.ToWorldPosition + offset, Quaternion.identity);
								spawn.ParticleEffectSpawnedAfterLoad = true;
							}

							if (runtime >= spawn.SpawnDelay + spawn.ParticleEffectDuration)
							{
								if (spawn.ActiveParticleEffect != null)
									UnityEngine.MonoBehaviour.Destroy(spawn.ActiveParticleEffect, 1.0f);
								// An occupant already at the position is infected instead of a new
								// one being created. If the region is no longer free and nothing
								// stands there, nothing is created, yet the entry is still
								// removed.
								if (spawn.Settings != null)
								{
									if (WorldUtil.GetFieldOccupant(world, spawn.SpawnPosition, out var occupant))
									{
										FieldOccupantSystem.InfectOccupant(occupant, world, FieldOccupantID.None);
									} else
									{
										if (WorldUtil.IsGridRegionFree(world, spawn.SpawnPosition, spawn.Settings.Size, spawn.Settings.Region))
											WorldUtil.CreateFieldOccupant(world, spawn.Settings, spawn.SpawnPosition, FieldOccupantState.Complete, false, spawn.Seed);
									}
								}

								toBeRemoved.Add(spawn);
							}
						} else if (runtime >= spawn.SpawnDelay)
						{
							var positions = world.AnimalRegions[(int)spawn.Settings.Region].Positions;
							// If the random position is not free for poison, the entry stays
							// reserved and a new random position is tried on the next frame.
							var position = positions.RandomElement();
							if (WorldUtil.IsGridRegionFreeForPoison(world, position, spawn.Settings.Size, spawn.Settings.Region))
							{
								spawn.SpawnPosition = position;

								var effect = setting.Occupants.FirstOrDefault(o => o.Occupant == spawn.Settings).EffectPrefab;

								Vector3 offset;
								if (WorldUtil.GetFieldOccupant(world, position, out var occupant))
								{
									// When an occupant already stands here, its ID replaces the
									// seed and its own RandomOffset places the effect.
									spawn.Seed = occupant.ID.ID;
									var state = PCG.CreateState(spawn.Seed, 5);
									offset = (Vector3)Utilities.RandomUtil.AbsRange(ref state, occupant.Settings.RandomOffset);
								} else
								{
									var state = PCG.CreateState(spawn.Seed, 5);
									offset = (Vector3)Utilities.RandomUtil.AbsRange(ref state, spawn.Settings.RandomOffset);
								}
								if (effect != null)
									spawn.ActiveParticleEffect = UnityEngine.MonoBehaviour.Instantiate(effect, spawn.SpawnPosition.ToWorldPosition + offset, Quaternion.identity);
								spawn.ParticleEffectSpawned = true;

							}
						}
					} else
					{
						// Entries without an effect spawn as soon as their delay passes and a
						// random position qualifies; otherwise they retry on the next frame.
						if (runtime >= spawn.SpawnDelay)
						{
							var positions = world.AnimalRegions[(int)spawn.Settings.Region].Positions;
							var position = positions.RandomElement();

							if (WorldUtil.IsGridRegionFreeForPoison(world, position, spawn.Settings.Size, spawn.Settings.Region))
							{
								if (WorldUtil.GetFieldOccupant(world, position, out var occupant))
								{
									FieldOccupantSystem.InfectOccupant(occupant, world, FieldOccupantID.None);
								} else
								{
									WorldUtil.CreateFieldOccupant(world, spawn.Settings, position, FieldOccupantState.Complete, true, 0);
								}
								toBeRemoved.Add(spawn);
							}

						}
					}
				}

				foreach (var spawn in toBeRemoved)
				{
					eventSetting.ReservedSpawns.Remove(spawn);
				}
				// Spawning ends when no reservations remain or runtime reaches Delay + Duration;
				// with a Delay of 5 and a Duration of 10 it stops at 15, and any entries left over
				// are never spawned.
				if (eventSetting.ReservedSpawns.Count == 0 || runtime >= setting.Delay + setting.Duration)
					eventSetting.OccupantsSpawned = true;
			}
		}
	}
	/// <summary>
	/// Once runtime passes the delay, this spawns the healthy, poisoned and hungry workers in a
	/// single frame at random positions in the configured region.
	/// </summary>
	private static void UpdateWorkerSpawn(World world, GlobalEventData eventData)
	{
		var runtime = eventData.GetRuntime(world);

		if (eventData.Config.SpawnWorkers.Enabled && !eventData.WorkersSpawned)
		{
			if (runtime > eventData.Config.SpawnWorkers.Delay)
			{
				var setting = eventData.Config.SpawnWorkers;
				var positions = world.AnimalRegions[(int)setting.Region].Positions;

				var healthyWorkerSpawnAmount = eventData.Data.HealthyWorkerSpawnAmount;
				var poisonedWorkerSpawnAmount = eventData.Data.PoisonedWorkerSpawnAmount;
				var hungryWorkerSpawnAmount = eventData.Data.HungryWorkerSpawnAmount;
				var amount = healthyWorkerSpawnAmount + poisonedWorkerSpawnAmount + hungryWorkerSpawnAmount;

				for (int i = 0; i < healthyWorkerSpawnAmount; i++)
				{
					// The last argument is i / (amount - 1), with i restarting for each group and
					// amount counting all three groups. With 2 healthy and 1 poisoned worker,
					// amount is 3, the healthy ones get 0 and 0.5, and the poisoned one gets 0;
					// the argument is null when the total is 1 or less.
					WorldUtil.CreateWorker(world, setting.Worker, positions.RandomElement().ToVector2, world.BiomeTrack.CurrentBiome, amount <= 1 ? null : i / (float)(amount - 1));
				}
				for (int i = 0; i < poisonedWorkerSpawnAmount; i++)
				{
					var worker = WorldUtil.CreateWorker(world, setting.Worker, positions.RandomElement().ToVector2, world.BiomeTrack.CurrentBiome, amount <= 1 ? null : i / (float)(amount - 1));
					worker.PoisonLevel = 1;
				}
				for (int i = 0; i < hungryWorkerSpawnAmount; i++)
				{
					var worker = WorldUtil.CreateWorker(world, setting.Worker, positions.RandomElement().ToVector2, world.BiomeTrack.CurrentBiome, amount <= 1 ? null : i / (float)(amount - 1));
					worker.HasEaten = false;
				}

				eventData.WorkersSpawned = true;
			}
		}
	}

	private static void UpdateEarthQuakes(World world, GlobalEventData eventData)
	{
		var runtime = eventData.GetRuntime(world);

		// The quake fires once, on the first frame after its delay, with the negated
		// CustomIntensity flag and the Intensity passed together.
		if (eventData.Config.EarthQuake.Enabled && !eventData.EarthQuakeTriggered && runtime > eventData.Config.EarthQuake.Delay)
		{
			AnimalSystem.InitiateQuake(world, eventData.Config.EarthQuake.Type, eventData.Config.EarthQuake.Region,
				true, !eventData.Config.EarthQuake.CustomIntensity, eventData.Config.EarthQuake.Intensity, false);
			eventData.EarthQuakeTriggered = true;
		}
	}
}
