/*
 * Biome configuration assets, plus the spawn tables that pick a biome and the locations,
 * decorations and events it places at each waypoint. BiomeSpawnSettings, reached through
 * world.DifficultyMode.SpawnSettings, can override the random picks. A per-waypoint exact list
 * wins when ExactSpawnSettings is on and the list is long enough to cover the waypoint index.
 * OneTimeEvents overrides events for a matching waypoint. Otherwise a density roll out of 100
 * decides whether anything spawns, and RandomItemProbability then picks one entry using each
 * entry's WaypointProbability value. Randomness comes from the caller's System.Random, or a new
 * one when none is passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.HelperStructs;

using UnityEngine;
using UnityEngine.Serialization;
using Assets.Scripts.Gameplay.Events;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Settings;

[Serializable]
public class BiomeSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;

    public BiomeTileSetting BiomeTile;

    public BiomeLightingSetting LightSettings;

    public Color MapColor = new Color(1f, 1f, 1f, 1f);

    [Range(0, 1)]
    public float LocationDensity;
    public List<LocationSpawnSetting> Locations;

    [Range(0, 1)]
    public float EventDensity;
    public List<EventSpawnSetting> Events;

    [Range(0, 1)]
    public float DecorationDensity;
    public List<DecorationSpawnSetting> Decorations;

    public TemperatureType DefaultTemperature;
    public HumidityType DefaultHumidity;
    public Gradient SkinColors;

    public PoisonType PoisonAmountAir;
    public PoisonType PoisonAmountGround;
    [Space]
    public float SneezinessPerSecond;
    public MusicSetting MusicLoop;

    public MusicSetting NightMusicLoop;
    public MusicSetting EnvironmentLoop;
    public MusicSetting NightEnvironmentLoop;

    public BiomeEventSetting PreviewEvent;

    /// <summary>
    /// Does nothing until game data with a world is loaded.
    /// </summary>
    public void ApplySettings()
    {
        if (Game.Data != null && Game.Data.World != null)
        {
            BiomeSystem.ApplyLighting(Game.Data.World, this);
        }
    }

    /// <summary>
    /// Precedence: custom locations for an exact waypoint first, then this biome's own Locations. A
    /// null result means nothing spawns.
    /// </summary>
    public BiomeLocationSetting GetRandomLocation(World world, int wayPoint, System.Random rnd = null)
    {
        rnd = rnd ?? new System.Random();
        var spawnSettings = world.DifficultyMode.SpawnSettings;

        // The Count check keeps the index in range; waypoints past the end of the list fall back
        // to the biome's own table.
        if (spawnSettings.ExactSpawnSettings && spawnSettings.Waypoints.Count > wayPoint)
        {
            var waypoint = spawnSettings.Waypoints[wayPoint];

            if (waypoint.CustomLocationSpawns)
            {
                // Next(0, 100) yields 0–99, so a LocationDensity of 0.3 spawns for rolls 0–29,
                // which is 30 out of 100.
                int check = rnd.Next(0, 100);
                if (check < waypoint.LocationDensity * 100)
                {
                    return waypoint.Locations.RandomItemProbability(l => l.Probability, rnd).Location;
                }

                // Once custom location spawns are on, the biome's own Locations are never used for
                // this waypoint, even when the roll fails.
                return null;
            }
        }

        // An empty list returns before any random number is drawn, so the generator is not
        // advanced.
        if (Locations.Count <= 0)
        {
            return null;
        }

        if (rnd.Next(0, 100) < LocationDensity * 100)
        {
            return Locations.RandomItemProbability(l => l.GetProbability(wayPoint), rnd).Location;
        }

        return null;
    }

    /// <summary>
    /// Decorations have no spawn-settings override; world is not read.
    /// </summary>
    public BiomeDecorationSetting GetRandomDecoration(World world, int wayPoint, System.Random rnd = null)
    {
        rnd = rnd ?? new System.Random();

        if (Decorations.Count <= 0)
        {
            return null;
        }

        if (rnd.Next(0, 100) < DecorationDensity * 100)
        {
            return Decorations.RandomItemProbability(l => l.GetProbability(wayPoint), rnd).Deco;
        }

        return null;
    }

    /// <summary>
    /// Precedence: a one-time event for this waypoint, then custom events for an exact waypoint,
    /// then a density roll over this biome's Events. position selects Event1–Event5.
    /// </summary>
    public BiomeEventSetting GetRandomEvent(World world, int wayPoint, int position, List<short> previousEvents, System.Random rnd = null)
    {
        rnd = rnd ?? new System.Random();
        var spawnSettings = world.DifficultyMode.SpawnSettings;

        if (spawnSettings.OneTimeEvents != null)
        {
            // Only the first entry with a matching Waypoint is used.
            var oneTimeEvents = spawnSettings.OneTimeEvents.FirstOrDefault(w => w.Waypoint == wayPoint);
            if (oneTimeEvents != null)
            {
                // There is no default case, so a position outside 1–5 falls through to the rules
                // below instead of returning null.
                switch (position)
                {
                    case 1:
                        return oneTimeEvents.Event1;
                    case 2:
                        return oneTimeEvents.Event2;
                    case 3:
                        return oneTimeEvents.Event3;
                    case 4:
                        return oneTimeEvents.Event4;
                    case 5:
                        return oneTimeEvents.Event5;
                }
            }
        }

        if (spawnSettings.ExactSpawnSettings && spawnSettings.Waypoints.Count > wayPoint)
        {
            var waypoint = spawnSettings.Waypoints[wayPoint];
            if (waypoint.CustomEventSpawns)
            {
                // Unlike the one-time block, any position outside 1–5 returns null here.
                switch (position)
                {
                    case 1:
                        return waypoint.Event1;
                    case 2:
                        return waypoint.Event2;
                    case 3:
                        return waypoint.Event3;
                    case 4:
                        return waypoint.Event4;
                    case 5:
                        return waypoint.Event5;
                }
                return null;
            }
        }

        if (Events.Count <= 0)
        {
            return null;
        }

        // The density roll happens before filtering, so if every event is filtered out the roll
        // still counts as a spawn attempt that returns null.
        if (rnd.Next(0, 100) < EventDensity * 100)
        {
            var filteredEvents = Events.Where(e => ShouldSpawn(previousEvents, e)).ToList();
            if (filteredEvents.Count <= 0)
            {
                return null;
            }

            return filteredEvents.RandomItemProbability(l => l.GetProbability(wayPoint), rnd).Event;
        }

        return null;
    }

    /// <summary>
    /// previousEvents holds the IDs of events already placed on the path.
    /// </summary>
    private bool ShouldSpawn(List<short> previousEvents, EventSpawnSetting e)
    {
        // When a spawn limit is set, only the count rule applies and the OtherEvents exclusion is
        // skipped. With MaxSpawnPerPath 1 and one earlier occurrence, 1 < 1 is false.
        if (e.LimitSpawnAmountPerPath)
        {
            return previousEvents.Count(id => id == e.Event.ID) < e.MaxSpawnPerPath;
        }

        if (e.DontSpawnIfOtherEventsAreOnPath && e.OtherEvents != null && e.OtherEvents.Count > 0)
        {
            foreach (var other in e.OtherEvents)
            {
                if (previousEvents.Contains(other.ID))
                {
                    return false;
                }
            }
        }

        return true;
    }
}

[Serializable]
public class EventSpawnSetting
{
    public BiomeEventSetting Event;

    public bool LimitSpawnAmountPerPath;
    public int MaxSpawnPerPath = 1;

    public bool DontSpawnIfOtherEventsAreOnPath;
    public List<BiomeEventSetting> OtherEvents;

    /// <summary>
    /// Defaults to a Simple probability of 100.
    /// </summary>
    public WaypointProbability Probability = new WaypointProbability();
    public float GetProbability(int wayPoint)
    {
        return Probability.GetProbability(wayPoint);
    }
}

[Serializable]
public class WaypointProbability
{
    public ProbabilityType ProbabilityType;
    public float Probability = 100;
    public BalancingCurve ProbabilityCurve = new BalancingCurve(0, 100);

    /// <summary>
    /// Simple returns Probability unclamped, Curve clamps its value to 0–100 (a curve value of 120
    /// at waypoint 3 gives 100), and any other type gives 0.
    /// </summary>
    public float GetProbability(int wayPoint)
    {
        switch (ProbabilityType)
        {
            case ProbabilityType.Simple:
                return Probability;
            case ProbabilityType.Curve:
                return Mathf.Clamp(ProbabilityCurve.Curve.Evaluate(wayPoint), 0, 100);
        }
        return 0;
    }
}

[Serializable]
public class LocationSpawnSetting
{
    public BiomeLocationSetting Location;
    public WaypointProbability Probability = new WaypointProbability();
    public float GetProbability(int wayPoint)
    {
        return Probability.GetProbability(wayPoint);
    }
}

[Serializable]
public class DecorationSpawnSetting
{
    public BiomeDecorationSetting Deco;
    public WaypointProbability Probability = new WaypointProbability();
    public float GetProbability(int wayPoint)
    {
        return Probability.GetProbability(wayPoint);
    }
}


[Serializable]
public class BiomeSpawnSettings : ScriptableObjectGUID
{
    public bool ExactSpawnSettings;
    public List<SpecificWaypointSpawnSetting> Waypoints;

    public List<WaypointSpawnSetting> Biomes;

    public List<SpecificEventSpawnSetting> OneTimeEvents;

    /// <summary>
    /// Precedence: an exact waypoint entry, then the waypoint bracket, then any configured biome
    /// chosen at random.
    /// </summary>
    public BiomeSetting GetRandomBiome(System.Random rnd, int wayPoint)
    {
        if (ExactSpawnSettings && Waypoints.Count > wayPoint)
        {
            return Waypoints[wayPoint].Biome;
        }

        // Takes the last entry in list order whose MinWaypoint is at most wayPoint, so brackets
        // must be listed in ascending order. With brackets at 0, 5 and 10, waypoint 7 uses the one
        // at 5.
        var waypointSettings = Biomes.LastOrDefault(s => s.MinWaypoint <= wayPoint);
        if (waypointSettings != null)
        {
            var setting = waypointSettings.Biomes.RandomItemProbability(p => p.GetProbability(wayPoint), rnd);
            if (setting != null)
            {
                return setting.Biome;
            }
        }

        // Fallback when no bracket matches or the weighted pick returns null.
        return Game.Settings.BiomeSettings.RandomItem(rnd);
    }
}

/// <summary>
/// Fixed events for positions 1–5 of one waypoint, matched by Waypoint.
/// </summary>
[Serializable]
public class SpecificEventSpawnSetting
{
    public int Waypoint;
    public BiomeEventSetting Event1;
    public BiomeEventSetting Event2;
    public BiomeEventSetting Event3;
    public BiomeEventSetting Event4;
    public BiomeEventSetting Event5;
}

/// <summary>
/// Entries are matched to waypoints by their index in BiomeSpawnSettings.Waypoints.
/// </summary>
[Serializable]
public class SpecificWaypointSpawnSetting
{
    public BiomeSetting Biome;

    public bool CustomEventSpawns;
    public BiomeEventSetting Event1;
    public BiomeEventSetting Event2;
    public BiomeEventSetting Event3;
    public BiomeEventSetting Event4;
    public BiomeEventSetting Event5;

    /// <summary>
    /// When set, Locations and LocationDensity replace the biome's own location table for this
    /// waypoint.
    /// </summary>
    public bool CustomLocationSpawns;
    [Range(0, 1)]
    public float LocationDensity;
    public List<SimpleLocationSpawnSetting> Locations;
}

[Serializable]
public class SimpleLocationSpawnSetting
{
    public BiomeLocationSetting Location;
    /// <summary>
    /// A plain value used directly as the selection probability, not a WaypointProbability.
    /// </summary>
    public float Probability = 100f;
}

[Serializable]
public class WaypointSpawnSetting
{
    /// <summary>
    /// The bracket applies from this waypoint onward, until a later entry with a higher MinWaypoint
    /// takes over.
    /// </summary>
    public int MinWaypoint;
    public List<BiomeSpawnSetting> Biomes;
}

[Serializable]
public class BiomeSpawnSetting
{
    public BiomeSetting Biome;
    public WaypointProbability Probability = new WaypointProbability();
    public float GetProbability(int wayPoint)
    {
        return Probability.GetProbability(wayPoint);
    }
}
