/*
 * Tracks the world's active status effects. Each update checks every active effect against its
 * setting's cancel conditions (elapsed time, distance travelled, animal stat conditions, other
 * active effects, movement state, leaving the start event) and removes the ones that match. When
 * an effect is added, it records the current time, distance travelled and biome event. The checks
 * measure against that snapshot, and AdaptStatusEffect refreshes it. Two queries fold the active
 * effects into an efficiency multiplier for one animal stat and a summed heartbeat trend delta.
 */
using System.Collections.Generic;
using System.Linq;

public static class StatusEffectSystem
{
    public static void Init(World world)
    {
        // nothing to do yet.
    }

    public static void Update(World world)
    {
        // Effects to cancel are collected first and removed after the loop, so the active
        // collection is not changed while it is being enumerated.
        var destroyedEffects = new List<StatusEffect>();
        foreach (var statusEffect in world.StatusEffects.ActiveEffects)
        {
            if (ShouldBeCancelled(world, statusEffect))
            {
                destroyedEffects.Add(statusEffect);
            }
        }

        foreach (var statusEffect in destroyedEffects)
        {
            world.StatusEffects.RemoveStatusEffect(statusEffect);
        }
    }

    /// <summary>
    /// Returns true at the first condition that matches, so later checks are skipped. Example of
    /// the time check: with TimeInDays, Days 2 and a SecondsPerDay of 600, the duration is 1200, so
    /// an effect started at Time 100 is cancelled once Time passes 1300.
    /// </summary>
    private static bool ShouldBeCancelled(World world, StatusEffect statusEffect)
    {
        StatusEffectSetting setting = statusEffect.Setting;

        // Check duration time pass
        if (setting.Time.Enabled)
        {
            // Get duration in seconds
            var duration = setting.Time.TimeInDays ? setting.Time.Days * Game.Settings.SecondsPerDay : setting.Time.Seconds;
            // Duration passed
            if (world.Time.Time - statusEffect.StartTime > duration)
            {
                // The follow-up event is scheduled only when the time limit ends the effect. The
                // time check runs first, so the other cancel reasons never schedule it.
                if (setting.Time.TriggerEventAfter)
                {
                    GlobalEventSystem.ScheduleEvent(world, setting.Time.Event);
                }
                return true;
            }
        }

        // Check distance driven
        if (setting.Distance.Enabled && world.WorldMap.DistanceTravelled - statusEffect.StartDistance > setting.Distance.TravelDistance)
        {
            return true;
        }

        // Check animal stats
        if (setting.CanceledByAnimalStats.Enabled)
        {
            // Conditions are alternatives: a single valid condition is enough to cancel.
            foreach (var statCondition in setting.CanceledByAnimalStats.Conditions)
            {
                if (statCondition.IsValid(world))
                {
                    return true;
                }
            }
        }

        // Check other effects
        if (setting.CanceledByEffects.Enabled)
        {
            foreach (var effect in setting.CanceledByEffects.Effects)
            {
                // If one of the other effects is still active, destroy this one.
                if (world.StatusEffects.GetStatusEffect(effect) != null)
                {
                    return true;
                }
            }
        }

        // Check movement changes
        if (setting.CanceledByMovement.Enabled && setting.CanceledByMovement.MovementStates.Contains(world.Animal.MovementState))
        {
            return true;
        }

        // Check exit events
        if (setting.CanceledByExitEvent.Enabled)
        {
            // Cancels either when the current tile is not inside an event or when the current
            // biome event differs from the one recorded at creation.
            if (!WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile) || world.BiomeTrack.CurrentBiomeEvent.ID != statusEffect.StartEvent)
            {
                return true;
            }
        }

        return false;

    }

    /// <summary>
    /// Adding is keyed by setting, so a second add for an active setting leaves the existing effect
    /// and its start snapshot unchanged.
    /// </summary>
    public static void AddStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        // Check state, ignore if already active
        if (world.StatusEffects.GetStatusEffect(effectSetting) != null)
        {
            return;
        }

        //Create effect
        var effect = new StatusEffect()
        {
            Amount = 1,
            StartTime = world.Time.Time,
            Setting = effectSetting,
            StartDistance = world.WorldMap.DistanceTravelled,
            StartEvent = BiomeSystem.GetCurrentBiomeEventId(world),
        };
        world.StatusEffects.AddStatusEffect(effect);
    }

    public static void RemoveStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        var effect = world.StatusEffects.GetStatusEffect(effectSetting);
        if (effect != null)
        {
            world.StatusEffects.RemoveStatusEffect(effect);
        }
    }

    /// <summary>
    /// Returns the efficiency modifier (0 to 1 multiplier) for a certain animal stat.
    /// </summary>
    /// <param name="world"></param>
    /// <param name="animalStat"></param>
    /// <returns></returns>
    public static float GetEfficiencyModifier(World world, short animalStat)
    {
        // Multipliers compound. Two matching modifiers of 0.5 and 0.8 give 0.4. With no matching
        // modifiers the result stays 1.
        float outputModifier = 1f;
        // Find status effects
        foreach (var effect in world.StatusEffects.ActiveEffects)
        {
            // Does it change the efficiency?
            if (effect.Setting.ChangeAnimalStatEfficiency.Enabled)
            {
                foreach (var modifier in effect.Setting.ChangeAnimalStatEfficiency.EfficiencyChanges)
                {
                    if (modifier.Status.ID == animalStat)
                    {
                        outputModifier *= modifier.EfficiencyMultiplier;
                    }
                }
            }
        }
        return outputModifier;
    }

    /// <summary>
    /// Returns the heartbeat trend change.
    /// </summary>
    public static float GetHeartbeatTrendChange(World world)
    {
        // Deltas from all enabled effects are summed, and no effects gives 0.
        var outputModifier = 0f;
        // Find status effects
        foreach (var effect in world.StatusEffects.ActiveEffects)
        {
            // Does it change the heartbeat trend?
            if (effect.Setting.ChangeHeartbeatTrend.Enabled)
            {
                outputModifier += effect.Setting.ChangeHeartbeatTrend.HeartbeatTrendTargetDelta;
            }
        }
        return outputModifier;
    }

    internal static void AdaptStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        // Expects an effect for this setting to be active. Resetting the snapshot makes time and
        // distance limits count again from now and ties the exit-event check to the current event.
        var effect = world.StatusEffects.GetStatusEffect(effectSetting);
        effect.StartTime = world.Time.Time;
        effect.Setting = effectSetting;
        effect.StartDistance = world.WorldMap.DistanceTravelled;
        effect.StartEvent = BiomeSystem.GetCurrentBiomeEventId(world);
    }

    public static bool HasStatusEffect(World world, StatusEffectSetting effectSetting)
    {
        return world.StatusEffects.GetStatusEffect(effectSetting) != null;
    }
}
