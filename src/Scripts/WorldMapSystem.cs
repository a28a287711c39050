/*
 * Maintains a scrolling 10×10 grid of map sections, turns its tiles into a Voronoi terrain mesh,
 * and moves the player model tile by tile along the chosen paths. Init builds the grid or restores
 * a saved position. Update then runs each frame: it advances the player, shifts the grid by one
 * row or column when the player passes its middle, handles mouse or gamepad selection, and renders
 * markers, line highlights and the terrain mesh. RebuildMap fills the static _meshData using
 * Fortune's algorithm, and ApplyMap copies it into _mesh and clears WorldMap.IsRebuilding. While
 * IsRebuilding is true, tile lookups, per-tile UI, path renderer updates and further grid shifts
 * are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using MSLib.Linq;
using UnityEngine;
using VoronoiLib;
using VoronoiLib.Structures;
using Random = UnityEngine.Random;

public static class WorldMapSystem
{
    /// <summary>
    /// Number of sections per side of the grid. With SectionSize this gives a 60-unit map, which
    /// matches the 60×60 bounds passed to FortunesAlgorithm.Run and the 30-unit shift trigger in
    /// MoveMapOriginAsync. The same value is also used as the raycast hit buffer size, the line
    /// corner vertex count and the loop preview point count.
    /// </summary>
    internal const int SectionCount = 10;
    /// <summary>
    /// Side length of a section in world units. Section coordinates are (global offset + index) *
    /// SectionSize, and each grid shift moves everything by this amount.
    /// </summary>
    internal const int SectionSize = 6;

    /// <summary>
    /// Terrain mesh drawn on every Render call; Init creates it with 32-bit indices and ApplyMesh
    /// refills it.
    /// </summary>
    static Mesh _mesh;
    /// <summary>
    /// Result of the latest RebuildMap, held until ApplyMap uploads it; a RebuildMap with no
    /// following ApplyMap leaves the drawn mesh unchanged.
    /// </summary>
    static MeshData _meshData;

    /// <summary>
    /// True from Init until the end of the first Update, which forces input handling and rendering
    /// on that frame even when the camera is not zoomed onto the map.
    /// </summary>
    static bool _firstFrame;

    /// <summary>
    /// Creates the scene objects the map needs before any saved state is applied: the player model,
    /// selection and hover markers, the map quad and two line renderers. It also picks a new random
    /// seed in -10000..9999, because the int overload of Random.Range excludes its maximum. Init
    /// later relies on all of these existing.
    /// </summary>
    public static void PreLoadInit(World world)
    {
        world.WorldMap.Seed = Random.Range(-10000, 10000);
        world.WorldMap.PlayerModel = Game.Settings.WorldMapSettings.PlayerModel.Instantiate(Game.SceneReferences.WorldMapRoot);
        world.WorldMap.BiomeProgress = 0f;
        world.WorldMap.SelectedObject = null;
        world.WorldMap.HoveredObject = null;
        world.WorldMap.SelectionMarker = UnityEngine.Object.Instantiate(Game.Settings.WorldMapSettings.SelectionMarkerPrefab, Game.SceneReferences.WorldMapRoot);
        world.WorldMap.HoverMarker = UnityEngine.Object.Instantiate(Game.Settings.WorldMapSettings.HoverMarkerPrefab, Game.SceneReferences.WorldMapRoot);
        // The hover marker starts at a fixed smaller footprint; Render later sets its scale from
        // the hovered object's selection radius.
        world.WorldMap.HoverMarker.transform.localScale = new Vector3(0.4f, 1f, 0.4f);
        world.WorldMap.WorldmapQuad = UnityEngine.Object.Instantiate(Game.Settings.WorldMapSettings.WorldmapQuadPrefab, Game.SceneReferences.WorldMapRoot);
        world.WorldMap.HighlighterRenderer = SetupLineRenderer(Game.Settings.WorldMapSettings.PathEventHighlightMaterial);
        // Two points, because the highlight is a single segment from the event's pre-effect point
        // to its post-effect point.
        world.WorldMap.HighlighterRenderer.positionCount = 2;
        
        world.WorldMap.EventPathRenderer = SetupLineRenderer(Game.Settings.WorldMapSettings.PathEventMaterial);
        world.WorldMap.EventPathRenderer.startColor = Color.white;
        world.WorldMap.EventPathRenderer.endColor = Color.white;
    }
    
    /// <summary>
    /// Builds a line renderer under the map root on the map render layer, with half of PathWidth as
    /// its width. The object is rotated 90 degrees about X, so with TransformZ alignment the line's
    /// face points along the vertical axis and the line lies flat on the ground plane.
    /// </summary>
    private static LineRenderer SetupLineRenderer(Material mat)
    {
        GameObject lineHighlighter = new GameObject("Event Line Highlight")
        {
          transform   =
                        {
                            rotation = Quaternion.Euler(90f, 0f, 0f)
                        }
        };
        LineRenderer lineRenderer = lineHighlighter.AddComponent<LineRenderer>();
        lineHighlighter.layer = Game.Settings.WorldMapSettings.RenderLayer;
        lineHighlighter.transform.parent = Game.SceneReferences.WorldMapRoot;
        lineRenderer.material = mat;
        lineRenderer.useWorldSpace = true;
        lineRenderer.numCapVertices = 0;
        // Uses the section count (10) as the number of corner vertices, which rounds the bends of
        // multi-point lines.
        lineRenderer.numCornerVertices = SectionCount;
        lineRenderer.generateLightingData = true;
        lineRenderer.widthMultiplier = Game.Settings.WorldMapSettings.PathWidth / 2f;
        lineRenderer.alignment = LineAlignment.TransformZ;
        lineRenderer.textureMode = LineTextureMode.Tile;
        return lineRenderer;
    }

    /// <summary>
    /// Starts the map either fresh or from loaded state. A fresh map resets the distance, builds
    /// the section grid and places the player at the middle section. A loaded map keeps its stored
    /// positions and looks the tiles up again from them. In both cases the mesh is built twice with
    /// FillBiome in between, then the path and facing are set and the map is rendered once.
    /// </summary>
    public static void Init(World world, bool hasBeenloaded)
    {
        WorldMap worldMap = world.WorldMap;
        // Marks the map as rebuilding until the first ApplyMap below, so Update skips tile work in
        // the meantime.
        worldMap.IsRebuilding = true;
        WorldMapThread.Init();
        // 32-bit indices allow more than 65,535 vertices, and GenerateMesh emits three unshared
        // vertices for every kept cell edge of every tile.
        _mesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
        _firstFrame = true;

        if (!hasBeenloaded)
        {
            world.WorldMap.DistanceTravelled = 0.0f;
            InitMapTiles(world);
            InitOnbuStartPosition(world);
        }
        
        worldMap.PlayerModel.transform.position = worldMap.PlayerPosition;

        // The first build also assigns each tile's VoronoiSite before FillBiome runs. The second
        // build makes the mesh reflect whatever FillBiome changed in the tiles.
        RebuildMap(world);
        ApplyMap(world);
        FillBiome(world);
        RebuildMap(world);
        ApplyMap(world);

        if (!hasBeenloaded)
        {
            SelectStartPath(world);
        }
        else
        {
            // Order matters here. The waypoints are resolved first and CurrentPath is recomputed
            // from them. Only then can GetNearestTileOnPath, which searches CurrentPath, resolve
            // the current, next and previous tiles.
            worldMap.PreviousWaypoint = GetNearestTile(world, worldMap.PreviousWaypointPosition);
            worldMap.NextWaypoint = GetNearestTile(world, worldMap.NextWaypointPosition);
            worldMap.CurrentPath = WorldMapPathfinding.FindPath(worldMap.PreviousWaypoint, worldMap.NextWaypoint);
            worldMap.CurrentTile = GetNearestTileOnPath(world, worldMap.CurrentTilePosition);
            worldMap.NextTile = GetNearestTileOnPath(world, worldMap.NextTilePosition);
            worldMap.PreviousTile = GetNearestTileOnPath(world, worldMap.PreviousTilePosition);
            // Snaps the stored next position onto the resolved tile, so the player turns toward an
            // actual tile position.
            worldMap.NextTilePosition = worldMap.NextTile.WorldPosition;
            // Rotate after LookAt adds the model's own rotation offset on top of facing the next
            // tile; HandlePathfinding uses the same pair.
            worldMap.PlayerModel.transform.LookAt(worldMap.NextTilePosition, Vector3.up);
            worldMap.PlayerModel.transform.Rotate(worldMap.PlayerModel.ModelSetting.RotationOffset);
        }
        
        world.WorldMap.ViewRadius = Game.Settings.WorldMapSettings.ViewRadius;
        // Sends the grid's global section offset to the shaders; MoveAllObjects sends it again
        // after every shift.
        Shader.SetGlobalInt("_GlobalMapPositionX", world.WorldMap.GlobalMapPositionX);
        Shader.SetGlobalInt("_GlobalMapPositionY", world.WorldMap.GlobalMapPositionY);
        
        Render(world);
    }

    /// <summary>
    /// Builds the grid as a list of columns (outer index X), each a list of sections (inner index
    /// Y). Each section gets world tile coordinates from the global offset: for example,
    /// GlobalMapPositionX 2 and indexX 3 give (2+3)*6 = 30. Each section also gets the shared seed,
    /// its grid indices and a waypoint.
    /// </summary>
    private static void InitMapTiles(World world)
    {
        WorldMap worldMap = world.WorldMap;
        worldMap.MapSections = new LinkedList<LinkedList<MapSection>>();
        for (byte indexX = 0; indexX < SectionCount; indexX++)
        {
            LinkedList<MapSection> worldMapSectionsColumn = new LinkedList<MapSection>();

            for (byte indexY = 0; indexY < SectionCount; indexY++)
            {
                MapSection mapSection = new MapSection();
                int sectionPositionX = (worldMap.GlobalMapPositionX + indexX) * SectionSize;
                int sectionPositionY = (worldMap.GlobalMapPositionY + indexY) * SectionSize;
                
                mapSection.InitTiles(sectionPositionX, sectionPositionY, SectionSize, worldMap.Seed);
                mapSection.UpdatePosition(indexX, indexY);
                mapSection.PlaceWaypoint(world);
                worldMapSectionsColumn.AddLast(mapSection);
            }

            worldMap.MapSections.AddLast(worldMapSectionsColumn);
        }
  
    }

    /// <summary>
    /// Logs the grid as ten lines of ';'-separated first letters of each section's waypoint biome
    /// name. The first array index comes from the section's IndexX field, not from its list
    /// position.
    /// </summary>
    private static void PrintMapToLog(World world)
    {
        string[,] map = new string[SectionCount, SectionCount];
        string concat = string.Empty;

        foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
        {
            foreach (MapSection mapSection in outerList)
            {
                map[mapSection.IndexX, mapSection.IndexY] = mapSection.WaypointTile.GetBiome().Name.ToString().Substring(0, 1);
            }
        }
        
        for (byte i = 0; i < SectionCount; i++)
        {
            for (byte j = 0; j < SectionCount; j++)
            {
                concat += map[i, j] + ";";
            }

            concat += Environment.NewLine;
        }
        
        Debug.Log(concat);
    }
    
    /// <summary>
    /// Runs in two passes. First every section gets paths, creating links to its neighbours only if
    /// it has none yet; then sections that have paths but no biome fill get filled. Because of the
    /// split, biome filling starts only after every section has had its chance to create paths. The
    /// HasGeneratedPaths and HasFilledBiomes checks keep repeated calls, such as the one after each
    /// grid shift, from redoing those steps for sections that already did them.
    /// </summary>
    private static void FillBiome(World world)
    {
        foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
        {
            foreach (MapSection mapSection in outerList)
            {
                mapSection.InitPaths(world);
                if (!mapSection.HasGeneratedPaths)
                {
                    mapSection.CreatePathToNeighbourSections(world);
                }
            }
        }

        foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
        {
            foreach (MapSection mapSection in outerList)
            {
                if (!mapSection.HasFilledBiomes && mapSection.HasGeneratedPaths)
                {
                    mapSection.FillBiomes(world);
                }
            }
        }
    }

    /// <summary>
    /// Places the player on the waypoint of the middle section (index 5,5). Every current, next and
    /// previous tile and waypoint, with its cached position, is set to that one tile, so no tile
    /// reference is left unset. If the level has a start event, one of the possible start events is
    /// picked by a uniform random index and placed on that waypoint.
    /// </summary>
    private static void InitOnbuStartPosition(World world)
    {
        var worldMap = world.WorldMap;
        var section = GetMapSection(world, SectionCount / 2, SectionCount / 2);
        var pos = section.WaypointTile.WorldPosition;
        worldMap.PlayerPosition = pos;
        worldMap.NextTile = section.WaypointTile;
        worldMap.NextTilePosition = pos;
        worldMap.PreviousTile = section.WaypointTile;
        worldMap.PreviousTilePosition = pos;
        worldMap.PreviousWaypoint = section.WaypointTile;
        worldMap.PreviousWaypointPosition = pos;
        worldMap.NextWaypoint = section.WaypointTile;
        worldMap.NextWaypointPosition = pos;
        worldMap.CurrentTile = section.WaypointTile;
        worldMap.CurrentTilePosition = pos;
        worldMap.CurrentSection = section;
        worldMap.PreviousSection = section;
        section.IsStartSection = true;

        if (Game.Settings.Level.HasStartEvent)
        {
            int startEventIndex = new System.Random().Next(0, Game.Settings.Level.PossibleStartEvents.Length);
            section.WaypointTile.SetEvent(Game.Settings.Level.PossibleStartEvents[startEventIndex].ID);
        }
    }
    
    /// <summary>
    /// Starts a fresh game moving right. The current path is the start section's right path, the
    /// next waypoint is the waypoint of the section at IndexX+1, and that section becomes the
    /// target. Events are revealed on the start path and on both outgoing paths of the target. The
    /// first ShowEventsOnPath call runs before CurrentPath is assigned here, so its event data uses
    /// whatever CurrentPath held at that moment.
    /// </summary>
    static void SelectStartPath(World world)
    {
        WorldMap worldMap = world.WorldMap;
        MapSection startSection = worldMap.CurrentTile.Section;
        startSection.IsStartSection = true;

        // Assumes the start section is not in the last column, since GetMapSection returns null
        // for index 10.
        MapSection nextSection = GetMapSection(world, startSection.IndexX + 1, startSection.IndexY);
        ShowEventsOnPath(world, startSection.RightPath, true);
        
        worldMap.CurrentPath = startSection.RightPath;
        worldMap.PreviousWaypoint = worldMap.CurrentTile;
        worldMap.PreviousWaypointPosition = worldMap.CurrentTilePosition;
        worldMap.NextWaypoint = nextSection.WaypointTile;
        worldMap.NextWaypointPosition = worldMap.NextWaypoint.WorldPosition;
        worldMap.CurrentPathIndex = 0;
        worldMap.TargetSection = nextSection;
        worldMap.IsFuturePathSelected = false;

        ShowEventsOnPath(world, worldMap.TargetSection.RightPath, true);
        ShowEventsOnPath(world, worldMap.TargetSection.TopPath, true);
    }

    /// <summary>
    /// Shows or hides the event of every tile on a path. Tiles carrying an event (EventId 0 or
    /// more) also get their event data initialised with the number of tiles left on the current
    /// path. For example, a 12-tile path at index 4 gives 8, and no current path gives 0.
    /// </summary>
    private static void ShowEventsOnPath(World world, List<MapTile> path, bool show)
    {
        foreach (MapTile mapTile in path)
        {
            mapTile.ShowEvent(world, show);

            if (mapTile.EventId >= 0)
            {
                    mapTile.InitEventData(world.WorldMap.CurrentPath == null ? 0 : world.WorldMap.CurrentPath.Count - world.WorldMap.CurrentPathIndex);
            }
                
                
        }
    }

    /// <summary>
    /// Moves the player onto the next section's path once the current one is used up. The branch is
    /// random unless the player preselected one: Random.Range(0, 100) &gt; 50 holds for 51..99, so
    /// the top path is chosen 49% of the time. The chosen path's last tile becomes the next
    /// waypoint and section tracking advances one step. The target becomes the section above (top)
    /// or to the right, and events on the new target's two paths are revealed.
    /// </summary>
    private static void AssignFuturePath(World world)
    {
        WorldMap worldMap = world.WorldMap;

        bool topPath = Random.Range(0, 100) > 50;

        if (worldMap.IsFuturePathSelected)
        {
            topPath = worldMap.IsTopPathSelected;         
        }
        
        // Paths come from the section of the tile the player stands on, not from TargetSection.
        MapSection currentSelectedSection = worldMap.CurrentTile.Section;

        List<MapTile> path = topPath ? currentSelectedSection.TopPath : currentSelectedSection.RightPath;
        MapTile nextWaypointTile = topPath ? currentSelectedSection.TopPath.Last() : currentSelectedSection.RightPath.Last();
        Vector3 nextTilePosition = nextWaypointTile.WorldPosition;

        worldMap.PreviousWaypoint = worldMap.CurrentTile;
        worldMap.PreviousWaypointPosition = worldMap.CurrentTilePosition;
        worldMap.NextWaypoint = nextWaypointTile;
        worldMap.NextWaypointPosition = nextTilePosition;

        // Must run before CurrentPath is overwritten below, because it reads the old path's last
        // tile.
        if (worldMap.CurrentPath[worldMap.CurrentPath.Count - 1].GetBiome() == path[path.Count - 1].GetBiome())
        {
            world.BiomeTrack.CurrentBiomeCount++;
        }

        worldMap.CurrentPath = path;
        worldMap.CurrentPathIndex = 0;
        worldMap.IsFuturePathSelected = false;
        worldMap.PreviousSection = worldMap.CurrentSection;
        worldMap.CurrentSection = worldMap.TargetSection;
        // GetMapSection returns null if the step leaves the grid, for example a top step from
        // IndexY 9.
        worldMap.TargetSection = topPath ? GetMapSection(world, currentSelectedSection.IndexX, currentSelectedSection.IndexY + 1) : GetMapSection(world, currentSelectedSection.IndexX + 1, currentSelectedSection.IndexY);
        
        ShowEventsOnPath(world, worldMap.TargetSection.RightPath, true);
        ShowEventsOnPath(world, worldMap.TargetSection.TopPath, true);
        // Re-arms the approaching-waypoint notification for the new waypoint.
        worldMap.NextWaypointWarningShown = false;
    }
    
    /// <summary>
    /// Drives the map each frame. Grid shifting, view radius, tile tracking, movement and per-tile
    /// UI run inside a try block; any exception is logged and forces the input and render stage to
    /// run this frame. Otherwise that stage runs only when the camera zoom is near the map switch
    /// threshold, or on the first frame. The shader time and the approaching-waypoint check run
    /// every frame regardless.
    /// </summary>
    public static void Update(World world)
    {
        bool isInCameraViewRange = false;
        bool hadException = false;

        try
        {
            MoveMapOriginAsync(world);
            WorldMapThread.Update();

            WorldMap map = world.WorldMap;

            float viewRadius = Game.Settings.WorldMapSettings.ViewRadius;

            // An active scout building with workers replaces the default view radius with its own
            // scouting radius. Without one, the default from settings is applied again each frame.
            if (WorldUtil.HasActiveOccupantWithWorkers(world, BuildingFunction.Scout, out var scoutOccupant))
            {
                viewRadius = scoutOccupant.Settings.Building.Scouting.ViewRadius;
            }

            map.ViewRadius = viewRadius;

            // Tile tracking needs a current path and a complete grid, so it waits while a rebuild
            // is pending.
            if (!map.IsRebuilding)
            {
                map.CurrentTile = GetNearestTileOnPath(world, map.PlayerPosition);
                map.CurrentTilePosition = map.CurrentTile.WorldPosition;

                // Catches the case where the path index has run past the end of the path;
                // HandlePathfinding normally switches paths one step earlier.
                if (map.CurrentPathIndex >= map.CurrentPath.Count)
                {
                    AssignFuturePath(world);
                }
            }

            // The map counts as in view once zoom reaches 0.1 below the camera switch threshold,
            // so it starts updating slightly before the switch.
            isInCameraViewRange = world.CameraMovement.Zoom >= Game.Settings.CameraSettings.WorldMapCameraSwitchThreshold - 0.1f;
            HandlePathfinding(world);
            HandleScavenging(world, isInCameraViewRange);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            hadException = true;
        }

        Shader.SetGlobalFloat("_UnclampedTime", Time.unscaledTime);
        // this if statement is a "quickfix" to allow all map updates (beacuse of animals that move without world interaction), but not let it be to hungry
        if (hadException || isInCameraViewRange || _firstFrame)
        {
            if (world.CameraMovement.CameraMode == CameraMode.Overview)
            {
                if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse)
                {
                    HandleInput(world);
                }
                else
                {
                    HandleGamepadInput(world);
                }
            }

            
            Render(world);
            
        }
        
        // Fires at most once per waypoint. The flag is set when the player comes within
        // ApproachingWaypointDistance, even if the notification was suppressed because a future
        // path is already chosen; AssignFuturePath clears it.
        if (!world.WorldMap.NextWaypointWarningShown)
        {
            if ((world.WorldMap.PlayerPosition - world.WorldMap.NextWaypointPosition).magnitude < Game.Settings.Notifications.ApproachingWaypointDistance)
            {
                if (!world.WorldMap.IsFuturePathSelected)
                {
                    UISystem.ShowNotification(world, Game.Settings.Notifications.ApproachingWaypoint);
                }
                world.WorldMap.NextWaypointWarningShown = true;
            }
        }

        _firstFrame = false;
    }

    /// <summary>
    /// Refreshes UI for every tile in every section, passing whether the camera is on the map;
    /// skipped entirely while the grid is rebuilding.
    /// </summary>
    private static void HandleScavenging(World world, bool isInCameraView)
    {
        if (world.WorldMap.IsRebuilding)
        {
            return;
        }

        foreach (var outer in world.WorldMap.MapSections)
        {
            foreach (var mapSection in outer)
            {
                foreach (var mapTile in mapSection.Tiles)
                {
                    mapTile.UpdateUI(world, isInCameraView);
                }
            }
        }
    }

    /// <summary>
    /// Raycasts only against the map render layer and returns the first model in hit-buffer order.
    /// Whenever more than one model was hit, the player model is skipped, so objects under the
    /// player can still be picked. At most 10 hits are recorded; the whole buffer is filtered, and
    /// slots without a collider drop out.
    /// </summary>
    static WorldMapModel GetHoveredModel(World world, Ray ray, float maxDistance)
    {
        RaycastHit[] hits = new RaycastHit[SectionCount];
        int numHits = Physics.RaycastNonAlloc(ray, hits, maxDistance, 1 << Game.Settings.WorldMapSettings.RenderLayer);
        if (numHits > 0)
        {
            WorldMapModel[] hoveredModels = hits.Where(h => h.collider != null && h.collider.gameObject != null).Select(h => h.collider.gameObject.GetComponent<WorldMapModel>()).Where(m => m != null).ToArray();

            for (int i = 0; i < hoveredModels.Length; i++)
            {
                WorldMapModel hoveredModel = hoveredModels[i];
                if (hoveredModel != null)
                {
                    // mouse is over an interactive map object
                    if (hoveredModels.Length == 1 ||
                        (hoveredModels.Length > 1 && hoveredModel != world.WorldMap.PlayerModel))
                    {
                        // mouse is over the only object or an object that is not the player 
                        return hoveredModel;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Looks up the localized distance text and fills its Distance parameter with the value divided
    /// by 100, to two decimals; for example, 1234 becomes 12.34. It then applies right-to-left
    /// fixing when the language needs it.
    /// </summary>
    public static string GetDistanceString(float distance)
    {
        string loc = LocalizationManager.GetTermTranslation("MainScene/Scavenging/DistanceTravelled");
        LocalizationManager.ApplyLocalizationParams(ref loc, "Distance", (distance / 100f).ToString("F2"));
        loc = LocalizationManager.FixRTL_IfNeeded(loc);
        return loc;
    }

    /// <summary>
    /// True only for a tile of type Event with a non-negative EventId whose OnbuInEffectRadius and
    /// EventActive flags are both set. Null or non-event tiles give false.
    /// </summary>
    public static bool IsOnbuInsideEvent(World world, MapTile tile)
    {
        if (tile == null || tile.EventId < 0 || tile.TileType != EMapTileType.Event)
        {
            return false;
        }

        return tile.OnbuInEffectRadius && tile.EventActive;
    }
    /// <summary>
    /// Moves the selection marker onto the player model and selects it; gamepad input uses this as
    /// its default and on reset.
    /// </summary>
    static void SetSelectedToPlayer(World world)
    {
        world.WorldMap.SelectionMarker.transform.position = world.WorldMap.PlayerModel.transform.position;
        world.WorldMap.SelectedObject = world.WorldMap.PlayerModel;
    }

    /// <summary>
    /// Gamepad selection always has a target, starting from the player. A stick push above 0.6
    /// magnitude, at most once per 0.2 s, moves the selection to the visible model that best
    /// matches the stick direction. The reset action returns the selection to the player. Nothing
    /// happens while the location display has focus.
    /// </summary>
    static void HandleGamepadInput(World world)
    {
        if (world.WorldMap.SelectedObject == null)
        {
            SetSelectedToPlayer(world);
        }

        GameActionSettings gameActionSettings = Game.Settings.GameActionSettings;

        if (!Game.SceneReferences.UIRoot.WorldMapLocationDisplay.IsFocused())
        {
            if (gameActionSettings.WorldCursorAction.action.WasPerformedThisFrame())
            {
                Vector2 stickInput = gameActionSettings.WorldCursorAction.action.ReadValue<Vector2>();

                if (stickInput.magnitude > 0.6 &&
                    Time.unscaledTime - world.WorldMap.ModelSwitched > 0.2f)
                {
                    WorldMapModel currentModel = world.WorldMap.SelectedObject;

                    float maxX = world.WorldMap.PlayerPosition.x + Game.Settings.WorldMapSettings.ViewRadius;
                    float minX = world.WorldMap.PlayerPosition.x - Game.Settings.WorldMapSettings.ViewRadius;
                    float maxZ = world.WorldMap.PlayerPosition.z + Game.Settings.WorldMapSettings.ViewRadius;
                    float minZ = world.WorldMap.PlayerPosition.z - Game.Settings.WorldMapSettings.ViewRadius;
                    
                    
                    // Position of the selected model within the view square around the player,
                    // from 0 to 1 per axis. With ViewRadius 10, player x 50 and model x 45:
                    // (45-40)/20 = 0.25. yCameraRelative comes from world x and xCameraRelative
                    // from world z.
                    float yCameraRelative = (currentModel.transform.position.x - minX) / (maxX - minX);
                    float xCameraRelative = (currentModel.transform.position.z - minZ) / (maxZ - minZ);
                    
                    // The tilt curve gives an angle correction that depends on the model's place
                    // in the view. The stick vector is then turned by the camera's yaw plus this
                    // correction, so stick directions follow the screen.
                    float stickTilt = Game.Settings.WorldMapSettings.StickTiltHorizontal.Evaluate(xCameraRelative > 0 ? yCameraRelative : 1-yCameraRelative);
                    Vector3 screenRelativeClosestTargetDirection = Quaternion.Euler(0, Game.SceneReferences.WorldMapCamera.transform.rotation.eulerAngles.y + stickTilt, 0) * new Vector3(stickInput.x, 0, stickInput.y).normalized;
                    // Scene-view debug ray along the search direction, kept for three seconds.
                    Debug.DrawRay(currentModel.transform.position, screenRelativeClosestTargetDirection * world.WorldMap.ViewRadius * 2, Color.red, 3f);

                    WorldMapModel closestM = null;
                    float closestZurücklehnen = float.MaxValue;
                    // Half of SelectionAngle, in degrees as compared with Vector3.Angle;
                    // candidates must lie within this half-cone around the stick direction.
                    float cos = Game.Settings.WorldMapSettings.SelectionAngle / 2;
                    foreach (WorldMapModel m in world.WorldMap.VisibleModels)
                    {
                        if (m != currentModel && m.isActiveAndEnabled)
                        {
                            // Candidates must lie within 98% of the view radius from the player,
                            // so models right at the edge of the view are not picked.
                            if ((world.WorldMap.PlayerPosition - m.transform.position).magnitude < (world.WorldMap.ViewRadius * 0.98f ))
                            {
                                Vector3 relativePositionToCurrentModel = m.transform.position - currentModel.transform.position;
                                float angle = Vector3.Angle(screenRelativeClosestTargetDirection, relativePositionToCurrentModel);
                                if (angle < cos)
                                {
                                    // Lower score wins. The score is distance as a share of the
                                    // view diameter, weighted by LenghtPrio, plus angle as a share
                                    // of the half-cone, weighted by AnglePrio. With ViewRadius 10,
                                    // half-cone 45, distance 5, angle 15 and both weights 1: 5/20
                                    // + 15/45 = 0.25 + 0.33 = 0.58.
                                    float zurücklehnen = (relativePositionToCurrentModel.magnitude / (world.WorldMap.ViewRadius * 2)) * Game.Settings.WorldMapSettings.LenghtPrio + (angle / cos) * Game.Settings.WorldMapSettings.AnglePrio;
                                    if (closestM == null || zurücklehnen < closestZurücklehnen)
                                    {
                                        closestZurücklehnen = zurücklehnen;
                                        closestM = m;
                                    }
                                }
                            }
                        }
                    }

                    if (closestM != null)
                    {
                        closestM.Select(world);
                        // Records the switch time for the 0.2 s repeat limit above.
                        world.WorldMap.ModelSwitched = Time.unscaledTime;
                    }
                }
            }

            if (gameActionSettings.ResetAction.action.triggered)
            {
                SetSelectedToPlayer(world);
            }
        }
    }
    
    /// <summary>
    /// Handles mouse selection. The player model is never kept selected, and the hover follows the
    /// pointer unless it is over UI. The interaction action selects the hovered model, if any, when
    /// not over UI, and the reset action clears the selection. The pause menu is allowed only with
    /// nothing selected and the game not over.
    /// </summary>
    static void HandleInput(World world)
    {
        if (world.WorldMap.SelectedObject == world.WorldMap.PlayerModel)
        {
            world.WorldMap.SelectedObject = null;
        }
        Ray rayFromPointer = Game.SceneReferences.WorldMapCamera.ScreenPointToRay(Input.mousePosition);

        WorldMapModel hoveredModel = GetHoveredModel(world, rayFromPointer,1000f); 

        if (!world.Input.IsOverUI)
        {
            // Over UI, the previous hover is kept rather than cleared.
            world.WorldMap.HoveredObject = hoveredModel;
        }

        if (Game.Settings.GameActionSettings.WorldCursorInteractionAction.action.triggered)
        {
            if (!world.Input.IsOverUI)
            {
                hoveredModel?.Select(world);
            }
        }

        world.Input.CanShowPauseMenu = world.WorldMap.SelectedObject == null && !world.IsGameOver;

        if (Game.Settings.GameActionSettings.ResetAction.action.triggered)
        {
            if (world.WorldMap.SelectedObject != null)
            {
                world.WorldMap.SelectedObject = null;
            }
        }
    }

    /// <summary>
    /// Moves the player along CurrentPath. Each frame adds to BiomeProgress, the 0..1 fraction
    /// between PreviousTile and NextTile, and places the player by linear interpolation between
    /// them. With base speed 2, tile size 4, speed stat 1 and 0.5 s frames, each step adds 0.25.
    /// Four steps reach exactly 1.0, which is not above 1, so the tile advances on the fifth step
    /// and the overshoot is dropped when progress resets to 0.
    /// </summary>
    private static void HandlePathfinding(World world)
    {
        var worldMap = world.WorldMap;
        if (worldMap.CurrentPath != null)
        {
            // DistanceTravelled grows by elapsed time times base speed times the speed stat,
            // whether or not the player can still move along the path.
            float days = world.Time.DeltaTime * Game.Settings.BiomeTrackSettings.AnimalBaseSpeed * world.Animal.Stats[(int)AnimalSystem.Speed];
            worldMap.DistanceTravelled += days;

            // Movement needs a tile after the current index; without one, only the distance
            // accumulates.
            if (worldMap.CurrentPathIndex + 1 < worldMap.CurrentPath.Count)
            {
                worldMap.NextTile = worldMap.CurrentPath[worldMap.CurrentPathIndex + 1];
                worldMap.NextTilePosition = worldMap.NextTile.WorldPosition;
                
                float speed = world.Animal.Stats[(int)AnimalSystem.Speed];
                worldMap.BiomeProgress += Game.Data.DebugData.NoBiomeProgression ? 0f : world.Time.DeltaTime * (Game.Settings.BiomeTrackSettings.AnimalBaseSpeed / Game.Settings.BiomeTrackSettings.BiomeTileSize) * speed;

                if (worldMap.BiomeProgress > 1f)
                {
                    worldMap.BiomeProgress = 0f;
                    worldMap.PreviousTile = worldMap.NextTile;
                    worldMap.PreviousTilePosition = worldMap.PreviousTile.WorldPosition;
                    worldMap.CurrentPathIndex++;
                    // Switches paths once the index reaches the last tile, so the player never
                    // stops on a waypoint. This assumes the new path has at least two tiles,
                    // because index 1 is read right after.
                    if (worldMap.CurrentPath.Count <= worldMap.CurrentPathIndex + 1)
                    {
                        AssignFuturePath(world);
                        worldMap.NextTile = worldMap.CurrentPath[worldMap.CurrentPathIndex + 1];
                        worldMap.NextTilePosition = worldMap.NextTile.WorldPosition;
                    }
                }

                worldMap.PlayerPosition = Vector3.Lerp(worldMap.PreviousTilePosition, worldMap.NextTilePosition, worldMap.BiomeProgress);
                worldMap.PlayerModel.transform.position = worldMap.PlayerPosition;
                
                // Facing is updated only while more than 0.1 units from the target, which avoids
                // LookAt on a near-zero direction.
                if ( Vector3.Distance(worldMap.PlayerPosition, worldMap.NextTilePosition) > 0.1)
                {
                    worldMap.PlayerModel.transform.LookAt(worldMap.NextTilePosition, Vector3.up);
                    worldMap.PlayerModel.transform.Rotate(worldMap.PlayerModel.ModelSetting.RotationOffset);
                }
            }
        }
    }

    /// <summary>
    /// Draws the map for the frame. It centres the camera pivot, bounding box and quad on the
    /// player, and shows the selection and hover markers scaled to each object's selection radius.
    /// For a selected event tile it draws the effect segment and, for movable events, their
    /// movement route. It then updates path renderers when no rebuild is pending, passes box,
    /// position and view radius to the shaders, and queues the terrain mesh with the root's
    /// transform.
    /// </summary>
    static void Render(World world)
    {
        WorldMap worldMap = world.WorldMap;

        Game.SceneReferences.WorldMapCameraPivot.transform.position = worldMap.PlayerPosition + Game.Settings.WorldMapSettings.CameraOffset;

        Game.SceneReferences.BoundingBox.localScale = new Vector3(18f, 10, 18f);
        // The 18×10×18 box is offset by half a section (6 / 2 = 3 in integer math) in X and Z and
        // sits 0.1 below the player. Its inverse matrix goes to the shaders as _WorldToBox.
        Game.SceneReferences.BoundingBox.position = worldMap.PlayerPosition + new Vector3(SectionSize / 2, -0.1f, SectionSize / 2);

        if (worldMap.SelectedObject != null && !Game.SceneReferences.UIRoot.UIHidden)
        {
            float selectionRadius = worldMap.SelectedObject.ModelSetting.SelectionRadius;

            worldMap.SelectionMarker.SetActive(true);
            worldMap.SelectionMarker.transform.position = worldMap.SelectedObject.transform.position;
            worldMap.SelectionMarker.transform.localScale = new Vector3(selectionRadius * 2, 1f, selectionRadius * 2);

            if (worldMap.SelectedObject.Tile != null && worldMap.SelectedObject.Tile.TileType == EMapTileType.Event)
            {
                MapTile tileSelected = worldMap.SelectedObject.Tile;

                Vector3 verticalShineOffset = new Vector3(0,0.002f,0); // to avoid flickering
                Color highlightColor = tileSelected.EventActive ? Game.Settings.WorldMapSettings.PathEventHighlightInsideEventColor : Game.Settings.WorldMapSettings.PathEventHighlightOutsideEventColor;
                // When OnbuInEffectRadius is set, the colour is converted to linear and doubled,
                // which brightens it.
                highlightColor = tileSelected.OnbuInEffectRadius ? highlightColor.linear * 2 : highlightColor;
                Vector3 worldPosition = tileSelected.WorldPosition + verticalShineOffset;

                worldMap.HighlighterRenderer.gameObject.SetActive(true);
                worldMap.HighlighterRenderer.SetPositions(new []
                {
                    worldPosition + tileSelected.PreWayDirection * tileSelected.PreEffectDistance,
                    worldPosition + tileSelected.PostWayDirection * tileSelected.PostEffectDistance,
                });
                worldMap.HighlighterRenderer.startColor = highlightColor;
                worldMap.HighlighterRenderer.endColor = highlightColor;

                
                // A one-time movable event is drawn through three points: start point, tile
                // position and end point.
                if (tileSelected.Model.EventSetting.MovableOneTimeEvent.Enabled)
                {
                    worldMap.EventPathRenderer.gameObject.SetActive(true);
                    Vector3[] points = {tileSelected.StartPoint + verticalShineOffset, tileSelected.WorldPosition + verticalShineOffset, tileSelected.EndPoint + verticalShineOffset};
                    worldMap.EventPathRenderer.SetPositions(points);
                    worldMap.EventPathRenderer.positionCount = points.Length;
                }
                else if (tileSelected.Model.EventSetting.MovableEventLoop.Enabled)
                {
                    worldMap.EventPathRenderer.gameObject.SetActive(true);
                    
                    // A looping event's route is sampled at 10 points. i runs from 10 down to 1,
                    // so k = i/10 goes from 1.0 to 0.1. The x offset k-0.5 spans 0.5 to -0.4 and
                    // the z offset is the curve value minus 0.5, both scaled by DistanceOnMap and
                    // turned so local forward follows PostWayDirection. The point for k is stored
                    // at index i-1.
                    var pointCount = SectionCount;
                    var points = new Vector3[pointCount];
                    MovableLoopEvent loopSetting = tileSelected.Model.EventSetting.MovableEventLoop;
                    for (int i = pointCount; i > 0; i--)
                    {
                        float k = (float)i/pointCount;
                        float amplitude = loopSetting.MoveOverTimeFunction.Evaluate(k);
                        points[i-1] = tileSelected.WorldPosition + verticalShineOffset + Quaternion.FromToRotation(Vector3.forward, tileSelected.PostWayDirection) * new Vector3(k - 0.5f, 0, amplitude-0.5f) * loopSetting.DistanceOnMap;
                    }
                    worldMap.EventPathRenderer.SetPositions(points);
                    worldMap.EventPathRenderer.positionCount = pointCount;
                }
                else
                {
                    worldMap.EventPathRenderer.gameObject.SetActive(false);
                }
            }
            else
            {
                worldMap.HighlighterRenderer.gameObject.SetActive(false);
                worldMap.EventPathRenderer.gameObject.SetActive(false);
            }
        }
        else
        {
            worldMap.SelectionMarker.SetActive(false);
            worldMap.HighlighterRenderer.gameObject.SetActive(false);
            worldMap.EventPathRenderer.gameObject.SetActive(false);
        }

        if (worldMap.HoveredObject != null && !Game.SceneReferences.UIRoot.UIHidden)
        {
            float selectionRadius = worldMap.HoveredObject.ModelSetting.SelectionRadius;
            worldMap.HoverMarker.SetActive(true);
            worldMap.HoverMarker.transform.position = worldMap.HoveredObject.transform.position;
            worldMap.HoverMarker.transform.localScale = new Vector3(selectionRadius * 2, 1f, selectionRadius * 2);
        }
        else
        {
            worldMap.HoverMarker.SetActive(false);
        }

        // Path renderers are skipped during a rebuild, when sections may be in the middle of
        // reinitialisation.
        if (!world.WorldMap.IsRebuilding)
        {
            foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
            {
                foreach (MapSection mapSection in outerList)
                {
                    mapSection.UpdatePathRenderer(world);
                }
            }
        }
        
        Shader.SetGlobalMatrix("_WorldToBox", Game.SceneReferences.BoundingBox.worldToLocalMatrix);
        Shader.SetGlobalVector("_OnbuWorldPosition", Game.SceneReferences.WorldMapCameraPivot.position);
        Shader.SetGlobalFloat("_WorldmapViewRadius", world.WorldMap.ViewRadius);

        // DrawMesh queues the mesh for the current frame only, so the terrain appears only on
        // frames where Render runs.
        Graphics.DrawMesh(_mesh, Game.SceneReferences.WorldMapRoot.localToWorldMatrix, Game.Settings.WorldMapSettings.TerrainMaterial, Game.Settings.WorldMapSettings.HiddenWorldmapLayer);
        world.WorldMap.WorldmapQuad.transform.position = worldMap.PlayerPosition;

    }

    /// <summary>
    /// Finds a section by its position in the linked lists (outer = X, inner = Y), not by the
    /// section's stored index fields. It walks up to 100 entries and returns null for any index
    /// outside 0..9.
    /// </summary>
    public static MapSection GetMapSection(World world, int indexX, int indexY)
    {
        int outerListIndex = 0;
        foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
        {
            int innerListIndex = 0;
            foreach (MapSection mapSection in outerList)
            {
                if (indexX == outerListIndex && indexY == innerListIndex)
                {
                    return mapSection;
                }
                innerListIndex++;
            }
            outerListIndex++;
        }
        return null;
    }

    /// <summary>
    /// Linear search over CurrentPath for the tile nearest to a world position; among equally near
    /// tiles, the first wins. Returns null for an empty path; CurrentPath must not be null.
    /// </summary>
    public static MapTile GetNearestTileOnPath(World world, Vector3 worldPos)
    {
        MapTile nearestTile = null;
        float distance = float.MaxValue;
        foreach (MapTile t in world.WorldMap.CurrentPath)
        {
            float currentDistance = Vector3.Distance(t.WorldPosition, worldPos);
            if (currentDistance < distance)
            {
                nearestTile = t;
                distance = currentDistance;
            }
        }

        return nearestTile;
    }

    /// <summary>
    /// Converts a world position into the map root's local space and picks the section by dividing
    /// by 6 and truncating; for example, local x 25.3 gives section 4. That section then finds its
    /// nearest tile from the local position. Truncation maps small negatives such as -3 to section
    /// 0, and positions at 60 or beyond give null.
    /// </summary>
    public static MapTile GetNearestTile(World world, Vector3 worldPos)
    {
        Vector3 relativeWorldPos = Game.SceneReferences.WorldMapRoot.InverseTransformPoint(worldPos);
        int mapSectionIndexX = (int)(relativeWorldPos.x / SectionSize);
        int mapSectionIndexY = (int)(relativeWorldPos.z / SectionSize);
        int outerListIndex = 0;
        foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
        {
            int innerListIndex = 0;
            foreach (MapSection mapSection in outerList)
            {
                if (mapSectionIndexX == outerListIndex && mapSectionIndexY == innerListIndex)
                {
                    return mapSection.GetNearestTile(relativeWorldPos);
                }

                innerListIndex++;
            }

            outerListIndex++;
        }

        return null;
    }

    /// <summary>
    /// Scrolls the grid when the player, in map root space, passes the middle at 6 * 10 * 0.5 = 30
    /// units. Only positive X or Z crossings are handled, X first, with one shift per call. The
    /// shift is enqueued as two actions. The first updates the global offset, recycles the trailing
    /// row or column under a lock on MapSections, and rebuilds the mesh data. The second moves
    /// objects back by one section and applies the mesh, which clears IsRebuilding and allows the
    /// next shift.
    /// </summary>
    static void MoveMapOriginAsync(World world)
    {
        WorldMap map = world.WorldMap;
        float movementTrigger = SectionSize * SectionCount * 0.5f;
        Vector3 relativePlayerPosition = Game.SceneReferences.WorldMapRoot.InverseTransformPoint(map.PlayerPosition);
        if (!map.IsRebuilding)
        {
            if (relativePlayerPosition.x > movementTrigger)
            {
                map.IsRebuilding = true;
                WorldMapThread.Enqueue(
                    () =>
                    {
                        // Example: when GlobalMapPositionX goes from 0 to 1, the recycled first
                        // column is reinitialised at (1 + 10 - 1) * 6 = 60, just past the old
                        // right edge, and appended as the last column. The section objects are
                        // reused rather than replaced.
                        map.GlobalMapPositionX += 1;

                        lock (map.MapSections)
                        {
                            LinkedList<MapSection> column = map.MapSections.First.Value;
                            map.MapSections.RemoveFirst();
                            int indexY = 0;
                            foreach (MapSection mapSection in column)
                            {
                                int sectionPositionX = (map.GlobalMapPositionX + SectionCount - 1) * SectionSize;
                                int sectionPositionY = (map.GlobalMapPositionY + indexY) * SectionSize;
                                mapSection.MarkAsDestroyed();
                                mapSection.InitTiles(sectionPositionX, sectionPositionY, SectionSize, map.Seed);
                                indexY++;
                            }

                            map.MapSections.AddLast(column);
                        }

                        RebuildMap(world);
                    },
                    () =>
                    {
                        MoveAllObjects(world, -SectionSize, 0);

                        ApplyMap(world);
                    });
            }
            else if (relativePlayerPosition.z > movementTrigger)
            {
                map.IsRebuilding = true;
                WorldMapThread.Enqueue(
                    () =>
                    {
                        map.GlobalMapPositionY += 1;

                        int indexX = 0;
                        lock (map.MapSections)
                        {
                            // Each column drops its first (lowest Y) section and re-adds it at the
                            // end, reinitialised at row (GlobalMapPositionY + 9) * 6.
                            foreach (LinkedList<MapSection> column in map.MapSections)
                            {
                                MapSection tmp = column.First.Value;
                                column.RemoveFirst();
                                int sectionPositionX = (map.GlobalMapPositionX + indexX) * SectionSize;
                                int sectionPositionY = (map.GlobalMapPositionY + SectionCount - 1) * SectionSize;
                                tmp.MarkAsDestroyed();
                                tmp.InitTiles(sectionPositionX, sectionPositionY, SectionSize, map.Seed);
                                column.AddLast(tmp);
                                indexX++;
                            }
                        }

                        RebuildMap(world);
                    },
                    () =>
                    {
                        MoveAllObjects(world, 0, -SectionSize);
                        ApplyMap(world);
                    });
            }
        }
    }

    /// <summary>
    /// Finishes a shift. It renumbers every section from its list position, re-places waypoints and
    /// cleans up sections flagged HasBeenMoved, and fills paths and biomes for new sections. It
    /// then moves the player back by the shift amount (-6 on one axis) so it keeps its place on the
    /// terrain. Finally it re-reads every cached tile position from its tile after the renumbering.
    /// </summary>
    static void MoveAllObjects(World world, int x, int z)
    {
        byte indexX = 0;
        foreach (LinkedList<MapSection> outerList in world.WorldMap.MapSections)
        {
            byte indexY = 0;
            foreach (MapSection mapSection in outerList)
            {
                mapSection.UpdatePosition(indexX, indexY);
                if (mapSection.HasBeenMoved)
                {
                    mapSection.PlaceWaypoint(world);
                    mapSection.Cleanup(world);
                }

                indexY++;
            }

            indexX++;
        }

        FillBiome(world);
        
        world.WorldMap.PlayerPosition.x += x;
        world.WorldMap.PlayerPosition.z += z;

        world.WorldMap.NextTilePosition = world.WorldMap.NextTile.WorldPosition;
        world.WorldMap.NextWaypointPosition = world.WorldMap.NextWaypoint.WorldPosition;
        world.WorldMap.CurrentTilePosition = world.WorldMap.CurrentTile.WorldPosition;
        world.WorldMap.PreviousWaypointPosition = world.WorldMap.PreviousWaypoint.WorldPosition;
        world.WorldMap.PreviousTilePosition = world.WorldMap.PreviousTile.WorldPosition;
        Shader.SetGlobalInt("_GlobalMapPositionX", world.WorldMap.GlobalMapPositionX);
        Shader.SetGlobalInt("_GlobalMapPositionY", world.WorldMap.GlobalMapPositionY);
    }

    /// <summary>
    /// Collects one Voronoi site per tile at section index * 6 plus the tile's X/Y, and links each
    /// tile to its site. It then runs Fortune's algorithm over the 60×60 map area and stores the
    /// resulting mesh data in _meshData. Only mesh data is produced; ApplyMap must follow to make
    /// it visible.
    /// </summary>
    public static void RebuildMap(World world)
    {
        List<FortuneSite> sites = new List<FortuneSite>();
        int sectionIndexX = 0;

        foreach (LinkedList<MapSection> sectionCol in world.WorldMap.MapSections)
        {
            int sectionIndexY = 0;

            foreach (MapSection section in sectionCol)
            {
                int sectionCoordinateX = sectionIndexX * 6;
                int sectionCoordinateY = sectionIndexY * 6;

                foreach (MapTile tile in section.Tiles)
                {
                    FortuneSite site = new FortuneSite(sectionCoordinateX + tile.X, sectionCoordinateY + tile.Y, tile);
                    tile.VoronoiSite = site;
                    sites.Add(site);
                }

                sectionIndexY++;
            }

            sectionIndexX++;
        }

        LinkedList<VEdge> edges = FortunesAlgorithm.Run(ref sites, 0, 0, 60, 60);
        _meshData = GenerateMesh(sites, edges);
    }

    /// <summary>
    /// Uploads the latest mesh data and ends the rebuilding state; must be called after RebuildMap.
    /// </summary>
    public static void ApplyMap(World world)
    {
        ApplyMesh(_meshData);
        world.WorldMap.IsRebuilding = false;
    }


    /// <summary>
    /// Builds a cell mesh from the Voronoi sites. For each site, it first flags the end points of
    /// cell edges that separate two biomes, then fans a triangle from the site to each edge's end
    /// and start. Edges longer than 10 units, or with an end more than 10 units from the site, are
    /// skipped. Vertices are never shared, so vertices, colours (the tile's colour) and UVs line up
    /// one per index, three per triangle.
    /// </summary>
    static MeshData GenerateMesh(IEnumerable<FortuneSite> sites, LinkedList<VEdge> edges)
    {
        MeshData meshData = new MeshData();
        meshData.Vertices = new List<Vector3>();
        meshData.Indices = new List<int>();
        meshData.Colors = new List<Color>();
        List<Vector2> tmp = new List<Vector2>();

        int v = 0; // vertex index
        foreach (FortuneSite site in sites)
        {
            foreach (VEdge edge in site.Cell)
            {
                if (edge.Left.Tile.BiomeId != edge.Right.Tile.BiomeId)
                {
                    edge.Start.IsOnBiomeBorder = true;
                    edge.End.IsOnBiomeBorder = true;
                }
            }

            foreach (VEdge edge in site.Cell)
            {
                if (Vector3.Distance(edge.End.ToVector3(), edge.Start.ToVector3()) < 10 &&
                    Vector3.Distance(edge.End.ToVector3(), site.Position()) < 10)
                {
                    meshData.Vertices.Add(site.Position());
                    meshData.Vertices.Add(edge.End.ToVector3());
                    meshData.Vertices.Add(edge.Start.ToVector3());
                    meshData.Colors.AddRange(new[] { site.Tile.Color, site.Tile.Color, site.Tile.Color });


                    // Winding depends on which side of the edge this site lies. On the Right side
                    // the triangle is v, v+1, v+2, otherwise v, v+2, v+1, which keeps every
                    // triangle facing the same way. In both branches the UVs are appended in
                    // vertex order: site, end, start.
                    if (site == edge.Right)
                    {
                        meshData.Indices.Add(v);

                        Vector2 uv = Vector2.one;
                        tmp.Add(uv);

                        meshData.Indices.Add(v + 1);

                        // A corner's UV is zero on a biome border point and one otherwise. The
                        // exception: when this edge itself does not separate biomes and both its
                        // ends are border points, the corner gets one. The site centre always gets
                        // one.
                        if (edge.End.IsOnBiomeBorder) uv = Vector2.zero;
                        if (edge.Right.Tile.BiomeId == edge.Left.Tile.BiomeId &&
                            edge.Start.IsOnBiomeBorder &&
                            edge.End.IsOnBiomeBorder) uv = Vector2.one;

                        tmp.Add(uv);

                        meshData.Indices.Add(v + 2);

                        uv = Vector2.one;
                        if (edge.Start.IsOnBiomeBorder) uv = Vector2.zero;
                        if (edge.Right.Tile.BiomeId == edge.Left.Tile.BiomeId &&
                            edge.Start.IsOnBiomeBorder &&
                            edge.End.IsOnBiomeBorder) uv = Vector2.one;
                        tmp.Add(uv);
                    }
                    else
                    {
                        meshData.Indices.Add(v);

                        Vector2 uv = Vector2.one;
                        tmp.Add(uv);

                        meshData.Indices.Add(v + 2);

                        if (edge.End.IsOnBiomeBorder) uv = Vector2.zero;
                        if (edge.Right.Tile.BiomeId == edge.Left.Tile.BiomeId &&
                            edge.Start.IsOnBiomeBorder &&
                            edge.End.IsOnBiomeBorder) uv = Vector2.one;
                        tmp.Add(uv);
                        meshData.Indices.Add(v + 1);

                        uv = Vector2.one;
                        if (edge.Start.IsOnBiomeBorder) uv = Vector2.zero;
                        if (edge.Right.Tile.BiomeId == edge.Left.Tile.BiomeId &&
                            edge.Start.IsOnBiomeBorder &&
                            edge.End.IsOnBiomeBorder) uv = Vector2.one;
                        tmp.Add(uv);
                    }

                    v += 3;
                }
            }
        }

        meshData.UVs = tmp.ToArray();

        return meshData;
    }

    /// <summary>
    /// Container passed from RebuildMap to ApplyMesh; UVs is already an array, and the lists are
    /// converted to arrays on upload.
    /// </summary>
    private class MeshData
    {
        public Vector2[] UVs;
        public List<Vector3> Vertices;
        public List<Color> Colors;
        public List<int> Indices;
    }

    /// <summary>
    /// Replaces the mesh contents. Triangles are set without recalculating bounds, then normals are
    /// computed from the new triangles.
    /// </summary>
    static void ApplyMesh(MeshData data)
    {
        _mesh.Clear();
        _mesh.SetVertices(data.Vertices.ToArray());
        _mesh.SetTriangles(data.Indices.ToArray(), 0, calculateBounds: false);
        _mesh.SetColors(data.Colors.ToArray());
        _mesh.SetUVs(0, data.UVs);
        _mesh.RecalculateNormals();
    }

    /// <summary>
    /// Releases WorldMapThread, which Init initialised.
    /// </summary>
    public static void Release()
    {
        WorldMapThread.Release();
    }
}
