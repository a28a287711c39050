/*
 * Simulates the animal each frame: stat upkeep, heartbeat-driven stat changes, movement decisions
 * from player horn commands and needs, and how those states drive a three-layer Animator. Update
 * is the entry point: it checks for death, applies per-frame upkeep, advances a heartbeat
 * accumulator that runs per-beat upkeep, then UpdateAnimal picks a target state through
 * DecideMovementState and hands it to ApplyMovementState. ApplyMovementState sets animator
 * triggers and then reads the real MovementState back from the playing animation, so
 * TargetMovementState is what the logic wants and MovementState is what is shown. Quakes take two
 * steps: InitiateQuake stores a pending NextQuake, and ExecuteQuake later damages buildings. All
 * shared state lives on world.Animal, and Init has to run before the first Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.HelperStructs;
using MSLib.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using Assets.Scripts.Settings;

public static partial class AnimalSystem
{
    /// <summary>
    /// Cached seconds of one awake phase, in which energy falls from the stop-sleeping threshold to
    /// the start-sleeping threshold while walking. A negative value means InitSleepTimes has not
    /// run yet, which GetEstimatedSleepTimeFromCurrentState checks before using it.
    /// </summary>
    private static float _completeAwakeCycleTime = -1;
    /// <summary>
    /// Cached seconds of one sleep phase, in which energy climbs back across the same gap, plus two
    /// sit/walk transitions. InitSleepTimes sets it together with the awake time.
    /// </summary>
    private static float _completeSleepCycleTime = -1;
    /// <summary>
    /// Fixed number of seconds assumed for one change between sitting and walking in the sleep-time
    /// estimate. It is added both inside the sleep cycle time and again per cycle in the final sum.
    /// </summary>
    private static float _timeFromSitToWalk = 30;

    /// <summary>
    /// Indices into world.Animal.Stats, read from the current settings on every access. Each index
    /// is the ID of its stat setting, and ClampStat and ChangeStat use the same IDs.
    /// </summary>
    public static short Health => Game.Settings.AnimalStatSettings.HealthStat.ID;
    public static short Heartbeat => Game.Settings.AnimalStatSettings.HeartbeatStat.ID;
    public static short Hunger => Game.Settings.AnimalStatSettings.HungerStat.ID;
    public static short Energy => Game.Settings.AnimalStatSettings.EnergyStat.ID;
    public static short Poison => Game.Settings.AnimalStatSettings.PoisonStat.ID;
    public static short Speed => Game.Settings.AnimalStatSettings.AnimalSpeed.ID;
    public static short Trust => Game.Settings.AnimalStatSettings.TrustStat.ID;
    public static short Dung => Game.Settings.AnimalStatSettings.AnimalDung.ID;
    public static short Sneeze => Game.Settings.AnimalStatSettings.AnimalSneeze.ID;

    public static void Init(World world, bool hasBeenLoaded)
    {
        // After loading, each animator layer (0 base, 1 call, 2 neck) resumes at its saved state
        // hash and normalized time, and -1 marks a layer with nothing saved. Each Play is wrapped
        // in its own try, so a hash the animator cannot play only logs and the remaining layers
        // are still restored.
        if (hasBeenLoaded)
        {
            if (world.Animal.AnimationStateBaseLayer != -1)
                try
                {
                    Game.SceneReferences.AnimalAnimator.Play(world.Animal.AnimationStateBaseLayer, 0, world.Animal.AnimationStateTimeBaseLayer);
                } catch (Exception e) { Debug.Log(e); }
        
            if (world.Animal.AnimationStateCallLayer != -1)
                try
                {
                    Game.SceneReferences.AnimalAnimator.Play(world.Animal.AnimationStateCallLayer, 1, world.Animal.AnimationStateTimeCallLayer);
                } catch (Exception e) { Debug.Log(e); }

            if (world.Animal.AnimationStateNeckLayer != -1)
                try
                {
                    Game.SceneReferences.AnimalAnimator.Play(world.Animal.AnimationStateNeckLayer, 2, world.Animal.AnimationStateTimeNeckLayer);
                } catch (Exception e) { Debug.Log(e); }

            // The saved target is read first because ApplyMovementState overwrites
            // TargetMovementState. Applying the saved actual state and then the target sets up the
            // triggers from where the animal was before steering it toward where the logic wanted
            // it.
            AnimalMovementState state = world.Animal.TargetMovementState;
            ApplyMovementState(world, world.Animal.MovementState);
            ApplyMovementState(world, state);

            // Each saved interaction reattaches itself to the world, and only interactions that
            // had already started are made visible again.
            foreach (AnimalWorldInteraction interaction in world.Animal.AnimalWorldInteractions)
            {
                interaction.InitAfterLoad(world);
                interaction.gameObject.SetActive(interaction.Started);
            }
        }
        else
        {
            // A fresh game starts at the normal walk-speed multiplier of 1 with the animal asleep,
            // so the first frames play the sleep animation.
            world.Animal.AnimationSpeed = 1;
            ApplyMovementState(world, AnimalMovementState.Sleeping);
        }
    }

    /// <summary>
    /// Must run once per frame after Init, and the order inside matters: death check, per-frame
    /// upkeep, heartbeat, then the movement decision, which sees this frame's changed stats.
    /// </summary>
    public static void Update(World world)
    {
        // Once the game is over, nothing in the animal simulation advances, including the
        // heartbeat, interactions and the animator state.
        if (world.IsGameOver)
            return;
        
        var animalSettings = Game.Settings.AnimalStatSettings;

        // Update AnimalWorldInteractions
        UpdateAnimalWorldInteractions(world);

        // Check for game over
        if (world.Animal.Stats[Health] <= 0 && !world.Difficulty.NoOnbuDeath)
        {
            // Cause of death is the largest accumulated damage total, and the array order matches
            // the switch below: 0 poison, 1 hunger, 2 energy, 3 health. The strict comparison
            // keeps the earlier entry on a tie, and if no sum is above 0 the index stays -1 and
            // the default text is kept. Example: sums {5, 12, 12, 3} pick index 1, hunger.
            float[] listOfCausedDamage = new[]
            {
                world.Statistics.PoisonDamageStat.Sum,
                world.Statistics.HungerDamageStat.Sum,
                world.Statistics.EnergyDamageStat.Sum,
                world.Statistics.HealthDamageStat.Sum,
            };
            int index = -1;
            float amountOfDamage = 0;
            string causeOfDeath = I2.Loc.LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedDefault");
            for (var i = 0; i < listOfCausedDamage.Length; i++)
            {
                if (listOfCausedDamage[i] > amountOfDamage)
                {
                    index = i;
                    amountOfDamage = listOfCausedDamage[i];
                }
            }

            switch (index)
            {
                case 0: causeOfDeath = I2.Loc.LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedPoison");
                    break;
                case 1: causeOfDeath = I2.Loc.LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedHunger");
                    break;
                case 2: causeOfDeath = I2.Loc.LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedExhaustion");
                    break;
                case 3: causeOfDeath = I2.Loc.LocalizationManager.GetTranslation("MainScene/GameOver/OnbuDiedHealth");
                    break;
            }

            // Nothing returns here, so the rest of this frame's upkeep and movement update still
            // runs after the game-over call.
            world.GameOver(causeOfDeath);
        }

        // Update stats
        if (!Game.Data.DebugData.NoAnimalUpkeep)
        {
            // Both calls are skipped by the debug no-upkeep flag, which also skips the
            // per-heartbeat upkeep below and makes DecideMovementState accept every command.
            UpdateAnimalUpkeep(world, animalSettings);
            UpdateBiomeEventBasedUpkeep(world);
        }


        // Update heartbeat
        HeartbeatTrend trend = animalSettings.HeartbeatTrends[(byte)world.Animal.MovementState];
        // The heartbeat target comes from the current actual movement state, indexed by the enum's
        // byte value, and is shifted by status effects. The rate moves toward it at TrendSpeed BPM
        // per second. Example: current 60, target 40, TrendSpeed 5, dt 0.1 gives 59.5.
        float TargetBPM = trend.TargetBpm + StatusEffectSystem.GetHeartbeatTrendChange(world);
        world.Animal.Stats[Heartbeat] = Mathf.MoveTowards(world.Animal.Stats[Heartbeat], TargetBPM, trend.TrendSpeed * world.Time.DeltaTime);

        // Update onbu
        float secondsPerHeartbeat = 60 / world.Animal.Stats[Heartbeat];
        // This is the fraction of one beat that passed this frame. At 60 BPM a beat lasts 1
        // second, so dt 0.5 adds 0.5. At 0 BPM the float division gives infinite seconds per beat,
        // and the fraction becomes 0.
        float heartbeatPerSec = world.Time.DeltaTime / secondsPerHeartbeat;

        // Status effects that change heartbeat efficiency speed up or slow down the beats, and
        // with them every per-beat stat change.
        world.Animal.ProgressToNextHeartbeat += heartbeatPerSec * StatusEffectSystem.GetEfficiencyModifier(world, Heartbeat);
        // At most one beat fires per frame. Subtracting 1 instead of resetting keeps leftover
        // progress, so a long frame that pushes the value past 2 is caught up over the following
        // frames.
        if (world.Animal.ProgressToNextHeartbeat >= 1)
        {
            // The heartbeat sound and LastHeartbeatTime fire on every beat, even when upkeep is
            // disabled by the debug flag.
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.Heartbeat, Vector3.zero);
            world.Animal.LastHeartbeatTime = world.Time.Time;

            if (!Game.Data.DebugData.NoAnimalUpkeep)
            {
                UpdateAnimalUpkeepHeartbeat(world, animalSettings);
            }

            world.Animal.ProgressToNextHeartbeat--;
        }

        // Runs after all stat changes of this frame, so the movement decision and the clamping
        // inside it see the updated values.
        UpdateAnimal(world);
    }

    /// <summary>
    /// Feeds the animal from the current biome event's resources and applies the per-second stat
    /// changes of active status effects.
    /// </summary>
    private static void UpdateBiomeEventBasedUpkeep(World world)
    {
        // An event only counts while the animal's current map tile lies inside it. Otherwise the
        // consumption block is skipped, but status effects still apply.
        var biomeEvent = WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile) ? world.BiomeTrack.CurrentBiomeEvent : null;
        // Consumption stops for good for this event once ResourceConsumed is set to true at the
        // end of a frame with nothing left.
        if (biomeEvent != null && biomeEvent.AnimalStatResources.Enabled && world.BiomeTrack.ResourceConsumed == false 
                               && ConditionHelper.AreValid(biomeEvent.AnimalStatResources.ConditionStates, world))
        {
            // depleted stays true only if every resource failed its check, so an event with an
            // empty StatResources list counts as depleted on the first frame.
            bool depleted = true;
            bool shouldTriggerEvent = false;
            foreach (AnimalStatResource statResource in biomeEvent.AnimalStatResources.StatResources)
            {
                // Update ressource
                float resourceConsumation = statResource.ConsumationPerSecond * world.Time.DeltaTime;
                // The check uses the shared ConsumedResource before this frame's amount is added,
                // so the last frame can take a little more than AvailableResource. Every resource
                // adds into the same counter, and the consumed amount goes straight into the
                // matching stat.
                if (statResource.AvailableResource - world.BiomeTrack.ConsumedResource >= 0)
                {
                    depleted = false;
                    world.BiomeTrack.ConsumedResource += resourceConsumation;

                    // Triggers once the consumed fraction reaches the configured share. Example:
                    // available 10, consumed 7, needed 0.7 gives 0.7, which triggers.
                    shouldTriggerEvent |= world.BiomeTrack.ConsumedResource / statResource.AvailableResource >=
                        biomeEvent.AnimalStatResources.NeededConsumationForTrigger;
                    ChangeStat(world, statResource.Status.ID, resourceConsumation);
                }
            }

            // Scheduled on every frame that meets this condition while the outer block runs, and
            // ResourceInEffect is set at the same time.
            if (biomeEvent.AnimalStatResources.EventOnConsumation != null && (shouldTriggerEvent || depleted))
            {
                GlobalEventSystem.ScheduleEvent(world, biomeEvent.AnimalStatResources.EventOnConsumation);
                world.BiomeTrack.ResourceInEffect = true;
            }

            // Setting this to true also tells DecideMovementState that the event has no food left
            // to eat.
            world.BiomeTrack.ResourceConsumed = depleted;
        }
        
        // Status Effects that apply over time...
        foreach (var statusEffect in world.StatusEffects.ActiveEffects)
        {
            // Status effects change stats every frame whether or not a biome event applies, scaled
            // by frame time and, inside ChangeStat, by the efficiency modifier.
            if (statusEffect.Setting.ChangeAnimalStats.Enabled)
            {
                foreach (var statResource in statusEffect.Setting.ChangeAnimalStats.StatChanges)
                {
                    ChangeStat(world, statResource.Status.ID, statResource.ChangePerSecond * world.Time.DeltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Marked unsafe because it walks the raw Field array by pointer to find plants to infect.
    /// </summary>
    private static unsafe void UpdateAnimalUpkeep(World world, AnimalStatSettings settings)
    {
        // Spawn poison plants
        if (world.Animal.Stats[Poison] >= settings.PoisonThresholdToInfectPlants)
        {
            // The countdown only runs while poison is at or above the threshold. Below it the
            // remaining time stays frozen until poison rises again.
            world.Animal.TimeToNextPoisonPlantSpawn -= world.Time.DeltaTime;
            if (world.Animal.TimeToNextPoisonPlantSpawn <= 0)
            {
                List<FieldOccupant> possibleGrass = new();

                // The random roll only gates the grid scan. When the roll fails, possibleGrass
                // stays empty and the code falls through to the branch below that places a poison
                // plant.
                if (Random.Range(0f, 1f) <= settings.InfectProbability)
                {
                    // The pointer moves one Field per cell with y as the inner loop, so this
                    // relies on world.Fields holding GridWidth times GridHeight cells laid out
                    // x-major.
                    Field* field = world.Fields;
                    for (int x = 0; x < world.GridWidth; x++)
                    {

                        for (int y = 0; y < world.GridHeight; y++)
                        {

                            if (WorldUtil.GetFieldOccupant(world, field->OccupantID, out FieldOccupant occupant) &&
                                occupant.HasFunction(PlantFunction.Infectable))
                            {
                                possibleGrass.Add(occupant);
                            }

                            field++;
                        }
                    }
                }

                if (possibleGrass.Count > 0)
                {
                    // Picks one infectable occupant with chance weighted by its Susceptibility
                    // setting, seeded from the hash of the current game time.
                    FieldOccupant plantToInfect = possibleGrass.RandomItemProbability(o => o.Settings.Plant.Infectable.Susceptibility, world.Time.Time.GetHashCode());

                    FieldOccupantSystem.InfectOccupant(plantToInfect, world);
                }
                else
                {
                    // When nothing can be infected, candidate spots are taken from the positions
                    // of animal region 0.
                    GridPosition[] regioMask = world.AnimalRegions[0].Positions;

                    GridPosition pos = default;
                    var occsettings = settings.PoisonPlantOccupants.RandomElement();

                    int attempts = 0;
                    // The post-increment check lets the body run 11 times (attempts 0 to 10). If
                    // no free spot turns up, pos is simply the last one tried.
                    do
                    {
                        pos = regioMask.RandomElement();
                        if (WorldUtil.IsGridRegionFreeForPoison(world, pos, occsettings.Size, occsettings.Region))
                            break;
                    } while (attempts++ < 10);

       
                    // The radius-20 search around pos decides the real location. The loop above
                    // only supplies its starting point.
                    if (WorldUtil.FindRegionInRadiusForPoison(world, pos, default(GridPosition), 20, occsettings.Size, occsettings.Region, out GridPosition location))
                    {
                        
                        // If the found spot already has an occupant, that occupant is infected
                        // instead of placing a new poison plant on top of it.
                        if (WorldUtil.GetFieldOccupant(world, location, out FieldOccupant occ))
                        {
                            FieldOccupantSystem.InfectOccupant(occ, world);
                        }else
                        {
                            WorldUtil.CreateFieldOccupant(world, occsettings, location, FieldOccupantState.Complete, false, 0);
                        }
                    }
                }

                // The interval restarts after every expiry, whether or not anything was infected
                // or placed.
                world.Animal.TimeToNextPoisonPlantSpawn = settings.PoisonPlantSpawnInterval.Random();
            }
        }
        
        var biome = BiomeSystem.GetCurrentBiome(world);
        
        // The next shake time is pushed forward even if InitiateQuake declines because of cooldown
        // or an already pending quake, so a declined shake waits a full interval.
        if (world.Animal.Stats[Trust] < settings.LowTrustShakeThreshold && world.Time.Time >= world.Animal.NextLowTrustShakeTime)
        {
            
            InitiateQuake(world, AnimalQuakeType.ShakeLowTrust);
            world.Animal.NextLowTrustShakeTime = world.Time.Time + settings.LowTrustShakeInterval.Random();
        }
        
        //Sneezy
        ChangeStat(world, Sneeze, biome.SneezinessPerSecond * world.Time.DeltaTime);
        // Sneeze builds up from the biome. From 1 upward InitiateQuake is called every frame, but
        // its pending-quake check drops repeats until ExecuteQuake resets Sneeze to 0.
        if (world.Animal.Stats[Sneeze] >= 1)
        {
            
            InitiateQuake(world, AnimalQuakeType.Sneeze);
        }
    }

    /// <summary>
    /// Runs once per heartbeat, so all amounts here are per beat and scale with heart rate. The
    /// order matters: needs change first, then reactions, then damage and trust.
    /// </summary>
    private static void UpdateAnimalUpkeepHeartbeat(World world, AnimalStatSettings settings)
    {
        // Starts true when trust is high. Any need reaction that fires this beat clears it, so a
        // high-trust message never shows in the same beat as a complaint.
        bool postiveIsHigh = world.Animal.Stats[Trust] >= settings.TrustReactionThresholdHigh;

        // Food processed per beat is capped by what is left. Example: hunger 0.02 and a setting of
        // 0.05 process 0.02, so hunger cannot go below 0 from this step.
        float foodProcessed = Mathf.Min(world.Animal.Stats[Hunger], settings.HungerDamagePerHeartbeat);
        // Dung grows by processed food over FoodProcessedToPoop. At 1 or more one unit is removed,
        // except while sleeping, when dung keeps building until the animal wakes.
        ChangeStat(world, Dung, foodProcessed / settings.FoodProcessedToPoop);
        if (world.Animal.Stats[Dung] >= 1 && world.Animal.MovementState != AnimalMovementState.Sleeping)
        {
            world.Animal.Stats[Dung]--;
            world.Animal.LastPoopTime = world.Time.Time;

            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionPoop);
        }

        // Hunger is not drained while eating or while a thrown food portion is active, though dung
        // still grows from the processed amount.
        if (world.Animal.MovementState != AnimalMovementState.Eating && world.Animal.FoodThrowStarted == false)
        {
            ChangeStat(world, Hunger, -foodProcessed);
        }

        // Energy goes up only while sleeping, falls faster while running, and falls at the base
        // rate in every other state.
        if (world.Animal.MovementState == AnimalMovementState.Sleeping)
        {
            ChangeStat(world, Energy, settings.EnergyIncreasePerHeartbeatSleeping);
        }
        else if (world.Animal.MovementState == AnimalMovementState.Running)
        {
            ChangeStat(world, Energy, -settings.EnergyRunningDamagePerHeartbeat);
        }
        else
        {
            ChangeStat(world, Energy, -settings.EnergyDamagePerHeartbeat);
        }

        // Each reaction notification has its own cooldown time, drawn at random from its interval.
        // The sleepy reaction is held back while eating or during a food throw.
        if (world.Time.Time >= world.Animal.NextEnergyReactionTime &&
            world.Animal.Stats[Energy] <= settings.EnergyReactionThreshold && world.Animal.MovementState != AnimalMovementState.Eating
            && world.Animal.FoodThrowStarted == false
        )
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionSleepy);
            world.Animal.NextEnergyReactionTime =
                world.Time.Time + settings.EnergyReactionInterval.Random();
            
            postiveIsHigh = false;
        }

        if (world.Time.Time >= world.Animal.NextHungerReactionTime &&
            world.Animal.Stats[Hunger] <= settings.HungerReactionThreshold  && world.Animal.MovementState != AnimalMovementState.Sleeping
        )
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionHungry);
            world.Animal.NextHungerReactionTime =
                world.Time.Time + settings.HungerReactionInterval.Random();
            
            postiveIsHigh = false;
        }

        //Convert the poisonamounnt to someting small for the poison state of onbu 
        ChangeStat(world, Poison,
            BiomeSystem.ConvertToAnimalPoisonGain(world, BiomeSystem.GetPoisonAmount(world)));
        // The poison gain comes from the current biome's poison level, converted into a small
        // per-beat amount before the check.
        if (world.Time.Time >= world.Animal.NextPoisonReactionTime && world.Animal.Stats[Poison] >= settings.PoisonReactionThreshold)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionPoisoned);
            world.Animal.NextPoisonReactionTime =
                world.Time.Time + settings.PoisonReactionInterval.Random();
            
            postiveIsHigh = false;
        }

        if (world.Time.Time >= world.Animal.NextHealthReactionTime &&
            world.Animal.Stats[Health] <= settings.HealthReactionThreshold)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionLowHealth);
            world.Animal.NextHealthReactionTime =
                world.Time.Time + settings.HealthReactionInterval.Random();
            
            postiveIsHigh = false;
        }

        // When the trust timer is due, high trust wins if no need reaction fired this beat,
        // otherwise the low-trust message shows only below the low threshold. The timer restarts
        // either way.
        if (world.Time.Time >= world.Animal.NextTrustReactionTime)
        {
            if (postiveIsHigh)
            {
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionHighTrust);
            }
            else if (world.Animal.Stats[Trust] < settings.TrustReactionThresholdLow)
            {
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionLowTrust);
            }

            world.Animal.NextTrustReactionTime =
                world.Time.Time + settings.TrustReactionInterval.Random();
        }

        // Apply damage / Health regeneration
        if (world.Animal.Stats[Hunger] < settings.HungerThresholdToTakeDamage)
        {
            // Damage is logged before it is applied, and these totals pick the cause of death in
            // Update. The log records the raw setting, while ChangeStat scales the health loss by
            // the efficiency modifier.
            world.Statistics.HungerDamageStat.Add(settings.HungerHealthDamagePerHeartbeat, world.Time.Time);

            ChangeStat(world, Health, -settings.HungerHealthDamagePerHeartbeat);

            // Trust only suffers from hunger if the player had overridden the animal's hunger with
            // a horn command.
            if (world.Animal.HungerOverridden)
            {
                ChangeStat(world, Trust, -settings.HungerTrustDamagePerHeartbeat);
            }
        }
        else if (world.Animal.Stats[Hunger] > settings.HungerThresholdPositive)
        {
            // Hunger between the damage threshold and the positive threshold changes nothing.
            // Above it, trust rises and health regenerates only while resting or sleeping.
            ChangeStat(world, Trust, settings.HungerTrustGainPerHeartbeat);

            if (world.Animal.MovementState == AnimalMovementState.Resting)
            {
                ChangeStat(world, Health, settings.HealthGainPerHeartbeatResting);
            }
            else if (world.Animal.MovementState == AnimalMovementState.Sleeping)
            {
                ChangeStat(world, Health, settings.HealthGainPerHeartbeatSleeping);
            }
        }

        // Energy follows the same pattern as hunger: damage and logging below one threshold, an
        // extra trust loss when overridden, a trust gain above the positive threshold.
        if (world.Animal.Stats[Energy] < settings.EnergyThresholdToTakeDamage)
        {
            world.Statistics.EnergyDamageStat.Add(settings.EnergyHealthDamagePerHeartbeat, world.Time.Time);

            ChangeStat(world, Health, -settings.EnergyHealthDamagePerHeartbeat);

            if (world.Animal.EnergyOverridden)
            {
                ChangeStat(world, Trust, -settings.EnergyTrustDamagePerHeartbeat);
            }
        }
        else if (world.Animal.Stats[Energy] > settings.EnergyThresholdPositive)
        {
            ChangeStat(world, Trust, settings.EnergyTrustGainPerHeartbeat);
        }

        // Poison above its threshold costs both health and trust each beat, whatever the movement
        // state.
        if (world.Animal.Stats[Poison] > settings.PoisonThresholdToTakeDamage)
        {
            world.Statistics.PoisonDamageStat.Add(settings.PoisonHealthDamage, world.Time.Time);

            ChangeStat(world, Health, -settings.PoisonHealthDamage);
            ChangeStat(world, Trust, -settings.PoisonTrustDamage);
        }

        // Health itself also moves trust: up above the positive threshold, down below the damage
        // threshold, and not at all between them.
        if (world.Animal.Stats[Health] > settings.HealthThresholdPositive)
        {
            ChangeStat(world, Trust, settings.HealthTrustGainPerHeartbeat);
        }
        else if (world.Animal.Stats[Health] < settings.HealthThresholdToTakeDamage)
        {
            ChangeStat(world, Trust, -settings.HealthTrustDamagePerHeartbeat);
        }
        
        // A bonus trust gain per beat when all four stats are in their good ranges at once, on top
        // of the separate gains above.
        if (world.Animal.Stats[Health] > settings.CombinedHealthThreshold &&
            world.Animal.Stats[Hunger] > settings.CombinedHungerThreshold &&
            world.Animal.Stats[Energy] > settings.CombinedEnergyThreshold &&
            world.Animal.Stats[Poison] < settings.CombinedPoisonThreshold)
        {
            ChangeStat(world, Trust, settings.CombinedTrustGainPerHeartbeat);
        }
    }

    private static void UpdateAnimal(World world)
    {
        // These per-frame outputs are cleared before deciding. DecideMovementState,
        // AcceptHornCommand and RefuseHornCommand may set them again, and ApplyMovementState reads
        // them in the same call.
        world.Animal.LastCommandRejectedReason = null;
        world.Animal.PlayAcceptAnimation = false;
        world.Animal.PlayRefuseAnimation = false;

        AnimalMovementState movementState = DecideMovementState(world);

        // A horn command is used for exactly one decision and then cleared, so it has to be sent
        // again to be checked again.
        world.Animal.LastHornCommand = AnimalMovementState.None;

        // An accepted command is finished once the animator's actual state matches it. That clears
        // the pending command and the rejection cooldown start.
        if (world.Animal.MovementState == world.Animal.LastAcceptedCommand)
        {
            world.Animal.LastCommandRejectedTime = 0;
            world.Animal.LastAcceptedCommand = AnimalMovementState.None;
        }

        ApplyMovementState(world, movementState);

        AnimalStatSetting[] allStats = Game.Settings.AnimalStats;
        // Every stat is clamped once per frame, after all changes. This assumes the settings array
        // lines up with the Stats array by index, since ClampStat writes through each setting's
        // ID.
        for (var i = 0; i < world.Animal.Stats.Length; i++)
        {
            AnimalStatSetting statSetting = allStats[i];
            ClampStat(world, statSetting);
        }
    }

    private static void SetRejection(World world, NotificationSetting rejectReason, AnimalMovementState horncommand)
    {
        if (horncommand != AnimalMovementState.None)
        {
            world.Animal.LastCommandRejectedTime = world.Time.Time;
            world.Animal.LastCommandRejectedReason = rejectReason;
        }
    }

    /// <summary>
    /// Ordered rules where the first match wins: debug mode, zero energy, horn command handling,
    /// pending command, quakes, then the animal's own needs. It returns the new target state and
    /// may change override and forced flags on the animal.
    /// </summary>
    private static AnimalMovementState DecideMovementState(World world)
    {
        // Less important action priority (will not send notifications for rejection)
        bool shouldSend = true;

        var animalSettings = Game.Settings.AnimalStatSettings;
        var anim = world.Animal;

        // Fixed thresholds for being too tired, hungry or near death. The dying flag is always
        // false when animal death is turned off.
        bool onbuIsTired = anim.Stats[Energy] < animalSettings.EnergyThresholdToStopMoving;
        bool onbuIsHungry = anim.Stats[Hunger] < animalSettings.HungerThresholdToLooseTrust;
        bool onbuIsDying = !world.Difficulty.NoOnbuDeath &&
                           anim.Stats[Health] < animalSettings.HealthThresholdToStopMoving;

        // previousState is the last target, not the state the animator shows, so the rules keep
        // steering toward the same goal across frames.
        AnimalMovementState command = anim.LastHornCommand;
        AnimalMovementState previousState = anim.TargetMovementState;
        NotificationSetting hornRejectReason = null;

        // With upkeep disabled, any command is taken without a trust roll or notification, and
        // otherwise only quake shaking and the return from it change the state.
        if (Game.Data.DebugData.NoAnimalUpkeep)
        {
            if (command != AnimalMovementState.None)
            {
                // Accept every command
                return command;
            }

            if (anim.NextQuake.ShouldTriggerQuake &&
                anim.NextQuake.Type == AnimalQuakeType.ShakeLowTrust)
            {
                // Shake when trust is low
                return AnimalMovementState.Shaking;
            }

            // After a shake the animal goes back to the state stored when the quake was started.
            if (anim.TargetMovementState == AnimalMovementState.Shaking)
            {
                return anim.NextQuake.PreviousMovementState;
            }

            return previousState;
        }

        // Determine if current biomeEvent has food at the moment
        BiomeEventSetting biomeEventSetting = null;
        // Event food only counts while the animal is inside an event whose stat resources are
        // enabled.
        if (world.BiomeTrack.CurrentBiomeEvent != null &&
            WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile) &&
            world.BiomeTrack.CurrentBiomeEvent.AnimalStatResources.Enabled)
            biomeEventSetting = world.BiomeTrack.CurrentBiomeEvent;

        bool currentBiomeEventHasFunnyFood = biomeEventSetting != null && biomeEventSetting.AnimalStatResources.StatResources.Has(Hunger);

        bool EnergyCanBeConsumedForFood = biomeEventSetting != null && biomeEventSetting.AnimalStatResources.StatResources.Has(Energy);
    
        // The event's automatic consumption level raises the thresholds when it is higher.
        // Example: auto-eat at 0.3 and an event value of 0.5 makes the animal eat by itself from
        // hunger 0.5 and down.
        var hungerStat = currentBiomeEventHasFunnyFood ? Mathf.Max(biomeEventSetting.AnimalStatResources.StatResources.GetMaxAutoConsumation(Hunger), animalSettings.HungerThresholdToEatByItself) : animalSettings.HungerThresholdToEatByItself;
        var energyStat = EnergyCanBeConsumedForFood ? Mathf.Max(biomeEventSetting.AnimalStatResources.StatResources.GetMaxAutoConsumation(Energy), animalSettings.EnergyThresholdToStartSleeping) : animalSettings.EnergyThresholdToStartSleeping;

        bool HungryEnough = anim.Stats[Hunger] <= hungerStat;
        bool TiredEnough = anim.Stats[Energy] <= energyStat;

        // Forced eating and forced sleeping end once the stat is full.
        if (anim.Stats[Hunger] >= 1)
        {
            anim.ForcedEating = false;
        }

        if (anim.Stats[Energy] >= 1)
        {
            anim.ForcedSleeping = false;
        }

        // Zero energy beats everything, including a pending accepted command. Any given command is
        // recorded as rejected without calling RefuseHornCommand, so no spam counter or trust loss
        // follows.
        if (anim.Stats[Energy] <= 0)
        {
            // Stop overriding energy
            anim.EnergyOverridden = false;
            SetRejection(world,
                Game.Settings.Notifications.OnbuRejectionNoEnergy, command);
            return AnimalMovementState.Sleeping;
        }

        // Overrides lapse once no command has been accepted for CommandListeningTime seconds.
        if (world.Time.Time - anim.LastCommandAcceptedTime > Game.Settings.AnimalStatSettings.CommandListeningTime)
        {
            // Stop (energy)overriding when you havent been listening for a while
            anim.EnergyOverridden = false;
            anim.HungerOverridden = false;
        }

        // Decide if an attempted horn command to switch the movement state should be accepted
        if (command != AnimalMovementState.None)
        {
            // Stop (overriding) if player 'listens' again
            anim.EnergyOverridden = false;
            anim.HungerOverridden = false;

            // Get the trust check range for the given command type
            AnimalHornCommand info = Game.Settings.HornCommands.FirstOrDefault(c => c.DesiredMovementState == command);
            // A command without a matching horn setting gets the range 0 to 0, so the roll of 0
            // passes whenever trust is at least 0.
            Range trustCheckRange = info != null ? info.GetTrustCheckRange(world) : new Range { Min = 0, Max = 0 };

            // Determine if command requires different hunger and energy states, override it if necessary
            bool forceHunger = false;
            bool forceEnergy = false;
            bool forcedEating = false;
            bool forcedSleeping = false;


            // Sleeping gets accepted when low on Energy
            if (onbuIsTired)
            {
                // Onbu is too tired to refuse sleeping
                hornRejectReason = Game.Settings.Notifications.OnbuRejectionLowEnergy;

                // When tired, any command other than sleep (or, while awake, rest) is accepted as
                // an energy override, which costs trust on acceptance.
                if (previousState == AnimalMovementState.Sleeping)
                {
                    // But won't accept another sleep command (would interrupt the current WakeUp animation)
                    forceEnergy = command != AnimalMovementState.Sleeping;
                }
                else
                {
                    // Doesnt allow stop sleeping
                    forceEnergy = command != AnimalMovementState.Sleeping && command != AnimalMovementState.Resting;
                }
            }

            // Only the first matching hunger case applies. A full stomach refuses eating silently,
            // a nearly full one makes eating forced, and hunger with event food available turns
            // non-eating commands into overrides.
            if (anim.Stats[Hunger] >= 1.0f && command == AnimalMovementState.Eating)
            {
                hornRejectReason = Game.Settings.Notifications.OnbuRejectionTooMuchFood;
                shouldSend = false;
            }
            else if (anim.Stats[Hunger] >= animalSettings.HungerThresholdToStopEatByItself)
            {
                forcedEating = command == AnimalMovementState.Eating;
            }
            else if (onbuIsHungry && currentBiomeEventHasFunnyFood)
            {
                forceHunger = previousState != AnimalMovementState.Sleeping && command != AnimalMovementState.Eating;
                if (forceHunger)
                {
                    hornRejectReason = Game.Settings.Notifications.OnbuRejectionLowFood;
                }
            }

            else if (anim.Stats[Hunger] <= 0.0f)
            {
                hornRejectReason = Game.Settings.Notifications.OnbuRejectionNoFood;
            }

            // Overrriding energy

            // Cant overdrive sleeping
            if (anim.Stats[Energy] >= 1.0f && command == AnimalMovementState.Sleeping)
            {
                // Sleep with full energy is refused without the trust roll, because shouldSend is
                // false.
                hornRejectReason = Game.Settings.Notifications.OnbuRejectionTooMuchEnergy;
                shouldSend = false;
            }
            // Onbu wants to continue sleeping (hysteresis)
            else if (anim.Stats[Energy] >= animalSettings.EnergyThresholdToStopSleeping - 0.05f)
            {
                // Hysteresis of 0.05 below the stop-sleeping threshold. Example: threshold 0.8
                // means a sleep command from 0.75 upward counts as forced sleeping and costs trust
                // when accepted.
                forcedSleeping = command == AnimalMovementState.Sleeping;
            }
            else if (((anim.Stats[Energy] < animalSettings.EnergyThresholdToStopSleeping) && EnergyCanBeConsumedForFood) ||
                     (anim.Stats[Energy] < animalSettings.EnergyThresholdToStopSleeping) && previousState == AnimalMovementState.Sleeping)
            {
                // Allow user to get onbu to sleep
                forceEnergy = command != AnimalMovementState.Sleeping;
            }

            // Check if we are already following a horn command, and the received command is opposed to it (can be skipped in debug)
            if (anim.LastAcceptedCommand != AnimalMovementState.None &&
                anim.LastAcceptedCommand != anim.MovementState)
            {
                // While an earlier accepted command is still playing out, sending it again
                // refreshes its accepted time. Any other command is recorded as rejected without
                // RefuseHornCommand, and the earlier command stays the target with no trust roll.
                if (command == anim.LastAcceptedCommand)
                {
                    anim.LastCommandAcceptedTime = world.Time.Time;
                }
                else
                {
                    SetRejection(world,
                        Game.Settings.Notifications.OnbuRejectionAlreadyFollowing, command);
                }

                // We are already following an accepted horn command, keep accepting it!
                return anim.LastAcceptedCommand;
            }

            // Make sure already eating animals cannot eat again (when they dont have enough food from the biome event)
            if (command == AnimalMovementState.Eating &&
                (!currentBiomeEventHasFunnyFood || (currentBiomeEventHasFunnyFood && world.BiomeTrack.ResourceConsumed)))
            {
                // An eat command is refused when there is no event food or it is used up, and
                // otherwise any command is refused while thrown food is being eaten.
                shouldSend = false;
                hornRejectReason = Game.Settings.Notifications.OnbuRejectionCannotReachFood;
            }
            //Dont Do anything if his eating from a horn he just threw
            else if(anim.FoodThrowStarted) {
                shouldSend = false;
                hornRejectReason = Game.Settings.Notifications.OnbuRejectionEating;
            }
            
            // Make sure onbu wont walk/run if it close to death
            if (onbuIsDying)
            {
                // Near death, walk and run commands are refused before the trust roll.
                if (command == AnimalMovementState.Walking || command == AnimalMovementState.Running)
                {
                    hornRejectReason = Game.Settings.Notifications.OnbuRejectionLowHealth;
                    shouldSend = false;
                }
            }

            // Rolls whether the player trusts the Onbu enough to accept the command
            bool debugIgnoresRejects = Game.Data.DebugData.NoAnimalUpkeep ||
                                       anim.LastCommandRejectedTime +
                                       animalSettings.CommandRejectedCooldown < world.Time.Time;
            // The command needs a value drawn from the trust range that is at or below current
            // trust, and the rejection cooldown must have run out. Example: range 0.2 to 0.6 and
            // trust 0.5 succeed when the draw is 0.5 or less.
            if (shouldSend && trustCheckRange.Random() <= anim.Stats[Trust] && debugIgnoresRejects)
            {
                AcceptHornCommand(world, command, forceEnergy, forceHunger, forcedEating, forcedSleeping);
                return command;
            }

            // Refuse the command the player vainly gave
            RefuseHornCommand(world, command, hornRejectReason);

            // Cant rebel against energy debt, else they would wouldnt pass out but keep walking while at 0 energy (which would result in instant death)
            if (!shouldSend)
            {
                forcedEating = false;
                forcedSleeping = false;

                forceHunger = false;
                forceEnergy = false;
            }
        }

        // Keep the original movement state while an accepted command is still pending
        if (anim.LastAcceptedCommand != AnimalMovementState.None &&
            anim.LastAcceptedCommand != anim.MovementState)
        {
            // While an accepted command has not yet reached the animator, the target stays
            // unchanged.
            return previousState;
        }
        
        // A pending low-trust quake turns into the shake state. Its damage follows later from
        // SetMovementStateBasedOnAnimation once the shake animation plays.
        if (anim.NextQuake.ShouldTriggerQuake && anim.NextQuake.Type == AnimalQuakeType.ShakeLowTrust)
        {
            // Shake when trust is low
            return AnimalMovementState.Shaking;
        }

        if (anim.TargetMovementState == AnimalMovementState.Shaking)
        {
            return anim.NextQuake.PreviousMovementState;
        }

        // Check if already sleeping, should return to walking?
        if (previousState == AnimalMovementState.Sleeping)
        {
            // Sleep ends at the stop threshold, unless forced sleeping or an energy override holds
            // it. Forced sleep ends only at full energy.
            if ((!anim.ForcedSleeping && !anim.EnergyOverridden && anim.Stats[Energy] >= animalSettings.EnergyThresholdToStopSleeping) 
                || (anim.ForcedSleeping && anim.Stats[Energy] >= 1f))
            {
                anim.ForcedSleeping = false;
                return AnimalMovementState.Walking;
            }
        }

        // Check if tired
        if ((!anim.EnergyOverridden && (TiredEnough || (EnergyCanBeConsumedForFood && TiredEnough))) 
            || previousState == AnimalMovementState.Sleeping)
        {
            // Being tired enough sends the animal to sleep unless energy is overridden. A sleeping
            // animal stays asleep here, because waking was only possible through the check above.
            return AnimalMovementState.Sleeping;
        }

        // check if hungry
        if (!anim.HungerOverridden && currentBiomeEventHasFunnyFood && world.BiomeTrack.ResourceConsumed == false)
        {
            // Eating starts or continues only while event food remains and hunger is not
            // overridden.
            if (previousState == AnimalMovementState.Eating || HungryEnough || anim.ForcedEating)
            {
                return AnimalMovementState.Eating;
            }
        }

        // Check if rest requested and if the Onbu needs to rest
        if ((anim.RestRequested && anim.TimeUntilRested < world.Time.Time)
            || (!anim.RestRequested && previousState == AnimalMovementState.Resting && anim.Stats[Health] > animalSettings.HealthThresholdToStopMoving))
        {
            // A requested rest ends when its timer passes. A rest the animal chose itself ends
            // once health is back above the stop-moving threshold.
            anim.RestRequested = false;
            return AnimalMovementState.Walking;
        }

        // Check if Onbu was eating already, should return to walking
        if (previousState == AnimalMovementState.Eating &&
            (currentBiomeEventHasFunnyFood && world.BiomeTrack.ResourceConsumed ||
             !currentBiomeEventHasFunnyFood || anim.Stats[Hunger] >= animalSettings.HungerThresholdToStopEatByItself && !anim.ForcedEating))
        {
            // Eating stops when the food is gone or the animal is full, unless eating is forced.
            // Eating while sitting leads to rest instead of walking.
            anim.ForcedEating = false;
            if (Game.SceneReferences.AnimalAnimator.GetCurrentAnimatorStateInfo(0).IsName("Onbu_EatSitting"))
            {
                return AnimalMovementState.Resting;
            }

            return AnimalMovementState.Walking;
        }
        
        // Check if should rest or is sick
        if ((anim.RestRequested && anim.TimeUntilRested > world.Time.Time) 
            || (!anim.EnergyOverridden && onbuIsTired && previousState != AnimalMovementState.Sleeping) 
            || onbuIsDying)
        {
            // Rest is chosen while a requested rest is running, when tired and not overridden, or
            // when dying.
            return AnimalMovementState.Resting;
        }

        return previousState;
    }

    /// <summary>
    /// Applies the effects of an accepted command: stores the override and forced flags, charges
    /// trust for them, starts a rest timer if needed, and marks the command as pending.
    /// </summary>
    private static void AcceptHornCommand(World world, AnimalMovementState hornCommand, bool energyOverride,
        bool hungerOverride, bool forcedEating, bool forcedSleeping)
    {
        Animal animal = world.Animal;
        AnimalStatSettings settings = Game.Settings.AnimalStatSettings;

        // Read before anything changes, so the wake-up penalty below looks at the target the
        // command interrupts.
        AnimalMovementState currentStatus = animal.TargetMovementState;

        animal.CommandRejectedCounter = 0;
        animal.EnergyOverridden = energyOverride;
        animal.HungerOverridden = hungerOverride;
        animal.ForcedEating = forcedEating;
        animal.ForcedSleeping = forcedSleeping;
        animal.LastCommandRejectedReason = null;
        
        // Energy and hunger costs add up, so a command that overrides both loses trust twice.
        if (energyOverride || forcedSleeping)
        {
            ChangeStat(world, Trust, -settings.EnergyOverrideTrustDamage);
        }

        if (hungerOverride || forcedEating)
        {
            ChangeStat(world, Trust, -settings.HungerOverrideTrustDamage);
        }

        // Any accepted command while the target is sleep costs extra trust if energy is still at
        // or below the stop-sleeping threshold.
        if (currentStatus == AnimalMovementState.Sleeping)
        {
            if (animal.Stats[Energy] <= settings.EnergyThresholdToStopSleeping)
            {
                ChangeStat(world, Trust, -settings.WakeUpTrustDamage);
            }
        }
        
        if (hornCommand == AnimalMovementState.Resting)
        {
            // A rest command holds the animal at rest until this time, and DecideMovementState
            // then returns it to walking.
            animal.TimeUntilRested = world.Time.Time + settings.EnergyTimeToRestIfToldTo;
            animal.RestRequested = true;
        }
        else
        {
            animal.RestRequested = false;
        }

        animal.LastCommandAcceptedTime = world.Time.Time;
        // The command stays pending until UpdateAnimal sees the actual MovementState match it.
        animal.LastAcceptedCommand = hornCommand;
        world.Animal.PlayAcceptAnimation = true;

        UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuAcceptCommand);
    }

    private static void RefuseHornCommand(World world, AnimalMovementState hornCommand,
        NotificationSetting rejectReason)
    {
        Animal animal = world.Animal;
        AnimalStatSettings settings = Game.Settings.AnimalStatSettings;

        // Penalize the spam
        if (animal.LastCommandRejectedTime + settings.CommandRejectedCooldown > world.Time.Time)
        {
            // A refusal within the cooldown of the previous one counts as spam. Its message
            // becomes the ignored one and no refuse animation plays.
            animal.CommandRejectedCounter++;
            rejectReason = Game.Settings.Notifications.OnbuRejectionIgnored;
        }
        else
        {
            animal.CommandRejectedCounter = 0;
            world.Animal.PlayRefuseAnimation = true;
        }

        // After HornCommandSpamCount spam refusals in a row, trust drops, the refuse animation
        // plays, and the count starts over.
        if (animal.CommandRejectedCounter >= settings.HornCommandSpamCount)
        {
            ChangeStat(world, Trust, -settings.HornCommandSpamTrustDamage);
            world.Animal.PlayRefuseAnimation = true;
            animal.CommandRejectedCounter = 0;
            rejectReason = Game.Settings.Notifications.OnbuRejectionAnnoyed;
        }

        // Show the generic rejection if its not overridden yet
        rejectReason = rejectReason == null ? Game.Settings.Notifications.OnbuRejectionLowTrust : rejectReason;
        // Any refusal without a specific reason is shown as low trust.
        UISystem.ShowNotification(world, rejectReason);

        // Every refusal restarts the cooldown, so constant honking keeps the animal in the
        // ignoring state.
        animal.LastCommandRejectedTime = world.Time.Time;
        animal.LastCommandRejectedReason = rejectReason;
    }

    public static void RequestAnimalAnimation(World world, string animationName)
    {
        // A request is only stored if none is pending and more than 10 seconds have passed since
        // the last stored one. Otherwise it is dropped, not queued.
        if (string.IsNullOrEmpty(world.Animal.RequestedAnimation) &&
            world.Time.Time - world.Animal.LastRequestedAnimationTime > 10)
        {
            world.Animal.RequestedAnimation = animationName;
            world.Animal.LastRequestedAnimationTime = world.Time.Time;
        }
    }

    /// <summary>
    /// Creates a doctor balloon from the prefab, hidden, and adds it to the animal's interaction
    /// list, which Update advances each frame.
    /// </summary>
    public static void SendDoctorBalloon(World world, OnbuBodypartLocation bodyPart, float duration, FieldOccupant doctor)
    {
        OnbuDoctorBalloon balloon = UnityEngine.Object.Instantiate(Game.Settings.AnimalStatSettings.DoctorBallonPrefab);
        balloon.StartPoint = doctor.Position.ToWorldPosition;
        balloon.BodypartLocation = bodyPart;
        balloon.Duration = duration;
        balloon.OccupantId = doctor.ID;

        balloon.gameObject.SetActive(false);
        world.Animal.AnimalWorldInteractions.Add(balloon);
    }

    public static void ThrowFood(World world, FieldOccupant catapult)
    {
        // Only one food throw at a time. The started flag also stops hunger drain and causes horn
        // commands to be refused.
        if(world.Animal.FoodThrowStarted)
        {
            return;
        }

        OnbuFoodThrow foodThrow = UnityEngine.Object.Instantiate(Game.Settings.AnimalStatSettings.FoodThrowPrefab);
        foodThrow.StartPoint = catapult.Position.ToWorldPosition;
        foodThrow.OccupantId = catapult.ID;

        // The throw starts hidden, like the balloon, and the interaction list takes charge of it
        // from here.
        foodThrow.gameObject.SetActive(false);
        world.Animal.AnimalWorldInteractions.Add(foodThrow);

        world.Animal.FoodThrowStarted = true;
        world.Animal.FoodThrowTime = world.Time.Time;
    }

    private static void ApplyMovementState(World world, AnimalMovementState targetState)
    {
        // Apply movement state to animation
        Animator animator = Game.SceneReferences.AnimalAnimator;
        // All three layers are snapshotted every call, which is what Init restores after loading.
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        var animalSettings = Game.Settings.AnimalStatSettings;

        world.Animal.AnimationStateBaseLayer = stateInfo.fullPathHash;
        world.Animal.AnimationStateTimeBaseLayer = stateInfo.normalizedTime;

        AnimatorStateInfo callLayerInfo = animator.GetCurrentAnimatorStateInfo(1);
        world.Animal.AnimationStateCallLayer = callLayerInfo.fullPathHash;
        world.Animal.AnimationStateTimeCallLayer = callLayerInfo.normalizedTime;

        AnimatorStateInfo neckLayerInfo = animator.GetCurrentAnimatorStateInfo(2);
        world.Animal.AnimationStateNeckLayer = neckLayerInfo.fullPathHash;
        world.Animal.AnimationStateTimeNeckLayer = neckLayerInfo.normalizedTime;

        world.Animal.TargetMovementState = targetState;

        // Every trigger is cleared each call, so only triggers set during this call stay active in
        // the animator.
        animator.ResetTrigger("Sleep");
        animator.ResetTrigger("WakeUp");
        animator.ResetTrigger("SitDown");
        animator.ResetTrigger("StandUp");
        animator.ResetTrigger("StopEating");
        animator.ResetTrigger("Eat");
        animator.ResetTrigger("StandStill");
        animator.ResetTrigger("StartWalking");
        animator.ResetTrigger("SitDown");
        animator.ResetTrigger("Refuse");
        animator.ResetTrigger("Call");
        animator.ResetTrigger("Shake");
        
        // Refusal wins over acceptance when both flags are set in the same frame.
        if (world.Animal.PlayRefuseAnimation)
        {
            animator.SetTrigger("Refuse");
        }
        else if (world.Animal.PlayAcceptAnimation)
        {
            animator.SetTrigger("Call");
        }


        // A requested animation only plays while walking, resting or running, and is thrown away
        // in any other state.
        if ((world.Animal.MovementState == AnimalMovementState.Walking
             || world.Animal.MovementState == AnimalMovementState.Resting
             || world.Animal.MovementState == AnimalMovementState.Running)
            && !string.IsNullOrEmpty(world.Animal.RequestedAnimation))
        {
            animator.SetTrigger(world.Animal.RequestedAnimation);
            world.Animal.RequestedAnimation = string.Empty;
        }
        else
        {
            world.Animal.RequestedAnimation = string.Empty;
        }

        // Shake fires only if the base layer is not already in a shake clip, so it does not
        // restart every frame.
        if (!stateInfo.IsName("Onbu_Shake") && !stateInfo.IsName("Onbu_ShakeSitting") && targetState == AnimalMovementState.Shaking)
        {
            animator.SetTrigger("Shake");
        }

        if (!stateInfo.IsName("Onbu_Die") && targetState == AnimalMovementState.Dead)
        {
            animator.SetTrigger("Die");
        }

        // Sleep and wake triggers follow from whether the base layer is in the sleeping clip and
        // whether sleep is the target.
        if (stateInfo.IsName("Onbu_Sleeping") && targetState != AnimalMovementState.Sleeping)
        {
            animator.SetTrigger("WakeUp");
        } else if (!stateInfo.IsName("Onbu_Sleeping") && targetState == AnimalMovementState.Sleeping)
        {
            animator.SetTrigger("Sleep");
        }

        if ((stateInfo.IsName("Onbu_Eat") || stateInfo.IsName("Onbu_EatSitting")) && targetState != AnimalMovementState.Eating)
        {
            animator.SetTrigger("StopEating");
        } else if ((!stateInfo.IsName("Onbu_Eat") || stateInfo.IsName("Onbu_EatSitting")) && targetState == AnimalMovementState.Eating)
        {
            animator.SetTrigger("Eat");
        }

        // Leaving movement first eases the speed down toward 1 at 0.25 per second, and only then
        // stands still. Example: from speed 2 this takes 4 seconds.
        if (stateInfo.IsName("Movement_BlendTree") && targetState != AnimalMovementState.Walking && targetState != AnimalMovementState.Running)
        {
            if (world.Animal.AnimationSpeed > 1)
            {
                world.Animal.AnimationSpeed = Mathf.MoveTowards(world.Animal.AnimationSpeed, 1, world.Time.DeltaTime / 4f);
            } else
            {
                animator.SetTrigger("StandStill");
            }
    
        }
        else if (targetState == AnimalMovementState.Walking || targetState == AnimalMovementState.Running)
        {
            if (stateInfo.IsName("Movement_BlendTree"))
            {
                // Already moving: speed eases toward 2 for running or 1 for walking. From any
                // other state, stand up and start walking are both triggered.
                world.Animal.AnimationSpeed = Mathf.MoveTowards(world.Animal.AnimationSpeed, targetState == AnimalMovementState.Running ? 2 : 1, world.Time.DeltaTime / 4);
            }
            else
            {
                animator.SetTrigger("StandUp");
                animator.SetTrigger("StartWalking");
            }
        }

        // The standing clip is the in-between pose: sit down for rest, sleep or death, or start
        // walking for movement.
        if (stateInfo.IsName("Onbu_Standing") && (targetState == AnimalMovementState.Resting || targetState == AnimalMovementState.Sleeping
                                                       || targetState == AnimalMovementState.Dead))
        {
            animator.SetTrigger("SitDown");
        } else if (stateInfo.IsName("Onbu_Standing") && (targetState == AnimalMovementState.Running || targetState == AnimalMovementState.Walking))
        {
            animator.SetTrigger("StartWalking");
        }
    
        // Set Speed value of Onbu
        world.Animal.Stats[Speed] = CalculateWorldSpeed(world);

        // Set hurt and emotion animation values
        if (stateInfo.IsName("Movement_BlendTree"))
        {
            // Hurt blending follows health through a curve, only while in the movement blend tree,
            // and eases back to 0 elsewhere.
            float hurtAnimation = animalSettings.HealthToHurtAnimationCurve.Evaluate(world.Animal.Stats[Health]);
            world.Animal.HurtAnimation = Mathf.MoveTowards(world.Animal.HurtAnimation, hurtAnimation, world.Time.DeltaTime / 4);
        }
        else
        {
            world.Animal.HurtAnimation = Mathf.MoveTowards(world.Animal.HurtAnimation, 0, world.Time.DeltaTime / 4);
        }
        
        // While an emotion is active its value replaces trust as the input. Emotion only shows
        // while hurt is almost gone, at 0.01 or below, and only in the movement, standing or
        // sitting clips.
        bool isEmoting = world.Time.Time < world.Animal.EmotionStartTime + world.Animal.EmotionDuration;
        if (stateInfo.IsName("Movement_BlendTree") || stateInfo.IsName("Onbu_Standing") || stateInfo.IsName("Onbu_Sitting"))
        {
            if (world.Animal.HurtAnimation <= 0.01f)
            {
                float emotion = animalSettings.TrustToEmotionCurve.Evaluate(isEmoting ? world.Animal.EmotionValue : world.Animal.Stats[Trust]);
                world.Animal.EmotionAnimation = Mathf.MoveTowards(world.Animal.EmotionAnimation, emotion, world.Time.DeltaTime / 4);
            }
            else
            {
                world.Animal.EmotionAnimation = Mathf.MoveTowards(world.Animal.EmotionAnimation, 0, world.Time.DeltaTime / 4);
            }
        }
        else
        {
            world.Animal.EmotionAnimation = Mathf.MoveTowards(world.Animal.EmotionAnimation, 0, world.Time.DeltaTime / 4);
        }
        
        animator.SetFloat("Emotions", world.Animal.EmotionAnimation);
        animator.SetFloat("Hurt", world.Animal.HurtAnimation);
        animator.SetFloat("Sitting", world.Animal.SittingAnimation);
        
        // Walk speed goes through an easing curve before reaching the animator.
        float easedAnimationSpeed = animalSettings.OnbuSpeedAnimationEasing.Evaluate(world.Animal.AnimationSpeed);
        animator.SetFloat("WalkSpeed", easedAnimationSpeed);
        // MovementState is read back from the animator after the triggers are set, so it reflects
        // the clip actually playing.
        SetMovementStateBasedOnAnimation(world);

        // The looping call layer's normalized time keeps growing. From 1000 on it is wrapped to
        // its fraction and the same state is played again, for example 1000.25 becomes 0.25.
        if (callLayerInfo.normalizedTime >= 1000f)
        {
            float animTime = Mathf.Repeat(callLayerInfo.normalizedTime, 1f);

            animator.Play(world.Animal.AnimationStateCallLayer, 1, animTime);
        }
    }

    /// <summary>
    /// Shows a state notification only when the actual state differs from the last logged one, and
    /// not before loading has finished.
    /// </summary>
    private static void LogOnbuStateChange(World world, NotificationSetting notification)
    {
        if (Game.Data.FinishedLoading == false)
            return;

        if (world.Animal.MovementState != world.Animal.LastLoggedState)
        {
            world.Animal.LastLoggedState = world.Animal.MovementState;

            UISystem.ShowNotification(world, notification);
        }
    }

    /// <summary>
    /// True while the base layer blends, while the target differs from the actual state, or while a
    /// transitional clip plays.
    /// </summary>
    public static bool IsInAnimationTransition(World world)
    {
        bool inTransition = Game.SceneReferences.AnimalAnimator.IsInTransition(0);
        bool isChangingState = world.Animal.TargetMovementState != world.Animal.MovementState;

        return inTransition || isChangingState || world.Animal.InMovementTransition;
    }

    /// <summary>
    /// Maps the base layer's current clip to MovementState, the sitting blend and the transition
    /// flag. A clip name not listed leaves MovementState unchanged for this frame.
    /// </summary>
    private static void SetMovementStateBasedOnAnimation(World world)
    {
        Animator animator = Game.SceneReferences.AnimalAnimator;
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

        world.Animal.InMovementTransition = false;

        if (stateInfo.IsName("Onbu_Sitting"))
        {
            world.Animal.MovementState = AnimalMovementState.Resting;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateRest);
            world.Animal.SittingAnimation = 1;
        }
        else if (stateInfo.IsName("Movement_BlendTree"))
        {
            // Speeds above 1.5 count as running.
            if (world.Animal.AnimationSpeed <= 1.5)
            {
                world.Animal.MovementState = AnimalMovementState.Walking;
                LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateWalk);
            }
            else
            {
                world.Animal.MovementState = AnimalMovementState.Running;
                LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateRun);
            }

            world.Animal.SittingAnimation = 0;
        }
        else if (stateInfo.IsName("Onbu_Sleeping"))
        {
            world.Animal.MovementState = AnimalMovementState.Sleeping;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateSleep);
            world.Animal.SittingAnimation = 1;
        }
        else if (stateInfo.IsName("Onbu_StartWalking"))
        {
            world.Animal.MovementState = AnimalMovementState.Walking;
            world.Animal.SittingAnimation = 0;
        }
        else if (stateInfo.IsName("Onbu_StopWalking_1") || stateInfo.IsName("Onbu_StopWalking_2") ||
                 stateInfo.IsName("Onbu_StopWalking_3") || stateInfo.IsName("Onbu_StopWalking_4"))
        {
            world.Animal.MovementState = AnimalMovementState.Walking;
            world.Animal.InMovementTransition = true;
            world.Animal.SittingAnimation = 0;
        }
        else if (stateInfo.IsName("Onbu_GetUp"))
        {
            world.Animal.MovementState = AnimalMovementState.Resting;
            world.Animal.InMovementTransition = true;
            // Getting up and sitting down move the sitting blend slowly, at 1/30 per second.
            world.Animal.SittingAnimation = Mathf.MoveTowards(world.Animal.SittingAnimation, 0, world.Time.DeltaTime / 30);
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateGetUp);
        }
        else if (stateInfo.IsName("Onbu_SitDown"))
        {
            world.Animal.MovementState = AnimalMovementState.Resting;
            world.Animal.InMovementTransition = true;
            world.Animal.SittingAnimation = Mathf.MoveTowards(world.Animal.SittingAnimation, 1, world.Time.DeltaTime / 30);
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateSit);
            
        }
        else if (stateInfo.IsName("Onbu_Eat"))
        {
            world.Animal.MovementState = AnimalMovementState.Eating;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateEat);
            world.Animal.SittingAnimation = 0;
        } else if (stateInfo.IsName("Onbu_EatSitting"))
        {
            world.Animal.MovementState = AnimalMovementState.Eating;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateEat);
            world.Animal.SittingAnimation = 1;
        }
        else if (stateInfo.IsName("Onbu_Standing"))
        {
            // Only used when transition from Movement_BlendTree to Sitting/Sleeping and vice versa
            world.Animal.MovementState = AnimalMovementState.StandingStill;
            world.Animal.InMovementTransition = true;
            world.Animal.SittingAnimation = 0;
        }
        else if (stateInfo.IsName("Onbu_Die"))
        {
            world.Animal.MovementState = AnimalMovementState.Dead;
            LogOnbuStateChange(world, Game.Settings.Notifications.OnbuStateDie);
        } else if (stateInfo.IsName("Onbu_Shake") || stateInfo.IsName("Onbu_ShakeSitting"))
        {
            world.Animal.MovementState = AnimalMovementState.Shaking;
            // The first frame of a shake clip starts the execution delay for a low-trust quake. A
            // sneeze quake started its clock in InitiateQuake already.
            if (!world.Animal.NextQuake.ShouldExecuteQuake)
            {
                world.Animal.NextQuake.ShouldExecuteQuake = true;
                world.Animal.NextQuake.QuakeInitiatedTime = world.Time.Time;
            }
        }

        // The pending quake runs once its delay has passed since it was started. ExecuteQuake
        // itself does nothing if no quake is pending.
        if (world.Animal.NextQuake.ShouldExecuteQuake && world.Time.Time -  world.Animal.NextQuake.QuakeInitiatedTime > world.Animal.NextQuake.ExecutionDelay)
        {
            ExecuteQuake(world);
            world.Animal.NextQuake.ShouldExecuteQuake = false;
        }
    }
    
    /// <summary>
    /// Gives the world movement speed from the base layer. It ramps from 0 to 1 while starting to
    /// walk and from 1 to 0 while stopping, and is 0 in every other clip. Lerp clamps its input, so
    /// normalized times past 1 stay at the end value.
    /// </summary>
    private static float CalculateWorldSpeed(World world)
    {
        AnimatorStateInfo stateInfo = Game.SceneReferences.AnimalAnimator.GetCurrentAnimatorStateInfo(0);

        if (stateInfo.IsName("Movement_BlendTree"))
        {
            return world.Animal.AnimationSpeed;
        }

        if (stateInfo.IsName("Onbu_StartWalking"))
        {
            return Mathf.Lerp(0, 1, stateInfo.normalizedTime);
        }

        if (stateInfo.IsName("Onbu_StopWalking_1") || stateInfo.IsName("Onbu_StopWalking_2") ||
            stateInfo.IsName("Onbu_StopWalking_3") || stateInfo.IsName("Onbu_StopWalking_4"))
        {
            return Mathf.Lerp(1, 0, stateInfo.normalizedTime);
        }

        return 0;
    }

    private static void ClampStat(World world, AnimalStatSetting stat)
    {
        short index = stat.ID;
        // Stats without a custom range are kept in 0 to 1, and the rest in their configured
        // minimum and maximum.
        if (!stat.CustomRange)
        {
            world.Animal.Stats[index] = Mathf.Clamp01(world.Animal.Stats[index]);
        }
        else
        {
            world.Animal.Stats[index] = Mathf.Clamp(world.Animal.Stats[index], stat.MinValue, stat.MaxValue);
        }
    }

    public static float GetStat(World world, AnimalStatSetting stat)
    {
        return world.Animal.Stats[stat.ID];
    }

    /// <summary>
    /// Scales the change by the status-effect efficiency modifier for that stat, so a modifier of
    /// 0.5 halves it. Nothing is clamped here; clamping only happens in UpdateAnimal, so a stat can
    /// leave its range within a frame, as the sneeze check at 1 relies on.
    /// </summary>
    public static void ChangeStat(World world, AnimalStatSetting stat, float valueChange)
    {
        world.Animal.Stats[stat.ID] += valueChange * StatusEffectSystem.GetEfficiencyModifier(world, stat.ID);
    }

    /// <summary>
    /// Same scaling as the overload above, with the stat given by its index.
    /// </summary>
    public static void ChangeStat(World world, short stat, float valueChange)
    {
        var value = valueChange * StatusEffectSystem.GetEfficiencyModifier(world, stat);
        
        world.Animal.Stats[stat] += value;
    }

    public static void InitiateQuake(World world, AnimalQuakeType type)
    {
        // Defaults: full animal region, not forced, random intensity. The shake animation plays
        // only for low-trust and sneeze quakes, so any other type runs at once.
        InitiateQuake(world, type,
            AnimalRegionType.FullAnimal,
            false,
            true,
            0,
            type == AnimalQuakeType.ShakeLowTrust ||
            type == AnimalQuakeType.Sneeze);
    }

    public static void InitiateQuake(World world, AnimalQuakeType type, AnimalRegionType region, bool force,
        bool randomIntensity,
        int intensity,
        bool playAnimation)
    {
        // Only one quake can be pending, and later requests are dropped with a warning.
        if (world.Animal.NextQuake.ShouldTriggerQuake)
        {
            Debug.LogWarning("A quake is already waiting to be executed");
            return;
        }

        // Unless forced, quakes are held back until MinTimeBetweenQuakes has passed since the last
        // one ran.
        if (!force && world.Time.Time < world.Animal.LastQuakeTime + Game.Settings.AnimalStatSettings.MinTimeBetweenQuakes)
        {
            Debug.LogWarning("Earthquakes are on cooldown");
            return;
        }

        if (randomIntensity)
        {
            // A random intensity is drawn from the range set up for this quake type.
            intensity = Game.Settings.AnimalStatSettings.QuakeIntensities[(byte)type].Random();
        }

        world.Animal.NextQuake.ShouldTriggerQuake = true;
        world.Animal.NextQuake.Type = type;
        world.Animal.NextQuake.Region = region;
        world.Animal.NextQuake.Forced = force;
        world.Animal.NextQuake.Intensity = intensity;
        // Stores the current target so DecideMovementState can return to it after shaking.
        world.Animal.NextQuake.PreviousMovementState = world.Animal.TargetMovementState;

        switch (type)
        {
            case AnimalQuakeType.Sneeze:
            {
                // A sneeze asks for the sneeze animation and starts its 9 second delay right away.
                // Low-trust and biome quakes only set the delay here.
                RequestAnimalAnimation(world, "Sneeze");
                world.Animal.NextQuake.ShouldExecuteQuake = true;
                world.Animal.NextQuake.ExecutionDelay = 9;
                world.Animal.NextQuake.QuakeInitiatedTime = world.Time.Time;
                break;
            }
            case AnimalQuakeType.ShakeLowTrust:
            {
                world.Animal.NextQuake.ExecutionDelay = 9;
                break;
            }
            case AnimalQuakeType.ShakeBiome:
            {
                world.Animal.NextQuake.ExecutionDelay = 9;
                break;
            }
        }

        // Without an animation the quake runs immediately and ignores the delay.
        if (!playAnimation)
        {
            ExecuteQuake(world);
        }
    }

    private static void ExecuteQuake(World world)
    {
        if (!world.Animal.NextQuake.ShouldTriggerQuake)
        {
            return;
        }

        // Cleared first, so a second call does nothing and the cooldown counts from now.
        world.Animal.NextQuake.ShouldTriggerQuake = false;
        world.Animal.LastQuakeTime = world.Time.Time;

        AnimalQuakeType type = world.Animal.NextQuake.Type;
        AnimalRegionType region = world.Animal.NextQuake.Region;
        float intensity = world.Animal.NextQuake.Intensity;

        switch (type)
        {
            case AnimalQuakeType.None: return;
            case AnimalQuakeType.Sneeze:
            {
                world.Animal.Stats[Sneeze] = 0;
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionSneeze);
                // Sneeze and low-trust quakes show their own message and then fall into the shared
                // building damage.
                goto case AnimalQuakeType.ShakeBiome;
            }
            case AnimalQuakeType.ShakeLowTrust:
            {
                UISystem.ShowNotification(world, Game.Settings.Notifications.OnbuReactionShakeLowTrust);
                goto case AnimalQuakeType.ShakeBiome;
            }
            case AnimalQuakeType.ShakeBiome:
            {
                List<FieldOccupant> occupantsToDamage = new();

                // Scans the chosen region's mask. A building is rolled only at its anchor cell, so
                // a building that covers many cells is rolled once, and only complete buildings
                // whose durability the intensity reaches qualify.
                bool[,] mask = world.AnimalRegions[(int)region].Mask;
                for (int x = 0; x < world.GridWidth; x++)
                {
                    for (int y = 0; y < world.GridHeight; y++)
                    {
                        if (mask[x, y] && WorldUtil.GetFieldOccupant(world, new GridPosition(x, y),
                                out FieldOccupant occupant) && occupant.Type == OccupantType.Building &&
                            occupant.State == FieldOccupantState.Complete
                            && intensity >= occupant.Settings.Building.Durability
                            && occupant.Position.X == x && occupant.Position.Y == y)
                        {
                            // Every 10 intensity above durability increases the chance of destruction by 10 percent
                            float probability = Mathf.Clamp((intensity - occupant.Settings.Building.Durability) * 0.01f, 0f, 0.9f);
                            // Example: intensity 50 and durability 20 give a 0.3 chance. A gap of
                            // 90 or more is capped at 0.9, and equal values give 0, so such a
                            // building never collapses.
                            if (Random.Range(0f, 1f) < probability)
                            {
                                occupantsToDamage.Add(occupant);
                            }
                        }
                    }
                }
                
                // At the threshold or above, single collapse messages are turned off and one
                // combined message is shown.
                bool isMultipleCollapse = occupantsToDamage.Count >= Game.Settings.Notifications.MultipleCollapsedBuildingsThreshold;
                foreach (FieldOccupant occupant in occupantsToDamage)
                {
                    FieldOccupantSystem.DamageBuilding(world, occupant, !isMultipleCollapse);
                }
            
                if (isMultipleCollapse)
                {   // Don't play a notification for each individual collapsed building, just one for when multiple ones collapsed
                    UISystem.ShowNotification(world, Game.Settings.Notifications.BuildingCollapsedMultiple);
                }
                
                CameraMovementSystem.StartCameraShake(world);
                break;
            }
            default:
                // Types with no case here throw.
                throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
    }


    /// <summary>
    /// Estimates total seconds the animal will spend sleeping or changing posture while covering
    /// timeForDistance seconds of travel. A null world means a fresh animal starting at the
    /// configured energy start value.
    /// </summary>
    public static float GetEstimatedSleepTimeFromCurrentState(World world, float timeForDistance)
    {
        // Cycle times are computed lazily on first use and then cached.
        if (_completeAwakeCycleTime < 0)
            InitSleepTimes();

        AnimalStatSettings settings = Game.Settings.AnimalStatSettings;
        float timeToReachTargetSitDown;
        int completedCycles = 0;

        if (world == null)
        {
            completedCycles = (int)Mathf.Floor(timeForDistance / _completeAwakeCycleTime);
            // Time to sleep from the start energy up to the stop threshold, as energy gap divided
            // by gain per beat, then converted from beats to seconds at the sleeping BPM.
            timeToReachTargetSitDown = Mathf.Max(0, settings.EnergyThresholdToStopSleeping - Game.Settings.AnimalStats[Energy].StartValue) / settings.EnergyIncreasePerHeartbeatSleeping / settings.HeartbeatTrends[(byte)AnimalMovementState.Sleeping].TargetBpm * 60;
        }
        else
        {
            float currentEnergy = world.Animal.Stats[Energy];
            // Seconds until walking drains energy to the start-sleeping threshold. Example: energy
            // 0.8, threshold 0.2, 0.01 per beat and 60 BPM give 60 beats, which is 60 seconds.
            float timeTillTargetSitDown = Mathf.Max(0, currentEnergy - settings.EnergyThresholdToStartSleeping) / settings.EnergyDamagePerHeartbeat / settings.HeartbeatTrends[(byte)AnimalMovementState.Walking].TargetBpm * 60;

            // Only an animal that is asleep now has remaining sleep time. Otherwise the first
            // sleep is counted as a cycle below.
            timeToReachTargetSitDown = world.Animal.MovementState == AnimalMovementState.Sleeping ? Mathf.Max(0, settings.EnergyThresholdToStopSleeping - currentEnergy) / settings.EnergyIncreasePerHeartbeatSleeping / settings.HeartbeatTrends[(byte)AnimalMovementState.Sleeping].TargetBpm * 60 : 0;

            // If the first sleep begins within the travel time, it counts as one cycle, and its
            // lead-up time is taken off before counting full awake cycles.
            if (world.Animal.MovementState != AnimalMovementState.Sleeping && timeTillTargetSitDown > 0 && timeTillTargetSitDown < timeForDistance)
            {
                completedCycles++;
                timeForDistance -= timeTillTargetSitDown;
            }

            completedCycles += (int)Mathf.Floor(timeForDistance / _completeAwakeCycleTime);
        }

        // Each cycle adds the sleep cycle time, which already holds two transitions, plus two more
        // transitions. Example: 2 cycles with a sleep cycle of 300 give 2 times 360, which is 720,
        // plus any remaining sleep and one transition.
        return completedCycles  * (_completeSleepCycleTime + 2 * _timeFromSitToWalk) + timeToReachTargetSitDown + (timeToReachTargetSitDown > 0 ? _timeFromSitToWalk : 0);
    }

    /// <summary>
    /// Fills both cached cycle times from the energy gap between the start-sleeping and
    /// stop-sleeping thresholds. It is public so the cache can be rebuilt after settings change.
    /// </summary>
    public static void InitSleepTimes()
    {
        AnimalStatSettings settings = Game.Settings.AnimalStatSettings;
        float energyDistance = settings.EnergyThresholdToStopSleeping - settings.EnergyThresholdToStartSleeping;
        // Awake time is the gap divided by energy loss per beat, converted to seconds at the
        // walking BPM. Example: gap 0.6, 0.01 per beat, 60 BPM gives 60 seconds.
        _completeAwakeCycleTime = (energyDistance / settings.EnergyDamagePerHeartbeat / settings.HeartbeatTrends[(byte)AnimalMovementState.Walking].TargetBpm * 60);
        _completeSleepCycleTime =(energyDistance / settings.EnergyIncreasePerHeartbeatSleeping / settings.HeartbeatTrends[(byte)AnimalMovementState.Sleeping].TargetBpm * 60) + 2 * _timeFromSitToWalk;
    }
}
