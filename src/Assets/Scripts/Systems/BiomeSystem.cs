/*
 * Drives the scrolling biome background along the path and everything tied to the current map
 * tile: music, lighting, event props and the temperature, humidity and poison readings. The track
 * holds three tile objects, each built from a pair of consecutive path tiles so its prefab can
 * show the transition between their biomes; MoveBackground slides them by BiomeProgress and, when
 * that progress wraps back, destroys the oldest and builds a new one at the far end. Init must run
 * before Update, since Update indexes all three Track slots. Update then moves the track and
 * refreshes event props and scheduling, music and lighting in that order.
 */
using System.Collections.Generic;
using Assets.Scripts.ParticleEffects;
using Assets.Scripts.Systems;
using Lean.Pool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Assets.Scripts.Gameplay.Events;
using Assets.Scripts.Gameplay.Plants;

/// <summary>
/// One segment of the biome track: the spawned tile prefab, the event props parented to it (null
/// until an event spawns some), and the two biome IDs whose pair chose the prefab.
/// </summary>
public class BiomeObject
{
    public BiomeTileBehaviour BiomeTileGameObject;
    public List<GameObject> EventObjects;
    public int BiomeId1;
    public int BiomeId2;
}

public static class BiomeSystem
{
    // This value must be in sync with the biome track visual rotation defined by the animators in the scene. 
    public const float BiomeYRotation = -29.576f;

    /// <summary>
    /// Setting the transition progress to the full lerp duration makes the first lighting lerp
    /// factor at least 1, so lighting is not faded in from its defaults.
    /// </summary>
    public static void PreLoadInit(World world)
    {
        world.BiomeTrack.LastBiomeProgress = 0.0f;
        world.BiomeTrack.BiomeTransitionProgress = Game.Settings.BiomeTrackSettings.BiomeSettingsLerpDuration;
        world.BiomeTrack.CurrentLightData.LightRotation = Quaternion.identity;
    }
    
    public static void Init(World world, bool hasBeenLoaded)
    {
        world.BiomeTrack.Track = new BiomeObject[3];
        world.BiomeTrack.LastBiomeProgress = 0.0f;

        // When scrolling the world map, it will automatically go up by one step. So we provide entries to account for that.
        var previousPreviousTile = GetTileFromPathIndex(world, world.WorldMap.CurrentPathIndex - 1);
        var previousTile = GetTileFromPathIndex(world, world.WorldMap.CurrentPathIndex);
        var nextTile = GetTileFromPathIndex(world, world.WorldMap.CurrentPathIndex + 1);
        var nextNextTile = GetTileFromPathIndex(world, world.WorldMap.CurrentPathIndex + 2);

        // Slot i spans path tiles CurrentPathIndex - 1 + i and CurrentPathIndex + i; at path index
        // 0 the clamp makes slot 0 use tile 0 for both ends.
        world.BiomeTrack.Track[0] = CreateBiome(previousPreviousTile, previousTile);
        world.BiomeTrack.Track[1] = CreateBiome(previousTile, nextTile);
        world.BiomeTrack.Track[2] = CreateBiome(nextTile, nextNextTile);
        // Returns at once while CurrentBiome is null; CurrentBiome is first assigned inside
        // MoveBackground.
        UpdateBiomeMusic(world);
        // With LastBiomeProgress just reset to 0, this only positions the slots and sets the
        // current biome and event, without shifting, unless BiomeProgress is negative.
        MoveBackground(world);
        
        // If this is a loaded session, we don't want to overwrite the light data with default settings for that biome.
        if (!hasBeenLoaded)
        {
            world.BiomeTrack.CurrentLightData = GenerateLightDataForBiome(world, GetCurrentBiome(world));
        }
        else
        {
            // A loaded session keeps its stored light data; only event-prop visibility is
            // refreshed.
            ShowEventObjectOnBiomeTrack(world);
        }

        UpdateBiomeLighting(world);
    }
    
