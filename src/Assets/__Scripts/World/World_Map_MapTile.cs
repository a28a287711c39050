/*
 * Holds the state of one cell of the Voronoi world map and keeps its scene model in step with that
 * state. Callers give a tile its role with SetBiome, SetLocation, SetDecoration, SetEvent or
 * SetWaypoint, and place it with SetLocalPosition. Event tiles then get path data from InitMapData
 * followed by InitEventData, and SetStartEndPoint turns that data into a crossing line. On each
 * UpdateUI call the tile creates or releases its model by distance to the player, moves event
 * models, works out whether the player is inside an event's trigger range, keeps the shared
 * visible-model list current, and ends finished events and scavenging missions. Save and Load use
 * one fixed field order, and Load repairs tiles whose settings ids no longer resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts;
using Assets.Scripts.HelperStructs;
using Assets.Scripts.Systems.WorldMap;
using UnityEngine;
using Utilities;
using VoronoiLib;
using VoronoiLib.Structures;
using Assets.Scripts.Settings;

[Serializable]
public class MapTile
{
    /// <summary>
    /// Map-root-space position with Y set to zero by SetLocalPosition, which also derives
    /// WorldPosition from it through the root transform.
    /// </summary>
    public Vector3 LocalPosition;
    public Vector3 WorldPosition;
    /// <summary>
    /// Sideways jitter for models whose CanHaveOffset is set, added as (x, 0, y) to WorldPosition.
    /// </summary>
    public Vector2 ModelOffset;
    public float X;
    public float Y;
    public int WaypointProgress;
    public int Index;
    public Color Color;
    public bool IsOnMainPath;
    public bool IsNextToPath;
    public bool IsEventVisible; // is event graphic visible or not
    public bool IsEventVisibleAnimalView; // true when event is active and if the player could see it based on animal position
    public bool EventActive;
    /// <summary>
    /// Set by SetTakeEffect when the player is inside the pre- or post-side trigger range of a
    /// visible event; it gates the forced emotion in UpdateUI.
    /// </summary>
    public bool OnbuInEffectRadius;
    public EMapTileType TileType;
    /// <summary>
    /// Settings indices where -1 means none; Load maps saved values through SettingsIndexLookup.
    /// </summary>
    public short BiomeId;
    public short LocationId;
    public short DecorationId;
    public short EventId;
    /// <summary>
    /// Fraction of the way from StartPoint to EndPoint for a moving event. UpdateUI removes the
    /// event once it reaches 1, or once it passes 0.7 for one-time movable events.
    /// </summary>
    public float EventProgress;
    public Vector3 StartPoint;
    public Vector3 EndPoint;
    /// <summary>
    /// Unit directions from this tile toward the previous and next path tile, written by
    /// InitMapData; until then they default to back and forward.
    /// </summary>
    public Vector3 PreWayDirection;
    public Vector3 PostWayDirection;
    public int NodesOnPath;
    /// <summary>
    /// Length of the crossing line; a value above zero marks an event that moves from StartPoint to
    /// EndPoint.
    /// </summary>
    public float CalculatedEventDistance;
    public float CalculatedMovementVelocity;
    /// <summary>
    /// Extra seconds added to a looping event's TotalLoopTime so that separate loops drift out of
    /// step; drawn from 1 to 9.
    /// </summary>
    public int MoveOffset;
    public bool EventObjectsTriggered;
    /// <summary>
    /// Trigger ranges, where -1 means not yet computed. The Max values are half the distance to the
    /// neighbouring path tile and are saved; Pre/PostEffectDistance are the Max values times
    /// OnbuDistanceToTrigger and are rebuilt on Load.
    /// </summary>
    public float MaxPreEffectDistance = -1f;
    public float PreEffectDistance = -1f;
    public float MaxPostEffectDistance = -1f;
    public float PostEffectDistance = -1f;
    public short MissionId;
    public bool MissionStarted;
    public FieldOccupantID ScavengingBuilding;
    /// <summary>
    /// Count of completed missions; StartMission refuses the tile once this reaches 1.
    /// </summary>
    public int TimesVisited;

    public FortuneSite VoronoiSite;
    public MapSection Section;
    /// <summary>
    /// Stays null for Normal tiles and while the tile is outside the visible radius.
    /// </summary>
    public WorldMapModel Model;

    public bool HasBeenLoaded = false;

    public MapTile()
    {
    }

    /// <summary>
    /// Every settings id starts at -1, so the tile begins as a grey Normal tile with no biome,
    /// location, decoration, mission or event.
    /// </summary>
    public MapTile(MapSection section, int index, float x, float y, System.Random rnd)
    {
        this.Section = section;
        this.Index = index;
        this.X = x;
        this.Y = y;

        this.BiomeId = -1;
        this.LocationId = -1;
        this.DecorationId = -1;
        this.MissionId = -1;
        this.EventId = -1;
        this.MissionStarted = false;
        this.ScavengingBuilding = FieldOccupantID.None;
        this.Color = Color.grey;
        this.IsNextToPath = false;
        this.IsOnMainPath = false;
        this.TileType = EMapTileType.Normal;
        this.WaypointProgress = 0;
        this.IsEventVisible = false;
        this.IsEventVisibleAnimalView = true;
        this.HasBeenLoaded = false;
        this.EventProgress = 0;
        this.PreWayDirection = Vector3.back;
        this.PostWayDirection = Vector3.forward;
        this.NodesOnPath = 0;
        this.MoveOffset = 0;
        // Each component is NextDouble()/2 - 0.5, so it lies in [-0.5, 0); for example, a draw of
        // 0.6 gives -0.2.
        this.ModelOffset = new Vector2((float)(rnd.NextDouble() / 2) - .5f, (float)(rnd.NextDouble() / 2) - .5f);
        this.EventObjectsTriggered = false;
    }

    /// <summary>
    /// The unsafe context is needed for pointer access to the scavenging building's Cold data.
    /// </summary>
    public unsafe void UpdateUI(World world, bool isInCameraView)
    {
        var modelPosition = WorldPosition;
        // Models are created 20% further out than the ViewRadius that CheckInteractive uses, so
        // they exist a little before they can be selected.
        var visibleRadius = world.WorldMap.ViewRadius * 1.2f;
        var onbuDistance = Vector3.Distance(WorldPosition, world.WorldMap.PlayerPosition);
        float eventDistance = 0;
        var isInVisibleRadius = onbuDistance <= visibleRadius;
        // True when the player lies on the previous-tile side of this tile; this selects the
        // pre-side trigger range in SetTakeEffect.
        var isPrePos = Vector3.Dot(world.WorldMap.PlayerPosition - modelPosition, PreWayDirection) > 0;

        // A moving event's model is interpolated along its crossing line. The tile also counts as
        // in range when that moving model, and not only the tile centre, is near the player.
        if (CalculatedEventDistance > 0)
        {
            modelPosition = Vector3.Lerp(StartPoint, EndPoint, EventProgress);
            // Progress gained this frame. With the distance set by InitEventData this comes to 1 /
            // (2 * animalTilePassTime + sleepTime) per second; for example, a 45 s crossing adds
            // about 0.0022 at 0.1 s per frame.
            var angle = CalculatedMovementVelocity * Time.deltaTime / CalculatedEventDistance;
            eventDistance = Vector3.Distance(modelPosition, WorldPosition);
            isInVisibleRadius |= Vector3.Distance(modelPosition, world.WorldMap.PlayerPosition) <= visibleRadius;

            EventProgress += angle;
            // Visibility is only switched on here, so a seen event stays visible until ShowEvent
            // or RemoveEvent clears it.
            if (isInVisibleRadius && !IsEventVisible)
            {
                IsEventVisible = true;
            }
        }

        CreateModels(isInVisibleRadius);

        // Decorations only need creation and release, so they skip event, selection and mission
        // handling.
        if (TileType == EMapTileType.Decoration)
        {
            return;
        }

        if (Model != null)
        {
            if (TileType == EMapTileType.Event && Model.EventSetting != null)
            {
                bool changedPos = false;
                if (Model.EventSetting.MovableEventLoop.Enabled)
                {
                    var loopSetting = (Model.EventSetting.MovableEventLoop);
                    // Half the loop period. For example, TotalLoopTime 10 and MoveOffset 4 give 7,
                    // so t runs from 0 to 1 over 7 s and back over the next 7 s; at world time
                    // 3.5, t is 0.5.
                    var roadTime = (loopSetting.TotalLoopTime + MoveOffset) / 2.0f;
                    var t = Mathf.PingPong((float)world.Time.Time, roadTime) / roadTime;
                    var distFromCenter = loopSetting.MoveOverTimeFunction.Evaluate(t);
                    // Offset in a frame whose forward axis is PostWayDirection: across from -0.5
                    // to 0.5 with t, and along by the curve value minus 0.5, scaled by
                    // DistanceOnMap. For curve values in 0..1 the model stays within a square of
                    // that side centred on the tile.
                    var pos = Quaternion.FromToRotation(Vector3.forward, PostWayDirection) *
                              new Vector3(t - 0.5f, 0, distFromCenter - 0.5f) *
                              loopSetting.DistanceOnMap;
                    modelPosition = WorldPosition + pos;
                    eventDistance = Vector3.Distance(modelPosition, WorldPosition);
                    Model.gameObject.transform.position = modelPosition;
                    changedPos = true;
                }
                else if (Model.EventSetting.MovableOneTimeEvent.Enabled)
                {
                    Model.gameObject.transform.position = modelPosition;
                    if (Model.EventSetting.MovableOneTimeEvent.ScaleInAndOut)
                    {
                        // Scale grows as 5 * progress up to 1 at 0.2, holds at 1 until 0.5, then
                        // shrinks as 5 * (0.7 - progress) down to 0 at 0.7; for example, progress
                        // 0.6 gives 0.5.
                        Model.gameObject.transform.localScale = Vector3.one *
                            (EventProgress < .2f ? EventProgress : EventProgress >= .5f ? .7f - EventProgress : .2f) * 5;
                    }

                    changedPos = true;
                    // Past 0.7 the model has shrunk away, so the event is removed and the rest of
                    // this update is skipped.
                    if (EventProgress > 0.7f)
                    {
                        RemoveEvent();
                        return;
                    }
                }

                // Applies the event's emotion to the animal once per event; EventObjectsTriggered
                // is saved, so reloading does not fire it again.
                if (Model.EventSetting.ForcedEmotions && OnbuInEffectRadius && !EventObjectsTriggered)
                {
                    EventObjectsTriggered = true;
                    world.Animal.EmotionStartTime = world.Time.Time;
                    world.Animal.EmotionDuration = Model.EventSetting.EmotionDuration;
                    world.Animal.EmotionValue = Model.EventSetting.EmotionTrustValue;
                }

                // The player distance is reduced by 0.6 times the player model's SelectionRadius;
                // for example, 5 with a radius of 2 is compared as 3.8.
                SetTakeEffect(onbuDistance - world.WorldMap.PlayerModel.ModelSetting.SelectionRadius * 0.6f, eventDistance, changedPos, isPrePos);
            }

            // VisibleModels only holds models that are in camera view, active, within ViewRadius
            // and selectable, and IsInVisibleList stops a model from being added twice.
            if (isInCameraView && Model.gameObject.activeInHierarchy)
            {
                var modelInteractive = Model.CheckInteractive(world);
                Model.UpdateUi(world);

                if (modelInteractive && !Model.IsInVisibleList && Model.ModelSetting != null && Model.ModelSetting.Selectable)
                {
                    world.WorldMap.VisibleModels.Add(Model);
                    Model.IsInVisibleList = true;
                }
                else if (!modelInteractive)
                {
                    world.WorldMap.VisibleModels.Remove(Model);
                    Model.IsInVisibleList = false;
                }
            }
            else
            {
                world.WorldMap.VisibleModels.Remove(Model);
                Model.IsInVisibleList = false;
            }

            // A moving event that has reached the end of its crossing line is removed together
            // with its model.
            if (EventProgress >= 1)
            {
                RemoveEvent();
            }
        }

          // A started mission ends when its building's work is no longer scavenging, and it counts
          // as completed only if the building was not damaged. If the building cannot be found,
          // the mission is left running.
          if (TileType == EMapTileType.ScavengingLocation && MissionStarted)
        {
            if (WorldUtil.GetFieldOccupant(world, ScavengingBuilding, out var building))
            {
                var workType = building.Cold->Work.Type;
                if (workType != WorkType.Scavenging)
                {
                    EndMission(world, !building.Cold->WasDamaged);
                }
            }
        }
    }

    /// <summary>
    /// EventActive holds when the event model lies within the larger of the two trigger ranges. For
    /// a visible event, the player counts as inside on the pre side at up to PreEffectDistance, and
    /// on the post side only when strictly closer than PostEffectDistance.
    /// </summary>
    private void SetTakeEffect(float onbuDistance, float eventDistance, bool showIfInsideOnly, bool isPrePos)
    {
        EventActive = eventDistance <= Mathf.Max(PreEffectDistance, PostEffectDistance);
        OnbuInEffectRadius = IsEventVisible && (isPrePos ? onbuDistance <= PreEffectDistance : onbuDistance < PostEffectDistance);
        IsEventVisibleAnimalView = IsEventVisible && EventActive;
    }

    /// <summary>
    /// Writes the newest layout, and Load must read the same fields in the same order; Load handles
    /// older layouts with version checks. The model, section, site, colour, crossing points and
    /// derived effect distances are not written.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(LocalPosition);
        writer.Write(WorldPosition);
        writer.Write(ModelOffset);
        writer.Write(Index);
        writer.Write(X);
        writer.Write(Y);
        writer.Write(IsOnMainPath);
        writer.Write(IsNextToPath);
        writer.Write(BiomeId);
        writer.Write(LocationId);
        writer.Write(MissionId);
        writer.Write(MissionStarted);
        writer.Write(ScavengingBuilding.ID);
        writer.Write(TimesVisited);
        writer.Write(EventId);
        writer.Write((byte)TileType);
        writer.Write(WaypointProgress);
        writer.Write(IsEventVisible);
        writer.Write(EventActive);
        writer.Write(OnbuInEffectRadius);
        writer.Write(IsEventVisibleAnimalView);
        writer.Write(MaxPreEffectDistance);
        writer.Write(MaxPostEffectDistance);
        writer.Write(EventProgress);
        writer.Write(PreWayDirection);
        writer.Write(PostWayDirection);
        writer.Write(NodesOnPath);
        writer.Write(CalculatedEventDistance);
        writer.Write(CalculatedMovementVelocity);
        writer.Write(DecorationId);
        writer.Write(MoveOffset);
        writer.Write(EventObjectsTriggered);
    }

    /// <summary>
    /// Rebuilds a tile from Save data, passing saved settings ids through indexLookup. It then
    /// derives the missing state: colour from the biome, trigger ranges from the event setting, and
    /// a Normal type where the referenced settings no longer resolve.
    /// </summary>
    public static MapTile Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        MapTile tile = new MapTile();
        tile.LocalPosition = reader.ReadVector3();
        tile.WorldPosition = reader.ReadVector3();
        tile.ModelOffset = reader.ReadVector2();
        tile.Index = reader.ReadInt32();
        tile.X = reader.ReadSingle();
        tile.Y = reader.ReadSingle();
        tile.IsOnMainPath = reader.ReadBoolean();
        tile.IsNextToPath = reader.ReadBoolean();
        tile.BiomeId = indexLookup.BiomeSettings.GetNewIndex(reader.ReadInt16());
        tile.LocationId = indexLookup.BiomeLocationSettings.GetNewIndex(reader.ReadInt16());
        tile.MissionId = indexLookup.ScavengingMissions.GetNewIndex(reader.ReadInt16());
        tile.MissionStarted = reader.ReadBoolean();
        tile.ScavengingBuilding = new FieldOccupantID(reader.ReadUInt16());
        tile.TimesVisited = reader.ReadInt32();
        tile.EventId = indexLookup.BiomeEventSettings.GetNewIndex(reader.ReadInt16());
        tile.TileType = (EMapTileType) reader.ReadByte();
        tile.WaypointProgress = reader.ReadInt32();
        tile.IsEventVisible = reader.ReadBoolean();
        // Saves before version 90 lack these three flags, so they keep their default false.
        if (version >= 90)
        {
            tile.EventActive = reader.ReadBoolean();
            tile.OnbuInEffectRadius = reader.ReadBoolean();
            tile.IsEventVisibleAnimalView = reader.ReadBoolean();
        }
        tile.MaxPreEffectDistance = reader.ReadSingle();
        tile.MaxPostEffectDistance = reader.ReadSingle();
        tile.EventProgress = reader.ReadSingle();
        tile.PreWayDirection = reader.ReadVector3();
        tile.PostWayDirection = reader.ReadVector3();
        tile.NodesOnPath = reader.ReadInt32();
        tile.CalculatedEventDistance = reader.ReadSingle();
        tile.CalculatedMovementVelocity = reader.ReadSingle();
        tile.DecorationId = indexLookup.BiomeDecorationSettings.GetNewIndex(reader.ReadInt16());
        if (version >= 99)
        {
            tile.MoveOffset = reader.ReadInt32();
        }
        else
        {
            // Older saves have no offset, so one is drawn from 1 to 9 as in InitEventData, because
            // the integer Range excludes its upper bound.
            tile.MoveOffset = UnityEngine.Random.Range(1, 10);
        }

        if (version >= 107)
        {
            tile.EventObjectsTriggered = reader.ReadBoolean();
        }

        // Restores Color, which Save does not write.
        if (tile.BiomeId >= 0)
        {
            tile.SetBiome(tile.BiomeId);
        }

        // Trigger ranges are rebuilt from the saved maxima, and non-moving events drop any
        // crossing data. An event whose id no longer maps to a setting is removed; RemoveEvent
        // accepts a null Model.
        if (tile.TileType == EMapTileType.Event)
        {
            if (tile.EventId >= 0)
            {
                var setting = Game.Settings.BiomeEventSettings[tile.EventId];
                tile.PreEffectDistance = tile.MaxPreEffectDistance * setting.OnbuDistanceToTrigger;
                tile.PostEffectDistance = tile.MaxPostEffectDistance * setting.OnbuDistanceToTrigger;
                if (!setting.MovableOneTimeEvent.Enabled && !setting.MovableEventLoop.Enabled)
                {
                    tile.CalculatedEventDistance = 0;
                    tile.EventProgress = 0;
                }
            }
            else
            {
                tile.RemoveEvent();
            }
        }

        // A location without its location or mission setting, or a decoration without its setting,
        // becomes Normal, so CreateModelFromPool never indexes the settings with -1.
        if (tile.TileType == EMapTileType.ScavengingLocation)
        {
            if (tile.LocationId < 0 || tile.MissionId < 0)
            {
                tile.TileType = EMapTileType.Normal;
            }
        }

        if (tile.TileType == EMapTileType.Decoration && tile.DecorationId < 0)
        {
            tile.TileType = EMapTileType.Normal;
        }

        // StartPoint and EndPoint are not saved, so they are recomputed from the loaded position,
        // direction and distance.
        if (tile.CalculatedEventDistance > 0)
        {
            tile.SetStartEndPoint();
        }

        tile.HasBeenLoaded = true;
        return tile;
    }

    /// <summary>
    /// Marks the tile as a scavenging location and picks one of its missions at random, weighted by
    /// each mission's probability at this tile's WaypointProgress.
    /// </summary>
    public void SetLocation(short locationId, System.Random rng)
    {
        TileType = EMapTileType.ScavengingLocation;
        LocationId = locationId;
        var location = Game.Settings.BiomeLocationSettings[locationId];
        var mission = location.Missions.RandomItemProbability(m => m.GetProbability(WaypointProgress), rng);
        MissionId = mission.Mission.ID;
    }

    public void SetDecoration(short decorationId)
    {
        TileType = EMapTileType.Decoration;
        DecorationId = decorationId;
    }

    /// <summary>
    /// Callers pass whether the tile is in range. In range, a non-Normal tile without a model gets
    /// one, and an existing event model follows IsEventVisible; out of range, the model is
    /// released.
    /// </summary>
    public void CreateModels(bool instantiate)
    {
        if (instantiate)
        {
            if (Model == null && TileType != EMapTileType.Normal)
            {
                CreateModelFromPool();
            }
            else if (Model != null && TileType == EMapTileType.Event)
            {
                Model.gameObject.SetActive(IsEventVisible);
            }
        }
        else
        {
            if (Model != null)
            {
                ReturnModelToPool();
            }
        }
    }

    public void SetEvent(short biomeEventId)
    {
        TileType = EMapTileType.Event;
        EventId = biomeEventId;
    }

    public void RemoveEvent()
    {
        TileType = EMapTileType.Normal;
        EventId = -1;
        CalculatedEventDistance = 0;
        CalculatedMovementVelocity = 0;
        IsEventVisible = false;
        IsEventVisibleAnimalView = false;
        ReturnModelToPool();
    }

    /// <summary>
    /// Sends workers from the building on this tile's mission, with a duration computed from the
    /// model position (tile plus offset) and a seed taken from the tile. A tile already completed
    /// once is refused.
    /// </summary>
    public void StartMission(World world, FieldOccupantID building)
    {
        if (WorldUtil.GetFieldOccupant(world, building, out var occupant))
        {
            if (TimesVisited >= 1)
            {
                Debug.LogError("This location has no scavengeable resources left");
                return;
            }

            var seconds = FieldOccupantSystem.CalculateMissionDuration(world, Game.Settings.ScavengingMissions[MissionId],
                WorldPosition + new Vector3(ModelOffset.x, 0, ModelOffset.y));
            // For example, X 0.25, Y 0.5 and Index 3 give 12500 + 3 = 12503, so the same tile
            // always yields the same seed.
            var seed = Mathf.FloorToInt(X * Y * 100000f) + Index;
            FieldOccupantSystem.SendWorkersOnScavengingMission(world, occupant, Game.Settings.ScavengingMissions[MissionId], seed, seconds);
            MissionStarted = true;
            ScavengingBuilding = building;
        }
        else
        {
            Debug.LogError("Tried to start a scavenging mission with no building");
        }
    }

    /// <summary>
    /// Only a completed mission counts as a visit, so after a failed mission StartMission accepts
    /// the tile again.
    /// </summary>
    public void EndMission(World world, bool completed)
    {
        MissionStarted = false;
        ScavengingBuilding = FieldOccupantID.None;
        if (completed)
        {
            TimesVisited += 1;
        }
    }

    public void SetWaypoint()
    {
        TileType = EMapTileType.WayPoint;
    }

    public void SetBiome(short biomeIndex)
    {
        BiomeId = biomeIndex;
        var setting = Game.Settings.BiomeSettings[biomeIndex];
        Color = setting.MapColor;
    }

    /// <summary>
    /// Recomputes WorldPosition through the map root, moves any existing model, and refreshes the
    /// crossing line so it matches the new position.
    /// </summary>
    public void SetLocalPosition(float x, float y)
    {
        LocalPosition = new Vector3(x, 0, y);
        WorldPosition = Game.SceneReferences.WorldMapRoot.TransformPoint(LocalPosition);

        if (Model != null)
        {
            if (Model.CanHaveOffset)
            {
                Model.transform.position = WorldPosition + new Vector3(ModelOffset.x, 0, ModelOffset.y);
            }
            else
            {
                Model.transform.position = WorldPosition;
            }
        }

        SetStartEndPoint();
    }

    /// <summary>
    /// PreWayDirection rotated 90 degrees about up points across the path, and the ends lie half
    /// the distance to each side. For example, direction (0,0,1) and distance 10 give (5,0,0), so
    /// StartPoint is WorldPosition + (5,0,0) and EndPoint is WorldPosition - (5,0,0).
    /// </summary>
    private void SetStartEndPoint()
    {
        if (CalculatedEventDistance > 0)
        {
            var halfDirWithLen = Quaternion.AngleAxis(90, Vector3.up) * PreWayDirection * CalculatedEventDistance / 2;
            StartPoint = WorldPosition + halfDirWithLen;
            EndPoint = WorldPosition - halfDirWithLen;
        }
    }

    /// <summary>
    /// Instantiates the model for the tile type under the world map root and initialises it with
    /// the matching settings. Events without a map model, or marked Invisible, get none.
    /// </summary>
    private void CreateModelFromPool()
    {
        switch (TileType)
        {
            case EMapTileType.WayPoint:
                var setting = Game.Settings.WorldMapSettings.WaypointModel;
                Model = setting.Instantiate(Game.SceneReferences.WorldMapRoot);
                Model.Init(setting, true);
                break;
            case EMapTileType.ScavengingLocation:
                var location = Game.Settings.BiomeLocationSettings[LocationId];
                Model = location.MapModel.Instantiate(Game.SceneReferences.WorldMapRoot);
                Model.Init(this, location);
                break;
            case EMapTileType.Event:
                var biomeEvent = Game.Settings.BiomeEventSettings[EventId];
                if (biomeEvent.MapModel != null && !biomeEvent.Invisible)
                {
                    Model = biomeEvent.MapModel.Instantiate(Game.SceneReferences.WorldMapRoot);
                    Model.Init(this, biomeEvent);
                    Model.gameObject.SetActive(IsEventVisible);
                }

                break;
            case EMapTileType.Decoration:
                var deco = Game.Settings.BiomeDecorationSettings[DecorationId];
                Model = deco.MapModel.Instantiate(Game.SceneReferences.WorldMapRoot);
                Model.Init(this, deco);
                break;
            case EMapTileType.Normal:
                return;
        }

        // Locations and decorations use ModelOffset; events and waypoints sit exactly on
        // WorldPosition.
        if (Model != null)
        {
            if (Model.CanHaveOffset)
            {
                Model.transform.position = WorldPosition + new Vector3(ModelOffset.x, 0, ModelOffset.y);
            }
            else
            {
                Model.transform.position = WorldPosition;
            }
        }
    }

    /// <summary>
    /// Activate also clears selection and hover when it hides the model.
    /// </summary>
    public void ShowEvent(World world, bool show)
    {
        IsEventVisible = show;
        if (TileType == EMapTileType.Event && Model != null)
        {
            Model.Activate(world, show);
        }
    }

    /// <summary>
    /// Destroy receives the current world so it can drop the model from the selected, hovered and
    /// visible state before despawning it.
    /// </summary>
    private void ReturnModelToPool()
    {
        if (Model != null)
        {
            Model.Destroy(Game.Data.World);
            Model = null;
        }
    }

    public void Clear(World world)
    {
        Section = null;
        VoronoiSite = null;
        if (Model != null)
        {
            Model.Destroy(world);
        }
    }

    /// <summary>
    /// Tiles without a model are passable; otherwise the model setting's Walkable flag decides, and
    /// pathfinding skips blocked tiles.
    /// </summary>
    public bool IsBlocked()
    {
        if (Model == null)
        {
            return false;
        }

        return !Model.ModelSetting.Walkable;
    }

    public IEnumerable<MapTile> GetNeighbours()
    {
        return VoronoiSite.Neighbors.Select(n => n.Tile);
    }

    public BiomeSetting GetBiome()
    {
        return Game.Settings.BiomeSettings[BiomeId];
    }

    /// <summary>
    /// Runs only for event tiles, and both neighbour tiles must be non-null. For example, a
    /// previous tile 8 units away with an OnbuDistanceToTrigger of 0.5 gives MaxPreEffectDistance 4
    /// and PreEffectDistance 2.
    /// </summary>
    public void InitMapData(MapTile previousTile, MapTile nextTile, int nodesOnPath)
    {
        if (EventId >= 0)
        {
            var preDiff = (previousTile.WorldPosition - WorldPosition);
            MaxPreEffectDistance = preDiff.magnitude / 2.0f;
            PreEffectDistance = MaxPreEffectDistance * Game.Settings.BiomeEventSettings[EventId].OnbuDistanceToTrigger;
            PreWayDirection = preDiff.normalized;

            var postDiff = (nextTile.WorldPosition - WorldPosition);
            MaxPostEffectDistance = postDiff.magnitude / 2.0f;
            PostEffectDistance = MaxPostEffectDistance * Game.Settings.BiomeEventSettings[EventId].OnbuDistanceToTrigger;
            PostWayDirection = postDiff.normalized;
            NodesOnPath = nodesOnPath;
            EventProgress = 0;
        }
    }

    /// <summary>
    /// Needs a valid EventId and must run after InitMapData, because it uses NodesOnPath and
    /// SetStartEndPoint uses PreWayDirection.
    /// </summary>
    public void InitEventData(int additionalNodes)
    {
        var evnt = Game.Settings.BiomeEventSettings[EventId];
        if (evnt.MovableEventLoop.Enabled)
        {
            MoveOffset = UnityEngine.Random.Range(1, 10);
        }

        if (evnt.MovableOneTimeEvent.Enabled)
        {
            // Time for the animal to reach and pass the tile. For example, tile size 10, speed 2,
            // NodesOnPath 3 and 1 extra node give 5 * 4.5 = 22.5 s.
            var animalTilePassTime = Game.Settings.BiomeTrackSettings.BiomeTileSize /
                                 Game.Settings.BiomeTrackSettings.AnimalBaseSpeed * (NodesOnPath + additionalNodes + 0.5f);
            var sleepTime = Game.Data.DebugData.NoAnimalUpkeep ? 0 : AnimalSystem.GetEstimatedSleepTimeFromCurrentState(Game.Data.World, animalTilePassTime);
            var radii = Game.Settings.WorldMapSettings.PlayerModel.SelectionRadius + evnt.MapModel.SelectionRadius;
            // The event covers both selection radii in SecondsOnRoad; for example, radii 3 over 6
            // s gives 0.5. The distance is then 0.5 * (2 * 22.5 + 0) = 22.5, so the crossing takes
            // 45 s whatever the speed.
            CalculatedMovementVelocity = radii / evnt.MovableOneTimeEvent.SecondsOnRoad;
            CalculatedEventDistance = CalculatedMovementVelocity *
                (2 * animalTilePassTime + sleepTime);
            SetStartEndPoint();
        }
    }
}
