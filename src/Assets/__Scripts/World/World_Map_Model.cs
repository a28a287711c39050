/*
 * Scene component on the models that MapTile spawns, linking each GameObject to its tile and to
 * the settings it was built from. One of four Init overloads configures it as a scavenging
 * location, event, decoration or waypoint. Each overload first calls ResetDefault, because Destroy
 * returns the object to LeanPool and a later spawn may reuse it. CheckInteractive, Activate and
 * Destroy each clear the world map's selected and hovered object when this model becomes
 * unreachable.
 */
using Assets.Scripts;
using Assets.Scripts.Systems.WorldMap;
using Assets.Scripts.UI.Components.WorldMap;
using Lean.Pool;
using System;
using UnityEngine;


[Serializable]
public class WorldMapModel : MonoBehaviour
{

    /// <summary>
    /// True for locations and decorations and false for events and waypoints; MapTile applies
    /// ModelOffset only when it is set.
    /// </summary>
    [HideInInspector]
    public bool CanHaveOffset;

    [HideInInspector]
    public MapTile Tile;

    [HideInInspector]
    public BiomeLocationSetting LocationSetting;

    [HideInInspector]
    public BiomeEventSetting EventSetting;

    [HideInInspector]
    public WorldMapModelSetting ModelSetting;

    private UsedUpIndicator _usedUpIndicator;
    private SpecialLocationIndicator _specialLocationIndicator;

    [HideInInspector]
    public bool IsWaypoint;

    private WorldMapModelUI _locationUi;

    /// <summary>
    /// Mirrors membership in world.WorldMap.VisibleModels, so MapTile adds the model only once;
    /// Select requires it.
    /// </summary>
    public bool IsInVisibleList;

    /// <summary>
    /// Clears the tile, settings and flags, hides both indicators, and finds or spawns the location
    /// UI once, keeping it hidden until a location Init shows it.
    /// </summary>
    private void ResetDefault()
    {
        IsWaypoint = false;
        Tile = null;
        EventSetting = null;
        LocationSetting = null;
        ModelSetting = null;
        IsInVisibleList = false;
        _usedUpIndicator = GetComponentInChildren<UsedUpIndicator>(true);
        _specialLocationIndicator = GetComponentInChildren<SpecialLocationIndicator>(true);
        _usedUpIndicator?.gameObject.SetActive(false);
        _specialLocationIndicator?.gameObject.SetActive(false);

        if (_locationUi == null)
        {
            _locationUi = GetComponentInChildren<WorldMapModelUI>();
            if (_locationUi == null)
            {
                _locationUi = LeanPool.Spawn(Game.Settings.WorldMapSettings.LocationUiPrefab, transform, false);
            }
        }
        _locationUi.Reset();
        _locationUi.gameObject.SetActive(false);
    }

    public void Init(MapTile tile, BiomeLocationSetting locationSetting)
    {
        ResetDefault();

        Tile = tile;
        LocationSetting = locationSetting;
        ModelSetting = locationSetting.MapModel;
        // The special indicator shows only when the mission outcome has an enabled decision.
        if (_specialLocationIndicator != null && Tile.MissionId >= 0)
        {
            var mission = Game.Settings.ScavengingMissions[Tile.MissionId];
            _specialLocationIndicator.gameObject.SetActive(mission.Outcome.Decision.Enabled);
        }

        _locationUi.gameObject.SetActive(true);
        _locationUi.transform.localScale = Game.Settings.WorldMapSettings.LocationUiScale;
        _locationUi.transform.localPosition = Game.Settings.WorldMapSettings.LocationUiOffset;
        _locationUi.Init(this);

        CanHaveOffset = true;
    }

    public void Init(MapTile tile, BiomeEventSetting setting)
    {
        ResetDefault();

        Tile = tile;
        EventSetting = setting;
        ModelSetting = setting.MapModel;
        CanHaveOffset = false;
    }

    public void Init(MapTile tile, BiomeDecorationSetting deco)
    {
        ResetDefault();
        Tile = tile;
        ModelSetting = deco.MapModel;
        CanHaveOffset = true;
    }

    /// <summary>
    /// Waypoint models have no tile, only a model setting.
    /// </summary>
    public void Init(WorldMapModelSetting setting, bool isWaypoint)
    {
        ResetDefault();

        ModelSetting = setting;
        IsWaypoint = isWaypoint;
        CanHaveOffset = false;
    }

    public void UpdateUi(World world)
    {
        if (_locationUi != null)
        {
            _locationUi.UpdateUI(world);
        }

        // Once a location has been completed, the used-up indicator replaces the special one.
        if (_usedUpIndicator != null && Tile.MissionId >= 0)
        {
            var hasBeenVisited = Tile.TimesVisited >= 1;
            _usedUpIndicator.gameObject.SetActive(hasBeenVisited);
            if (hasBeenVisited && _specialLocationIndicator != null)
            {
                _specialLocationIndicator.gameObject.SetActive(false);
            }
        }
    }

    public void Select(World world)
    {
        if (ModelSetting.Selectable && IsInVisibleList)
        {
            world.WorldMap.SelectedObject = this;
        }
    }

    public void Destroy(World world)
    {
        if (world != null)
        {
            if (world.WorldMap.SelectedObject == this)
            {
                world.WorldMap.SelectedObject = null;
            }

            if (world.WorldMap.HoveredObject == this)
            {
                world.WorldMap.HoveredObject = null;
            }

            world.WorldMap.VisibleModels.Remove(this);
            IsInVisibleList = false;
        }
        
        // Despawns at once; the owning tile must drop its reference, as ReturnModelToPool does.
        LeanPool.Despawn(gameObject, 0);
    }

    public void Activate(World world, bool isVisible)
    {
        gameObject.SetActive(isVisible);
        if (!isVisible && world.WorldMap.SelectedObject == this)
        {
            world.WorldMap.SelectedObject = null;
        }

        if (!isVisible && world.WorldMap.HoveredObject == this)
        {
            world.WorldMap.HoveredObject = null;
        }
    }

    public bool CheckInteractive(World world)
    {
        // Uses the plain ViewRadius, which is smaller than the radius at which MapTile creates
        // models, and also requires the object to be active.
        var isInVisibleRange = (transform.position - world.WorldMap.PlayerPosition).magnitude <= world.WorldMap.ViewRadius;
        isInVisibleRange &= gameObject.activeInHierarchy;

        if (_locationUi != null)
        {
            _locationUi.gameObject.SetActive(isInVisibleRange);
        }

        if (!isInVisibleRange && world.WorldMap.SelectedObject == this)
        {
            world.WorldMap.SelectedObject = null;
        }

        if (!isInVisibleRange && world.WorldMap.HoveredObject == this)
        {
            world.WorldMap.HoveredObject = null;
        }

        return isInVisibleRange;
    }


}