    public static MapTile GetTileFromPathIndex(World world, int index)
    {
        // Out-of-range indices clamp to the path ends, so -1 gives the first tile and anything
        // past the end repeats the last.
        index = Mathf.Clamp(index, 0, world.WorldMap.CurrentPath.Count - 1);
        var tile = world.WorldMap.CurrentPath[index];
        return tile;
    }
    
    private static BiomeObject CreateBiome(MapTile previousTile, MapTile nextTile)
    {
        var id1 = previousTile.BiomeId;
        var id2 = nextTile.BiomeId;
        BiomeTileBehaviour prefab;
        
        // The lookup is indexed by (previous biome, next biome), so swapping the arguments selects
        // the opposite transition.
        prefab = Object.Instantiate(Game.Settings.BiomeTrackSettings.BiomeTileLookup[id1, id2].TilePrefab, Game.SceneReferences.BackgroundRoot);
        // Matches the scene's track rotation so the tile lines up with the direction
        // MoveBackground slides along.
        prefab.transform.localRotation = Quaternion.Euler(0, BiomeYRotation, 0);

        var biome = new BiomeObject
                    {
                        BiomeId1 = id1, 
                        BiomeId2 = id2, 
                        BiomeTileGameObject = prefab
                    };

        // Have to perform this check here, as we also need to spawn the event objects when the game is first starting.
        if (nextTile.TileType == EMapTileType.Event)
        {
            // Props belong to the slot whose far end is the event tile.
            SpawnEventObjectsOnTile(biome, nextTile.EventId);
        }

        return biome;
    }
    
    public static void SpawnEventObjectsOnTile(BiomeObject biomeTile, short eventId)
    {
        BiomeEventSetting eventSetting = Game.Settings.BiomeEventSettings[eventId];
        
        if (eventSetting.SpawnGameObjects.Enabled)
        {
            // Background decoration is shown or hidden on every call, even when props already
            // exist.
            biomeTile.BiomeTileGameObject.BackgroundObjectRoot.gameObject.SetActive(!eventSetting.SpawnGameObjects.HideBiomeObjects);
            // Props are only spawned into an empty list, so calling this again for the same slot,
            // as MoveBackground does after a shift, does not duplicate them.
            if (biomeTile.EventObjects == null || biomeTile.EventObjects.Count <= 0)
            {
                biomeTile.EventObjects = new List<GameObject>();
                foreach (GameObjectSpawnSettings settings in eventSetting.SpawnGameObjects.SpawnSettings)
                {
                    GameObject instance = Object.Instantiate(settings.GameObject, biomeTile.BiomeTileGameObject.transform);
                    if (settings.ParentedToOnbu)
                    {
                        instance.AddComponent<BiomeParticleRevertWorldMovement>();
                    }
                
                    if (settings.DestroyBackgroundObjectsInRadius)
                    {
                        foreach (Transform child in biomeTile.BiomeTileGameObject.BackgroundObjectRoot)
                        {
                            // Each background child within DestroyRadius of the prop position plus
                            // DestroyCenterOffset is destroyed; Object.Destroy takes effect at the
                            // end of the frame, so the child loop still runs over all children.
                            if (Vector3.Distance(instance.transform.position + settings.DestroyCenterOffset, child.position) <= settings.DestroyRadius)
                            {
                                Object.Destroy(child.gameObject);
                            }
                        }
                    }
                    biomeTile.EventObjects.Add(instance);
                }
            }
        }
    }
    
    public static void Update(World world)
    {
        // Order matters: MoveBackground updates CurrentBiome and CurrentBiomeEvent, which the
        // event, music and lighting steps then read.
        MoveBackground(world);
        UpdateBiomeEvent(world);
        UpdateBiomeMusic(world);
        UpdateBiomeLighting(world);
    }

