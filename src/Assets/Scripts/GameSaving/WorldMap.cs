/*
 * Holds the world map's travel state (seed, player and tile positions, path selection, biome
 * progress and a grid of map sections kept as a linked list of linked lists) and writes it to or
 * reads it from a binary stream. The stream carries no field names, so Save and Load must keep
 * exactly the same field order. Markers, renderers, models, hover state and the MapTile references
 * are not written by Save and are not touched by Load.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using Utilities;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class WorldMap
{
    public int Seed;
    public List<WorldMapModel> VisibleModels = new(); // there might be a much better way to do this

    // Distance based player locations
    public float DistanceTravelled;
    public Vector3 PlayerPosition;
    public float BiomeProgress; // how far along in the biome or map
    public Vector3 NextTilePosition;
    public Vector3 CurrentTilePosition;
    public Vector3 NextWaypointPosition;
    public Vector3 PreviousWaypointPosition;
    public Vector3 PreviousTilePosition;
    public bool IsFuturePathSelected;
    public bool IsTopPathSelected;
    public int CurrentPathIndex;
    
    // Stats for the current world
    public int GlobalMapPositionX;
    public int GlobalMapPositionY;
    public float ViewRadius;
    
    // Map representation (Linked List of map sections)
    public LinkedList<LinkedList<MapSection>> MapSections;

    public float ModelSwitched;
    public bool IsHoveringPath;
    public bool IsHoveringTopPath;
    
    public GameObject SelectionMarker;
    public GameObject HoverMarker;
    public GameObject WorldmapQuad;

    public bool IsRebuilding;
    
    public WorldMapModel PlayerModel;
    public WorldMapModel SelectedObject;
    public WorldMapModel HoveredObject;
    
    public LineRenderer HighlighterRenderer;
    public LineRenderer EventPathRenderer;
    
    public MapTile PreviousTile;
    public MapTile CurrentTile;
    public MapTile NextTile;
    public MapTile PreviousWaypoint;
    public MapTile NextWaypoint;

    /// <summary>
    /// NonSerialized keeps CurrentPath out of Unity's serialization, and Save does not write it
    /// either, so it has to be rebuilt after a load.
    /// </summary>
    [NonSerialized] public List<MapTile> CurrentPath;
    /// <summary>
    /// These three references are stored only as their IndexX/IndexY pair, and Load relinks them to
    /// the section objects it rebuilds from the grid.
    /// </summary>
    public MapSection PreviousSection;
    public MapSection CurrentSection;
    public MapSection TargetSection;
    
    public bool NextWaypointWarningShown;
    
    /// <summary>
    /// All three section references must be set before calling, because their indices are read
    /// straight off them.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(DistanceTravelled);
        writer.Write(Seed);
        writer.Write(NextTilePosition);
        writer.Write(NextWaypointPosition);
        writer.Write(PreviousWaypointPosition);
        writer.Write(PlayerPosition);
        writer.Write(CurrentTilePosition);
        writer.Write(PreviousTilePosition);
        writer.Write(GlobalMapPositionX);
        writer.Write(GlobalMapPositionY);
        writer.Write(BiomeProgress);
        writer.Write(ViewRadius);
        writer.Write(CurrentPathIndex);
        writer.Write(IsFuturePathSelected);
        writer.Write(IsTopPathSelected);
        writer.Write(PreviousSection.IndexX);
        writer.Write(PreviousSection.IndexY);
        writer.Write(CurrentSection.IndexX);
        writer.Write(CurrentSection.IndexY);
        writer.Write(TargetSection.IndexX);
        writer.Write(TargetSection.IndexY);
        
        // The grid is written as the outer list count, then each inner list's count followed by
        // its sections, so Load can rebuild the same nesting without any separators.
        writer.Write(MapSections.Count);
        foreach (LinkedList<MapSection> sections in MapSections)
        {
            writer.Write(sections.Count);
            foreach (MapSection section in sections)
            {
                section.Save(writer);
            }
        }

        // This flag comes after the whole grid, so it is the last value Load reads.
        writer.Write(NextWaypointWarningShown);
    }
    public void Load(BinaryReader reader, uint version, SettingsIndexLookup indexLookup)
    {
        DistanceTravelled = reader.ReadSingle();
        Seed = reader.ReadInt32();
        NextTilePosition = reader.ReadVector3();
        NextWaypointPosition = reader.ReadVector3();
        PreviousWaypointPosition = reader.ReadVector3();
        PlayerPosition = reader.ReadVector3();
        CurrentTilePosition = reader.ReadVector3();
        PreviousTilePosition = reader.ReadVector3();
        GlobalMapPositionX = reader.ReadInt32();
        GlobalMapPositionY = reader.ReadInt32();
        BiomeProgress = reader.ReadSingle();
        ViewRadius = reader.ReadSingle();
        CurrentPathIndex = reader.ReadInt32();
        IsFuturePathSelected = reader.ReadBoolean();
        IsTopPathSelected = reader.ReadBoolean();
        // The section indices are read as single bytes and held until the grid is read, because
        // the section objects they point to don't exist yet.
        byte previousSectionX = reader.ReadByte();
        byte previousSectionY = reader.ReadByte();
        byte currentSectionX = reader.ReadByte();
        byte currentSectionY = reader.ReadByte();
        byte targetSectionX = reader.ReadByte();
        byte targetSectionY = reader.ReadByte();
        
        int listCount = reader.ReadInt32();
        MapSections = new LinkedList<LinkedList<MapSection>>();
        for (int i = 0; i < listCount; i++)
        {
            LinkedList<MapSection> list = new();
            int sectionCount = reader.ReadInt32();
            for (int j = 0; j < sectionCount; j++)
            {
                // Each loaded section is checked against all three saved index pairs, so one
                // section can fill several references, for example when current and target are the
                // same cell. If no section matches a pair, that reference keeps whatever it held
                // before Load. If several match, the last one read wins.
                MapSection section = MapSection.Load(reader, version, indexLookup);
                if (section.IndexX == previousSectionX && section.IndexY == previousSectionY)
                {
                    PreviousSection = section;
                }
                if (section.IndexX == currentSectionX && section.IndexY == currentSectionY)
                {
                    CurrentSection = section;
                }
                if (section.IndexX == targetSectionX && section.IndexY == targetSectionY)
                {
                    TargetSection = section;
                }
                list.AddLast(section);
            }
            MapSections.AddLast(list);
        }

        // Streams below version 92 lack this flag, so it is reset to false rather than kept from
        // an earlier session.
        if (version >= 92)
        {
            NextWaypointWarningShown = reader.ReadBoolean();
        }
        else
        {
            NextWaypointWarningShown = false;
        }
    }
}
