/*
 * Holds one square block of world-map tiles and drives it through its lifecycle: building jittered
 * tiles, placing them on the grid, choosing a waypoint, routing paths to the right and top
 * neighbour sections, filling biomes, drawing the paths, and tearing down. A typical order is
 * InitTiles, UpdatePosition, PlaceWaypoint, InitPaths, CreatePathToNeighbourSections, FillBiomes,
 * then UpdatePathRenderer each refresh. Path steps need the right and top neighbours to exist with
 * waypoints already placed. Every random choice uses one System.Random seeded from Seed, so the
 * sequence depends on call order. MarkAsDestroyed and Cleanup form a two-step teardown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Utilities;

/// <summary>
/// A section of a Map.
/// Contains its own tiles for biomes, decorations, locations and paths
/// </summary>
public class MapSection
{
    /// <summary>
    /// Set by MarkAsDestroyed and reset by Cleanup; it marks a section whose old tiles and
    /// renderers still need clearing.
    /// </summary>
    public bool HasBeenMoved;
    public bool HasGeneratedPaths;
    public bool HasFilledBiomes;
    public Vector2 GlobalPosition;
    public Vector2 LocalPosition;
    public Vector3 WorldPosition;
    public byte IndexX;
    public byte IndexY;
    public byte Size;
    public int Seed;

    public MapTile WaypointTile;
    public List<MapTile> Tiles;

    public List<MapTile> TopPath;
    public List<MapTile> RightPath;

    public LineRenderer TopPathRenderer;
    public LineRenderer RightPathRenderer;
    
    /// <summary>
    /// Tiles handed over by MarkAsDestroyed, kept until Cleanup calls Clear on each.
    /// </summary>
    private List<MapTile> _tobeRemovedTiles;
    private System.Random _rnd;
    public bool IsStartSection;

    /// <summary>
    /// Fields are written in the exact order Load reads them. WaypointTile must be set here,
    /// because its Index is written.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(Seed);
        writer.Write(HasBeenMoved);
        writer.Write(HasGeneratedPaths);
        writer.Write(HasFilledBiomes);
        writer.Write(GlobalPosition);
        writer.Write(LocalPosition);
        writer.Write(WorldPosition);
        writer.Write(IndexX);
        writer.Write(IndexY);
        writer.Write(Size);
        writer.Write(WaypointTile.Index);
        writer.Write(IsStartSection);
        // The tile count is stored as a single byte, and Load reads back that many tiles.
        writer.Write((byte)Tiles.Count);
        foreach (MapTile tile in Tiles) 
            tile.Save(writer);
    }
    
    public static MapSection Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        MapSection section = new MapSection();
        section.Seed = reader.ReadInt32();
        section.HasBeenMoved = reader.ReadBoolean();
        section.HasGeneratedPaths = reader.ReadBoolean();
        section.HasFilledBiomes = reader.ReadBoolean();
        section.GlobalPosition = reader.ReadVector2();
        section.LocalPosition = reader.ReadVector2();
        section.WorldPosition = reader.ReadVector3();
        section.IndexX = reader.ReadByte();
        section.IndexY = reader.ReadByte();
        section.Size = reader.ReadByte();
        // Only the index is read here; it is turned into a tile after the tiles below have been
        // loaded.
        int waypointIndex = reader.ReadInt32();
        section.IsStartSection = reader.ReadBoolean();
        byte tileCount = reader.ReadByte();
        section.Tiles = new List<MapTile>();
        for (int i = 0; i < tileCount; i++)
        {
            MapTile tiles = MapTile.Load(reader, version, indexLookup);
            tiles.Section = section;
            section.Tiles.Add(tiles);
        }

        // Reseeding restarts the random sequence from Seed, so later draws do not continue from
        // where the saved session left off.
        section._rnd = new System.Random(section.Seed);
        // Resolves the saved index by list position, which works because tiles are saved and
        // reloaded in list order.
        section.WaypointTile = section.GetTileFromIndex(waypointIndex);
        return section;
    }

    /// <summary>
    /// Initialize a section.
    /// Sets up the global position and tiles array
    /// </summary>
    /// <param name="globalX">X position is the Map</param>
    /// <param name="globalY">Y position in the Map</param>
    /// <param name="size">Width and height of the section</param>
    /// <param name="seed">Seed for generating</param>
    public void InitTiles(int globalX, int globalY, byte size, int seed)
    {
        Size = size;
        GlobalPosition = new Vector2(globalX, globalY);
        Tiles = new List<MapTile>();
        // The seed comes from a new Guid's hash, so each fresh section gets its own random
        // sequence.
        Seed = System.Guid.NewGuid().GetHashCode();
        _rnd = new System.Random(Seed);
        int tileIndex = 0;
        for (var x = 0; x < Size; x++)
        {
            for (var y = 0; y < Size; y++)
            {
                // Each tile is moved by NextDouble()/5 - 0.1, which lies in [-0.1, 0.1). For
                // example, x = 3 with a draw of 0.75 gives 3 + 0.15 - 0.1 = 3.05. The index runs x
                // * Size + y, because x is the outer loop.
                Tiles.Add(new MapTile(this, tileIndex, (x + (float)(_rnd.NextDouble() / 5d)) - .1f, (y + (float)(_rnd.NextDouble() / 5d)) - .1f, _rnd));
                tileIndex++;
            }
        }

        // Clears the generation state so the later steps run again for this section.
        WaypointTile = null;
        HasFilledBiomes = false;
        HasGeneratedPaths = false;
        IsStartSection = false;
    }

    public void UpdatePosition(byte x, byte y)
    {
        IndexX = x;
        IndexY = y;
        // The grid slot is scaled by Size. For example, slot (2, 1) with Size 10 gives (20, 10).
        // Tile positions are this offset plus each tile's jittered X and Y.
        LocalPosition = new Vector2(x,y) * Size;
        // WorldPosition is derived from LocalPosition through the map root transform.
        WorldPosition = Game.SceneReferences.WorldMapRoot.TransformPoint(LocalPosition);
        foreach (MapTile tile in Tiles)
        {
            tile.SetLocalPosition((LocalPosition.x + tile.X), (LocalPosition.y + tile.Y));
        }
    }

    public void PlaceWaypoint(World world)
    {
        // Difficulty grows with distance along the map diagonal and is truncated toward zero. With
        // global (100, 60) and Size 10 it is 160/10 - 10 = 6. With global (30, 20) the result, -5,
        // is clamped to 0.
        int difficulty = (int)Mathf.Max(0, (this.GlobalPosition.x + this.GlobalPosition.y) / Size - 10);
        float offset = Size / 2f;
        // Takes the tile nearest the section centre, with the section's y placed on the z axis.
        // This needs UpdatePosition to have run first, so that tile positions are set.
        WaypointTile = GetNearestTile(new Vector3(LocalPosition.x + offset, 0, LocalPosition.y + offset));
        WaypointTile.SetWaypoint();
        BiomeSetting randomBiome = world.DifficultyMode.SpawnSettings.GetRandomBiome(_rnd, difficulty);
        WaypointTile.SetBiome(randomBiome.ID);
        WaypointTile.WaypointProgress = difficulty;
    }
    
    public void InitPaths(World world)
    {
        // Paths are only routed while one of them is missing; Cleanup sets them back to null.
        if (TopPath == null || RightPath == null)
        {
            MapSection rightSection = WorldMapSystem.GetMapSection(world, IndexX + 1, IndexY);
            MapSection topSection = WorldMapSystem.GetMapSection(world, IndexX, IndexY + 1);

            // Without both right and top neighbours, no paths or renderers are created.
            if (rightSection != null && topSection != null)
            {
                RightPath = WorldMapPathfinding.FindPath(WaypointTile, rightSection.WaypointTile);
                TopPath = WorldMapPathfinding.FindPath(WaypointTile, topSection.WaypointTile);
                RightPathRenderer = CreateLineRenderer(Game.Settings.WorldMapSettings.PathMaterial);
                TopPathRenderer = CreateLineRenderer(Game.Settings.WorldMapSettings.PathMaterial);
            }
        }
    }

    public void CreatePathToNeighbourSections(World world)
    {
        MapSection rightSection = WorldMapSystem.GetMapSection(world, IndexX + 1, IndexY);
        MapSection topSection = WorldMapSystem.GetMapSection(world, IndexX, IndexY + 1);

        // HasGeneratedPaths is only set when both neighbours exist.
        if (rightSection != null && topSection != null)
        {
            FillBiomeForPath(world, RightPath, rightSection);
            FillBiomeForPath(world, TopPath, topSection);
            HasGeneratedPaths = true;
        }
    }

    public void UpdatePathRenderer(World world)
    {
        if (HasGeneratedPaths && TopPathRenderer != null && RightPathRenderer != null)
        {
            WorldMap map = world.WorldMap;
            // Paths are drawn only for the current, target and previous sections; any other
            // section hides both lines.
            bool shouldRender =
                map.CurrentSection == this ||
                map.TargetSection == this ||
                map.PreviousSection == this;
            if (shouldRender)
            {
                TopPathRenderer.gameObject.SetActive(true);
                RightPathRenderer.gameObject.SetActive(true);
                TopPathRenderer.positionCount = TopPath.Count;
                // Each point is raised 0.002 on y so the line sits just above the tiles.
                TopPathRenderer.SetPositions(TopPath.Select(p => p.WorldPosition + new Vector3(0, 0.002f, 0)).ToArray());
                RightPathRenderer.positionCount = RightPath.Count;
                RightPathRenderer.SetPositions(RightPath.Select(p => p.WorldPosition + new Vector3(0, 0.002f, 0)).ToArray());
                // Both materials are reset to normal on every call before a highlight is applied,
                // so an old highlight does not remain.
                RightPathRenderer.material = Game.Settings.WorldMapSettings.PathMaterial;
                TopPathRenderer.material = Game.Settings.WorldMapSettings.PathMaterial;


                // Hovering takes precedence over a stored selection; both only apply when this
                // section is the target.
                if (world.WorldMap.IsHoveringPath && world.WorldMap.TargetSection == this)
                {
                    if (world.WorldMap.IsHoveringTopPath)
                    {
                        TopPathRenderer.material = Game.Settings.WorldMapSettings.PathHighlightMaterial;
                    }
                    else
                    {
                        RightPathRenderer.material = Game.Settings.WorldMapSettings.PathHighlightMaterial;
                    }
                }
                else if (world.WorldMap.IsFuturePathSelected && world.WorldMap.TargetSection == this)
                {
                    if (world.WorldMap.IsTopPathSelected)
                    {
                        TopPathRenderer.material = Game.Settings.WorldMapSettings.PathHighlightMaterial;
                    }
                    else
                    {
                        RightPathRenderer.material = Game.Settings.WorldMapSettings.PathHighlightMaterial;
                    }
                }

                // While the player stands on the start section, its top path is hidden.
                if (IsStartSection && world.WorldMap.CurrentSection == this)
                    TopPathRenderer.gameObject.SetActive(false);
                
            }else{
                TopPathRenderer.gameObject.SetActive(false);
                RightPathRenderer.gameObject.SetActive(false);
            }
        }
    }

    private void FillBiomeForPath(World world, List<MapTile> path, MapSection targetSection)
    {
        if (path == null) return;
        // Collects event IDs already chosen on this path and passes them to GetRandomEvent.
        List<short> currentBiomeEvents = new List<short>();
        for (int i = 0; i < path.Count; i++)
        {
            var tile = path[i];
            // The last tile is left out of progress and event assignment.
            if(i < path.Count -1)
                tile.WaypointProgress = WaypointTile.WaypointProgress;
            
            tile.IsOnMainPath = true;
            // Tiles 0 and 1 take this section's biome and all later tiles take the target's biome.
            // For a path of five tiles, indices 2 to 4 use the target's biome.
            if (i > 1) tile.SetBiome(targetSection.WaypointTile.BiomeId);
            else
                tile.SetBiome(WaypointTile.BiomeId);

            if (i < path.Count - 1)
            {
                BiomeSetting biome = tile.GetBiome();
                if (tile.TileType != EMapTileType.WayPoint)
                {
                    BiomeEventSetting randomEvent = biome.GetRandomEvent(world, tile.WaypointProgress, i, currentBiomeEvents, _rnd);
                    if (randomEvent != null)
                    {
                        currentBiomeEvents.Add(randomEvent.ID);
                        tile.SetEvent(randomEvent.ID);
                        // Gives the tile its previous and next path tiles and its step number.
                        tile.InitMapData(path[i - 1], path[i + 1], i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects CreatePathToNeighbourSections to have run, since it relies on IsOnMainPath.
    /// </summary>
    public void FillBiomes(World world)
    {
        foreach (MapTile tile in Tiles)
        {
            if (tile.IsOnMainPath)
            {
                IEnumerable<MapTile> neighbours = tile.GetNeighbours();
                foreach (MapTile n in neighbours)
                {
                    // A negative BiomeId means the tile has no biome yet. Neighbours set here are
                    // not path tiles, so the spread reaches only one ring.
                    if (n.BiomeId < 0)
                    {
                        n.SetBiome(tile.BiomeId);
                        n.IsNextToPath = true;
                    }
                }
            }
        }

        foreach (MapTile tile in Tiles)
        {
            // Tiles still without a biome take a random one drawn at this section's waypoint
            // difficulty.
            if (tile.BiomeId < 0)
            {
                tile.WaypointProgress = WaypointTile.WaypointProgress;
                BiomeSetting randomBiome = world.DifficultyMode.SpawnSettings.GetRandomBiome(_rnd, tile.WaypointProgress);
                tile.SetBiome(randomBiome.ID);
            }

            // Tiles off the path without a model get a location if one is rolled, or otherwise a
            // decoration, or nothing.
            if (!tile.IsOnMainPath && tile.Model == null)
            {
                BiomeSetting biome = tile.GetBiome();
                tile.WaypointProgress = WaypointTile.WaypointProgress;
                BiomeLocationSetting location = biome.GetRandomLocation(world, tile.WaypointProgress, _rnd);
                if (location != null)
                {
                    tile.SetLocation(location.ID, _rnd);
                }
                else
                {
                    BiomeDecorationSetting randomDecoration = biome.GetRandomDecoration(world, tile.WaypointProgress, _rnd);
                    if (randomDecoration != null)
                    {
                        tile.SetDecoration(randomDecoration.ID);
                    }
                }
            }
        }
        
        HasFilledBiomes = true;
    }

    public void MarkAsDestroyed()
    {
        // Tiles are only queued for clearing here; the actual clearing happens later in Cleanup.
        if (Tiles != null) 
            _tobeRemovedTiles = Tiles;
        HasBeenMoved = true;
    }
    
    public void Cleanup(World world)
    {
        if (_tobeRemovedTiles != null)
        {
            foreach (MapTile tile in _tobeRemovedTiles)
            {
                tile.Clear(world);
            }

            _tobeRemovedTiles = null;
        }
        
        if (RightPathRenderer != null)
        {
            GameObject.Destroy(RightPathRenderer.gameObject);
            // Nulling the paths lets InitPaths route them again.
            RightPath = null;
        }
        if (TopPathRenderer != null)
        {
            GameObject.Destroy(TopPathRenderer.gameObject);
            TopPath = null;
        }

        HasBeenMoved = false;
    }

    /// <summary>
    /// Uses a linear scan. It returns null for an empty list, and on a tie it keeps the first tile
    /// found.
    /// </summary>
    public MapTile GetNearestTile(Vector3 localPos)
    {
        MapTile nextTile = null;
        float distance = float.MaxValue;
        foreach (MapTile tile in Tiles)
        {
            float tileDistance = Vector3.Distance(tile.LocalPosition, localPos);
            if (tileDistance < distance)
            {
                nextTile = tile;
                distance = tileDistance;
            }
        }

        return nextTile;
    }

    public MapTile GetTileFromIndex(int index)
    {
        // Tile indices match list positions because InitTiles and Load add tiles in index order.
        return Tiles[index];
    }

    private LineRenderer CreateLineRenderer(Material mat)
    {
        GameObject obj = new GameObject("Line Renderer");
        // With TransformZ alignment, rotating 90 degrees about X makes the line lie flat and face
        // upward.
        obj.transform.rotation = Quaternion.Euler(90, 0, 0);
        LineRenderer renderer = obj.AddComponent<LineRenderer>();
        obj.layer = Game.Settings.WorldMapSettings.RenderLayer;
        obj.transform.parent = Game.SceneReferences.WorldMapRoot;
        renderer.material = mat;
        // Points are world positions, as UpdatePathRenderer supplies, even though the object is
        // parented to the map root.
        renderer.useWorldSpace = true;
        renderer.numCapVertices = 0;
        renderer.numCornerVertices = 10;
        renderer.generateLightingData = true;
        renderer.widthMultiplier = Game.Settings.WorldMapSettings.PathWidth;
        renderer.alignment = LineAlignment.TransformZ;
        renderer.textureMode = LineTextureMode.Tile;
        return renderer;
    }
}