    private static void ShowEventObjectInAnimalView(World world, GameObject go, bool show, bool instantly = false)
    {
        // Objects with a FadeEffect fade in or out, or switch at once when instantly is set;
        // others are toggled active.
        FadeEffect fade = go.GetComponent<FadeEffect>();
        if (fade != null)
        {
            fade.Fade(show, instantly);
        }
        else
        {
            go.SetActive(show);
        }
    }

    private static void ShowEventObjectOnBiomeTrack(World world)
    {
        // Slot 0 follows the current tile's animal-view visibility, slot 1 the next tile's, and
        // slot 2 is always hidden.
        if (world.BiomeTrack.Track[0].EventObjects != null)
        {
            world.BiomeTrack.Track[0].EventObjects.ForEach(o =>
            {
                ShowEventObjectInAnimalView(world, o, world.WorldMap.CurrentTile.IsEventVisibleAnimalView);
            });
        }
        if (world.BiomeTrack.Track[1].EventObjects != null)
        {
            world.BiomeTrack.Track[1].EventObjects.ForEach(o =>
            {
                ShowEventObjectInAnimalView(world, o, world.WorldMap.NextTile.IsEventVisibleAnimalView);
            });
        }
        if (world.BiomeTrack.Track[2].EventObjects != null)
        {
            world.BiomeTrack.Track[2].EventObjects.ForEach(o => { ShowEventObjectInAnimalView(world, o, false); });
        }
    }
    
    private static void UpdateBiomeEvent(World world)
    {
        ShowEventObjectOnBiomeTrack(world);
        // Having no event or being outside it clears EventInitialised, so entering again schedules
        // the event again.
        if (world.BiomeTrack.CurrentBiomeEvent == null ||
            !WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile))
        {
            world.BiomeTrack.EventInitialised = false;
            return;
        }

        var currentEvent = world.BiomeTrack.CurrentBiomeEvent;
        var tile = world.WorldMap.CurrentTile;
        
        // In the case of instant removal of an event, we have to remove it the frame it wanders into the players aura.
        // This way, the rabbit doesn't get the chance to protect itself against damage.
        if (currentEvent.InvisibleConsumption)
        {
            if (tile.EventId == currentEvent.ID)
            {
                // For events without stat resources, removal needs EventInitialised from an
                // earlier call, since it is only set further down; events with stat resources are
                // removed once ResourceConsumed is set.
                if ((world.BiomeTrack.EventInitialised && !currentEvent.AnimalStatResources.Enabled) || 
                    (currentEvent.AnimalStatResources.Enabled && world.BiomeTrack.ResourceConsumed)) 
                {
                    tile.RemoveEvent();
                }
            }
        }

        if (tile.OnbuInEffectRadius && tile.EventActive)
        {
            // EventInitialised makes scheduling happen once per stay inside the effect radius.
            if (!world.BiomeTrack.EventInitialised)
                GlobalEventSystem.ScheduleEvent(world, currentEvent);
            world.BiomeTrack.EventInitialised = true;
        }
    }

    private static void MoveBackground(World world)
    {
        var before = world.BiomeTrack.LastBiomeProgress;
        var now = world.WorldMap.BiomeProgress;
        world.BiomeTrack.LastBiomeProgress = now;

        // BiomeProgress dropping below its last value means the walk has entered the next path
        // tile: 0.95 followed by 0.02 triggers a shift.
        if (before > now)
        {
            // Read with the already advanced path index, so these are the two ends of the new far
            // slot.
            var nextTile = GetTileFromPathIndex(world, world.WorldMap.CurrentPathIndex + 1);
            var nextNextTile = GetTileFromPathIndex(world, world.WorldMap.CurrentPathIndex + 2);

            // Shift the tiles to the left.
            if (world.BiomeTrack.Track[0].BiomeTileGameObject != null)
            {
                Object.Destroy(world.BiomeTrack.Track[0].BiomeTileGameObject.gameObject);
            }

            var eventObjects = world.BiomeTrack.Track[0].EventObjects;
            if (eventObjects != null)
            {
                foreach (var go in eventObjects)
                {
                    Object.Destroy(go);
                }
                eventObjects.Clear();
            }

            // Slots move down by one; the old slot 0 was destroyed above.
            world.BiomeTrack.Track[0] = world.BiomeTrack.Track[1];
            world.BiomeTrack.Track[1] = world.BiomeTrack.Track[2];
            
            if (nextTile.TileType == EMapTileType.Event)
            {
                // The new middle slot gets props if its far-end tile is an event; props it already
                // has are left as they are.
                SpawnEventObjectsOnTile(world.BiomeTrack.Track[1], nextTile.EventId);
            }
            
            var newTile = CreateBiome(nextTile, nextNextTile);
            world.BiomeTrack.Track[2] = newTile;
        }
        
        // Same value as BiomeYRotation.
        float rotationY = -29.576f * Mathf.Deg2Rad; // This rotation should match the main parents of track used in the scene.
        
        // Animation top-left to bottom-right
        var current = new Vector3(Mathf.Cos(rotationY), 0, -Mathf.Sin(rotationY));

        Vector3 diff = current * Game.Settings.BiomeTrackSettings.BiomeTileSize;
        // Slots sit one tile size apart along the track direction, pulled back by the progress:
        // with BiomeTileSize 10 and progress 0.25 they sit at -2.5, 7.5 and 17.5 units along it,
        // all at FloorHeightOffset height.
        Vector3 pos = -(current * Game.Settings.BiomeTrackSettings.BiomeTileSize) * now;
        pos.y = Game.Settings.BiomeTrackSettings.FloorHeightOffset;
        
        for (var index = 0; index < world.BiomeTrack.Track.Length; index++)
        {
            var t = world.BiomeTrack.Track[index];
            t.BiomeTileGameObject.transform.localPosition = pos;
            if (t.EventObjects != null)
            {
                foreach (var go in t.EventObjects)
                {
                    // Event props are re-placed each call at a fixed local offset from their tile.
                    go.transform.localPosition = new Vector3(Game.Settings.BiomeTrackSettings.EventPositionXOffset, 0.0f, 0.0f);
                }
            }
            pos += diff;
        }

        // Biome settings have changed!
        var oldBiome = world.BiomeTrack.CurrentBiome;
        var oldEvent = world.BiomeTrack.CurrentBiomeEvent;
        
        var newBiome = GetCurrentBiome(world);
        var newEvent = GetCurrentBiomeEvent(world);

        if(oldBiome != newBiome)
        {
            // Counts every biome change, including the first assignment from null.
            world.BiomeTrack.CurrentBiomeCount++;
        }
        
        if (oldBiome != newBiome || oldEvent != newEvent)
        {
            if (oldBiome != newBiome)
            {
                world.BiomeTrack.LastBiome = oldBiome;
                world.BiomeTrack.CurrentBiome = newBiome;

                // This resets the lerp before the next call in Update();
                world.BiomeTrack.BiomeTransitionProgress = 0.0f;

                // No notification for the first biome, when the previous value is null.
                if (oldBiome != null)
                {
                    UISystem.ShowNotification(world, Game.Settings.Notifications.NewBiome, "BiomeName", newBiome.Name.ToStringNoRTL());
                }
            }

            if (oldEvent != newEvent)
            {
                world.BiomeTrack.LastBiomeEvent = oldEvent;
                world.BiomeTrack.CurrentBiomeEvent = newEvent;
                
                // A new or cleared event starts with no resource consumed or in effect.
                world.BiomeTrack.ConsumedResource = 0;
                world.BiomeTrack.ResourceConsumed = false;
                world.BiomeTrack.ResourceInEffect = false;
            }
        }
    }

    public static void UpdateBiomeMusic(World world)
    {
        if (world.BiomeTrack.CurrentBiome == null)
            return;

        BiomeSetting currentBiome = world.BiomeTrack.CurrentBiome;
        BiomeEventSetting currentEvent = world.BiomeTrack.CurrentBiomeEvent;
        bool inEvent = WorldMapSystem.IsOnbuInsideEvent(world, world.WorldMap.CurrentTile);
        
        // Music is chosen in layers, each replacing the last: day loops, night loops if set, event
        // overrides while inside the event or when distance is ignored, then the end-screen music.
        MusicSetting music = world.BiomeTrack.CurrentBiome.MusicLoop;
        MusicSetting envMusic = world.BiomeTrack.CurrentBiome.EnvironmentLoop;
        if (TimeSystem.IsNight(world))
        {
            music = currentBiome.NightMusicLoop != null ? currentBiome.NightMusicLoop : music;
            envMusic = currentBiome.NightEnvironmentLoop != null ? currentBiome.NightEnvironmentLoop : envMusic;
        }

        if (currentEvent != null)
        {
            if (currentEvent.OverrideMusic.Enabled)
            {
                if (inEvent || (currentEvent.IgnoreEventEffectDistanceForMusic))
                {
                    music = currentEvent.OverrideMusic.MusicLoop;
                }
            }
        }
        
        if (currentEvent != null)
        {
            if (currentEvent.OverrideEnvironmentMusic.Enabled)
            {
                if (inEvent || (currentEvent.IgnoreEventEffectDistanceForMusic))
                {
                    envMusic = currentEvent.OverrideEnvironmentMusic.EnvironmentLoop;
                }
            }
        }

        GameEndPanel ui = Game.SceneReferences.UIRoot.GameEndPanel;
        if (world.GameEndScreenShown && ui.PlayMusic(world))
        {
            music = ui.EndMusic;
        }

        Game.SceneReferences.MusicPlayer.PlayBiomeMusic(music, envMusic);
    }
    
    public static BiomeSetting GetCurrentBiome(World world)
    {
        // Reads the current tile, not BiomeTrack.CurrentBiome, which is why MoveBackground can
        // compare the two to detect a change.
        var index = world.WorldMap.CurrentTile.BiomeId;
        return Game.Settings.BiomeSettings[index];
    }
    
    public static BiomeEventSetting GetCurrentBiomeEvent(World world)
    {
        var tile = world.WorldMap.CurrentTile;
        if (tile != null)
        {
            if (tile.TileType == EMapTileType.Event)
            {
                var index = tile.EventId;
                return Game.Settings.BiomeEventSettings[index];
            }
        }

        return null;
    }

    public static short GetCurrentBiomeEventId(World world)
    {
        var tile = world.WorldMap.CurrentTile;
        if (tile != null)
        {
            if (tile.TileType == EMapTileType.Event)
            {
                return tile.EventId;
            }
        }

        // -1 means the current tile is missing or carries no event.
        return -1;
    }

    public static TemperatureType GetBiomeTemperature(World world)
    {
        // A debug value wins; otherwise the first active effect with Set returns its fixed value,
        // discarding changes summed before it.
        if (Game.Data.DebugData.DebugTemperatureSet)
        {
            return Game.Data.DebugData.DebugTemperature;
        }

        int addition = 0;
        foreach (var effect in world.StatusEffects.ActiveEffects)
        {
            if (effect.Setting.ChangeTemperature.Enabled)
            {
                if (effect.Setting.ChangeTemperature.Set)
                {
                    return effect.Setting.ChangeTemperature.FixedTemperature;
                }
                addition += effect.Setting.ChangeTemperature.TemperatureChange;
            }
        }

        // Before CurrentBiome is set, the first biome setting's ID is used; the ID then indexes
        // BiomeSettings.
        short biomeId = world.BiomeTrack.CurrentBiome != null
                            ? world.BiomeTrack.CurrentBiome.ID
                            : Game.Settings.BiomeSettings[0].ID;

        // Biome default plus summed changes is clamped to the enum range: a default of 2 with
        // changes +1 and +3 and a Count of 5 gives 6, clamped to 4.
        return (TemperatureType)Mathf.Clamp((int)Game.Settings.BiomeSettings[biomeId].DefaultTemperature + addition, 0, (int)TemperatureType.Count - 1);
    }

    public static HumidityType GetBiomeHumidity(World world)
    {
        if (Game.Data.DebugData.DebugHumiditySet)
        {
            return Game.Data.DebugData.DebugHumidity;
        }

        int addition = 0;
        foreach (var effect in world.StatusEffects.ActiveEffects)
        {
            if (effect.Setting.ChangeHumidity.Enabled)
            {
                if (effect.Setting.ChangeHumidity.Set)
                {
                    return effect.Setting.ChangeHumidity.FixedHumidity;
                }
                addition += effect.Setting.ChangeHumidity.HumidityChange;
            }
        }
        
        // Unlike temperature, humidity reads the biome from the current tile.
        short biomeId = world.WorldMap.CurrentTile.BiomeId;

        return (HumidityType)Mathf.Clamp((int)Game.Settings.BiomeSettings[biomeId].DefaultHumidity + addition, 0, (int)HumidityType.Count-1);
    }

    public static PoisonType GetPoisonType(World world, PoisonType baseType)
    {
        if (Game.Data.DebugData.DebugPoisonSet)
        {
            return Game.Data.DebugData.DebugPoison;
        }
        
        int addition = 0;
        foreach (var effect in world.StatusEffects.ActiveEffects)
        {
            if (effect.Setting.ChangePoison.Enabled)
            {
                if (effect.Setting.ChangePoison.Set)
                {
                    return effect.Setting.ChangePoison.FixedPoison;
                }
                addition += effect.Setting.ChangePoison.PoisonChange;
            }
        }
        
        // Effects shift the given base level, clamped to the values below PoisonType.Count.
        var type = (PoisonType)Mathf.Clamp((int)(baseType) + addition, 0, (int)PoisonType.Count - 1);
        return type;
    }
    public static PoisonType GetPoisonType(World world)
    {
        var biomeIndex = world.WorldMap.CurrentTile.BiomeId;
        var biome = Game.Settings.BiomeSettings[biomeIndex];
        
        // Active states use the biome's air level, resting and sleeping its ground level, and any
        // other state reports None.
        switch (world.Animal.MovementState)
        {
            case AnimalMovementState.Walking:
            case AnimalMovementState.Running:
            case AnimalMovementState.Eating:
            case AnimalMovementState.StandingStill:
            case AnimalMovementState.Shaking:
                return GetPoisonType(world, biome.PoisonAmountAir);
            case AnimalMovementState.Resting:
            case AnimalMovementState.Sleeping:
                return GetPoisonType(world, biome.PoisonAmountGround);
        }
        return PoisonType.None;
    }
    
    public static float GetPoisonAmountAir(World world)
    {
        var biomeIndex = world.WorldMap.CurrentTile.BiomeId;
        var type = GetPoisonType(world, Game.Settings.BiomeSettings[biomeIndex].PoisonAmountAir);
        // The adjusted level indexes the per-second gain table.
        return Game.Settings.Environment.PoisonGainPerSecond[(int)type];
    }
    
    public static float GetPoisonAmountGround(World world)
    {
        var biomeIndex = world.WorldMap.CurrentTile.BiomeId;
        var type = GetPoisonType(world, Game.Settings.BiomeSettings[biomeIndex].PoisonAmountGround);
        return Game.Settings.Environment.PoisonGainPerSecond[(int)type];
    }

    public static float GetPoisonAmount(World world)
    {
        switch (world.Animal.MovementState)
        {
            case AnimalMovementState.Walking:
            case AnimalMovementState.Running:
            case AnimalMovementState.Eating:
            case AnimalMovementState.StandingStill:
            case AnimalMovementState.Shaking:
                return GetPoisonAmountAir(world);
            
            case AnimalMovementState.Resting:
            case AnimalMovementState.Sleeping:
                return GetPoisonAmountGround(world);
            default:
                return 0.0f;
        }
    }

    public static float ConvertToAnimalPoisonGain(World world, float basePoison)
    {
        var relativeFactor = Game.Settings.AnimalStatSettings.PoisonGainRelativeToVillagerPoisonGain;
        // Scales by 60 over the resting target bpm: with 120 bpm, a factor of 2 and a base of 3,
        // the gain is 3 × 0.5 × 2 = 3.
        var normalizedHeartrate = 60f / Game.Settings.AnimalStatSettings.HeartbeatTrends[(int)AnimalMovementState.Resting].TargetBpm; // Normalizing based on resting HR
        
        return basePoison * normalizedHeartrate * relativeFactor;
    }

    private static void UpdateBiomeLighting(World world)
    {
        BiomeSetting biome = GetCurrentBiome(world);
        world.BiomeTrack.BiomeTransitionProgress += world.Time.DeltaTime;
        // Progress grows every call and is reset to 0 by MoveBackground on a biome change; with a
        // 2 s duration and 0.5 s progress the factor is 0.25. The target is rebuilt each call, so
        // the current data keeps following the time of day.
        float lerp = world.BiomeTrack.BiomeTransitionProgress / Game.Settings.BiomeTrackSettings.BiomeSettingsLerpDuration;

        world.BiomeTrack.TargetLightData = GenerateLightDataForBiome(world, biome);
        world.BiomeTrack.CurrentLightData = BiomeLightData.Lerp(world.BiomeTrack.CurrentLightData, world.BiomeTrack.TargetLightData, lerp);

        Game.SceneReferences.PrimaryLight.color = world.BiomeTrack.CurrentLightData.PrimaryLightColor;
        Game.SceneReferences.PrimaryLight.transform.rotation = world.BiomeTrack.CurrentLightData.LightRotation;
        Game.SceneReferences.FlatGroundAndSkyCamera.backgroundColor = world.BiomeTrack.CurrentLightData.SkyColor;
        RenderSettings.fogColor = world.BiomeTrack.CurrentLightData.FogColor;
    }

    public static void ApplyLighting(World world, BiomeSetting setting)
    {
        // Replaces the current light data outright, with no lerp.
        world.BiomeTrack.CurrentLightData = GenerateLightDataForBiome(world, setting);
    }

    public static BiomeLightData GenerateLightDataForBiome(World world, BiomeSetting currentBiome)
    {
        BiomeLightData lightData = default(BiomeLightData);
        
        // The clock wraps every SecondsPerDay, so with 600-second days times 300 and 900 sample
        // the gradients at the same point.
        float timeOfDay = (float)(world.Time.Time % Game.Settings.SecondsPerDay / Game.Settings.SecondsPerDay); // Day/Night cycle in normalized time.
        
        lightData.PrimaryLightColor = currentBiome.LightSettings.PrimaryLightColorGradient.Evaluate(timeOfDay);
        lightData.AmbientColor = currentBiome.LightSettings.AmbientColorGradient.Evaluate(timeOfDay);
        lightData.SkyColor = currentBiome.LightSettings.SkyColorGradient.Evaluate(timeOfDay);
        lightData.LightIntensity = currentBiome.LightSettings.PrimaryLightIntensityCurve.Evaluate(timeOfDay);
        lightData.LightRotation = currentBiome.LightSettings.GetPrimaryLightRotation(timeOfDay);
        lightData.FogColor = currentBiome.LightSettings.FogColorGradient.Evaluate(timeOfDay);
        lightData.FogStartDistance = currentBiome.LightSettings.FogStartDistance;
        lightData.FogEndDistance = currentBiome.LightSettings.FogEndDistance;

        return lightData;
    }
}
