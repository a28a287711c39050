/*
 * Holds the whole state of one running game world and drives it. A new world comes from
 * GenerateWorld, which runs PreLoadInit, then the coroutine GenerateLevel, then
 * PostLoadInit(false); a saved world comes from LoadWorld, which runs PreLoadInit, Load, then
 * PostLoadInit(true). Save writes its sections in the exact order Load reads them back. Grid data
 * lives in unmanaged, column-major buffers (Fields, one ResourceSlot array per resource,
 * FieldTypeWeights, Sprites) that Destroy frees. Each frame, Update calls the static systems in a
 * fixed order with this world, and LateUpdate repositions the world root and the camera.
 */
using Assets.Scripts.Enums;
using Assets.Scripts.HelperStructs;
using Assets.Scripts.Interfaces;
using Assets.Scripts.Other;
using Assets.Scripts.Patterns.Instances;
using Assets.Scripts.Settings;
using Assets.Scripts.Structs;
using Assets.Scripts.Systems;
using Assets.Scripts.Systems.InteractionStates;
using Assets.Scripts.Systems.Rendering;
using Assets.Scripts.UI.InfoBar;
using Utilities;
using MSLib.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

using BaseSimulationFrame = UnityEngine.Vector4;
using Assets.Scripts.Settings.GraphicsSettings;

/// <summary>
/// The class is unsafe because fields, resource slots, per-field type weights and occupant sprites
/// are raw pointers into unmanaged memory. Their lifetime ends only when Destroy frees them with
/// Marshal.FreeHGlobal.
/// </summary>
[Serializable]
public unsafe class World
{
  public string Name;
  /// <summary>
  /// Workers are stored under their ushort key. Save writes each key before its worker and Load
  /// adds them back under the same key, so a duplicate key in a save makes Dictionary.Add throw.
  /// </summary>
  public Dictionary<ushort, Worker> Workers = new();
  public Animal Animal = new();
  public WorldMap WorldMap = new();
  public BiomeTrack BiomeTrack = new();
  public Notifications Notifications = new();
  public Statistics Statistics = new();
  public Productivity Productivity = new();
  public Research Research = new();
  public Tutorial Tutorial = new();
  public StatusEffects StatusEffects = new();
  public GlobalEvents GlobalEvents = new();
  public InteractionStateManager StateManager = new();
  public CameraMovement CameraMovement = new();
  public WoldInput Input = new();

  /// <summary>
  /// Resource buckets cover square blocks of BucketSize x BucketSize fields. With a shift of 3 a
  /// block is 8x8, so a field's bucket column is x &gt;&gt; 3; for example, x = 20 gives column 2.
  /// </summary>
  public const int BucketSizeShift = 3;
  public const int BucketSize = 1 << BucketSizeShift;
  /// <summary>
  /// This is the diagonal of one bucket in fields: sqrt(2 * 8 * 8) = sqrt(128), about 11.31.
  /// </summary>
  public static readonly float BucketDiagonal = Mathf.Sqrt(2 * (BucketSize * BucketSize));

  public int GridWidth;
  public int GridHeight;
  /// <summary>
  /// GridCount is GridWidth * GridHeight. It sizes Fields and each resource slot array, and,
  /// multiplied by the number of field settings, FieldTypeWeights.
  /// </summary>
  public int GridCount;

  /// <summary>
  /// Holds GridCount Field structs laid out column by column. Field (x, y) sits at x * GridHeight +
  /// y, which is the order Save, Load and InitFields walk them in.
  /// </summary>
  public Field* Fields;
  /// <summary>
  /// Holds GridCount * Game.Settings.Fields.Length entries, allocated cleared. It is not part of
  /// the save, so Load and InitFields both allocate it fresh.
  /// </summary>
  [field: NonSerialized]
  public BaseSimulationFrame* FieldTypeWeights;

  public FieldOccupantArray FieldOccupants;
  public List<FieldOccupantCreation> CreateFieldOccupantQueue = new();

  /// <summary>
  /// Resource levels for routing like fertility levels or resource visibility.
  /// </summary>
  public ResourceBucket[] GlobalResources;

  /// <summary>
  /// Resource levels aggregated per worker visibility or connectivity settings.
  /// </summary>
  public ResourceBucket[][] ResourceBuckets;

  /// <summary>
  /// One unmanaged array of GridCount slots per resource, indexed first by the resource's settings
  /// index and then by the same column-major field index as Fields.
  /// </summary>
  public ResourceSlot*[] ResourceSlots;

  /// <summary>
  /// Discovery flags per resource. Save looks each one up by resource index, so an entry must exist
  /// for every index in ResourceSlots.
  /// </summary>
  public Dictionary<short, ResourceDiscovery> DiscoveredResources;

  /// <summary>
  /// A flat buffer of sprite entries, sized by InitSpriteList and filled by RefreshOccupantSprites.
  /// Each occupant setting's SpriteDataIndex is the offset of its first entry.
  /// </summary>
  public OccupantSprite* Sprites;

  /// <summary>
  /// Two flags per resource, written as Collected then Discovered and read back in that same order.
  /// </summary>
  public class ResourceDiscovery
  {
    public bool Discovered;
    public bool Collected;

    public void Save(BinaryWriter writer)
    {
      writer.Write(Collected);
      writer.Write(Discovered);
    }

    /// <summary>
    /// Saves older than version 87 hold only the Collected flag, so Discovered is set equal to it.
    /// A resource collected in such a save therefore counts as discovered.
    /// </summary>
    public void Load(BinaryReader reader, uint version)
    {
      Collected = reader.ReadBoolean();
      if (version >= 87)
      {
        Discovered = reader.ReadBoolean();
      }
      else
      {
        Discovered = Collected;
      }
    }
  }

  /// <summary>
  /// Snapshot counts, refreshed at the start of each Update before any system runs in that frame.
  /// Of these, only LastPopulationLevel is saved.
  /// </summary>
  public int LastTotalWorkerCount;
  public int LastUnemployedCount;
  public int LastFreeWorkerCount;
  public int LastPopulationLevel;
  public int LastFoodAmount;

  #region Saved
  /// <summary>
  /// Next ID per entity kind. Load writes into this array in place, so it must already be allocated
  /// with at least as many entries as the save lists.
  /// </summary>
  public ushort[] NextIDs;

  private const ulong MARKER = 0xDEADACE;

  /// <summary>
  /// Writes MARKER as a ulong, eight bytes, between sections of the save.
  /// </summary>
  public static void AddMarker(BinaryWriter writer)
  {
    writer.Write(MARKER);
  }

  /// <summary>
  /// Consumes the eight bytes AddMarker wrote, so the reads after it start at the next section.
  /// </summary>
  public static void AssertMarker(BinaryReader reader)
  {
    reader.ReadUInt64();
  }

  /// <summary>
  /// Writes the world in a fixed order that Load reads back: settings index lookup, grid size and
  /// fields, animal region masks, occupants, per-resource data, workers, IDs, time and subsystems,
  /// vegetation timers, end-screen state, and difficulty mode. Any change here needs the matching
  /// change in Load, with a version check for older saves.
  /// </summary>
  public void Save(BinaryWriter writer)
  {
    AddMarker(writer);
    SettingsIndexLookup.Save(writer);

    AddMarker(writer);
    writer.Write(GridWidth);
    writer.Write(GridHeight);

    {
      // Fields are written in memory order, the same column-major order Load fills them in.
      var f = Fields;
      for (int i = 0; i < GridCount; i++) { f->Save(writer); f++; }
    }

    // Each mask is written as GridWidth * GridHeight booleans, x outer and y inner. Load rebuilds
    // the Positions list from the mask rather than reading it.
    writer.Write(AnimalRegions.Length);
    for (int r = 0; r < AnimalRegions.Length; ++r)
    {
      var region = AnimalRegions[r];
      for (int x = 0; x < GridWidth; ++x)
        for (int y = 0; y < GridHeight; ++y)
          writer.Write(region.Mask[x, y]);
    }

    FieldOccupants.Save(writer);

    AddMarker(writer);
    // The bucket count is taken from the first resource; every resource is built with the same
    // count. Load uses it to size each bucket array and to compare against the current grid.
    writer.Write(ResourceBuckets[0].Length);
    // For each resource index this writes the global bucket, all of its buckets, its GridCount
    // slots in field order, then its discovery flags. The loop is bounded by ResourceSlots.Length,
    // so GlobalResources, ResourceBuckets and DiscoveredResources need an entry for each of those
    // indices.
    for (int ri = 0; ri < ResourceSlots.Length; ri++)
    {
      GlobalResources[ri].Save(writer);

      for (int i = 0; i < ResourceBuckets[ri].Length; i++)
        ResourceBuckets[ri][i].Save(writer);

      var slot = ResourceSlots[ri];
      for (int i = 0; i < GridCount; i++) { slot->Save(writer); slot++; }
      DiscoveredResources[(short)ri].Save(writer);
    }

    //=========================

    ///Entities
    writer.Write(Workers.Count);
    // Writes the key first, then the worker body; Load reads the pair back in that order.
    foreach (var e in Workers)
    {
      writer.Write(e.Key);
      e.Value.Save(writer);
    }

    writer.Write(LastPopulationLevel);

    //=========================
    ///Values
    ///
    AddMarker(writer);
    // The length prefix lets Load read exactly as many IDs as were saved.
    writer.Write(NextIDs.Length);
    for (int i = 0; i < NextIDs.Length; i++)
      writer.Write(NextIDs[i]);

    //=========================

    Time.Save(writer);
    Animal.Save(writer);

    ///WorldMap
    AddMarker(writer);
    Notifications.Save(writer);
    Statistics.Save(writer);
    Productivity.Save(writer);
    Research.Save(writer);
    Tutorial.Save(writer);
    StatusEffects.Save(writer);

    //VegetationSpawns
    {
      // One timer per vegetation setting, written as doubles. Load maps each saved position to the
      // current vegetation index.
      writer.Write(NextVegetationSpawns.Length);
      for (int i = 0; i < NextVegetationSpawns.Length; i++)
        writer.Write(NextVegetationSpawns[i]);
    }

    WorldMap.Save(writer);
    BiomeTrack.Save(writer);
    CameraMovement.Save(writer);

    Upkeep.Save(writer);

    GlobalEvents.Save(writer);
    Difficulty.Save(writer);

    // End-screen state. Load reads these only for version 95 and later.
    writer.Write(GameEndScreenShown);
    writer.Write(ShowGameEndScreen);
    writer.Write(TimeSinceEndScreen);

    // The difficulty mode is saved as the setting's ID. Load reads it as a short and maps it
    // through the settings index lookup.
    writer.Write(DifficultyMode.ID);
  }

  /// <summary>
  /// Reads what Save wrote, in the same order, adapting to the save version and to settings added,
  /// removed or reordered since the save. The indices lookup maps each saved settings position to
  /// its current one and gives a negative index for entries no longer present. Data for removed
  /// entries is still read so the stream stays aligned, and current entries missing from the save
  /// are built fresh.
  /// </summary>
  public void Load(BinaryReader reader, uint version)
  {
    AssertMarker(reader);
    // indices is passed on to every loader that stores settings references.
    var indices = SettingsIndexLookup.Load(reader, version);

    AssertMarker(reader);
    GridWidth = reader.ReadInt32();
    GridHeight = reader.ReadInt32();
    // Non-positive sizes are rejected before allocating. The checked product throws
    // OverflowException instead of wrapping to a small or negative count.
    if (GridWidth <= 0 || GridHeight <= 0)
      throw new InvalidDataException(string.Format("Invalid grid size {0}x{1}", GridWidth, GridHeight));
    GridCount = checked(GridWidth * GridHeight);
    Fields = MarshalUtil.AllocAndClear<Field>(GridCount);
    // The weights are cleared here and are not read from the save.
    FieldTypeWeights = MarshalUtil.AllocAndClear<BaseSimulationFrame>(checked(GridCount * Game.Settings.Fields.Length));

    {
      Field* slot = Fields;
      for (int i = 0; i < GridCount; i++)
      {
        slot->Load(reader, version, indices);
        slot++;
      }
    }

    // Each mask is read in the order Save wrote it, x outer and y inner. Cells that are true also
    // go into Positions, which keeps that same x-then-y order.
    var animalRegionsCount = reader.ReadInt32();
    AnimalRegions = new AnimalRegion[animalRegionsCount];
    for (int r = 0; r < animalRegionsCount; ++r)
    {
      bool[,] mask = new bool[GridWidth, GridHeight];
      List<GridPosition> maskPositions = new List<GridPosition>();
      for (int x = 0; x < GridWidth; ++x)
        for (int y = 0; y < GridHeight; ++y)
        {
          bool b = reader.ReadBoolean();
          mask[x, y] = b;
          if (b) maskPositions.Add((x,y));
        }

      AnimalRegions[r].Mask = mask;
      AnimalRegions[r].Positions = maskPositions.ToArray();
    }

    FieldOccupants = FieldOccupantArray.Load(reader, version, indices);

    //=========================

    AssertMarker(reader);
    // This is the bucket count as saved. If the grid size has changed, it differs from what the
    // current grid needs, and that is only logged as a warning further down.
    int bucketCount = reader.ReadInt32();

    GlobalResources = new ResourceBucket[Game.Settings.Resources.Length];
    ResourceBuckets = new ResourceBucket[Game.Settings.Resources.Length][];
    ResourceSlots = new ResourceSlot*[Game.Settings.Resources.Length];
    DiscoveredResources = new Dictionary<short, ResourceDiscovery>();
    // Marks which current resource indices received data from the save, so the rest can be
    // initialized after the loop.
    bool[] resourcesLoaded = new bool[Game.Settings.Resources.Length];
    // i is the resource's position in the save, and GetNewIndex turns it into the current settings
    // index. For example, a resource saved at 3 that now sits at 5 is loaded into slot 5, while a
    // removed resource yields a negative index.
    for (int i = 0; i < indices.Resources.GetLoadedCount(); i++)
    {
      short index = indices.Resources.GetNewIndex(i);

      if (index >= 0)
      {
        GlobalResources[index].Load(reader, version);
        ResourceBuckets[index] = new ResourceBucket[bucketCount];

        // The slots are allocated before their data is read because slot->Load fills each one in
        // place.
        ResourceSlots[index] = MarshalUtil.AllocAndFill<ResourceSlot>(GridCount, new ResourceSlot() { ResourceID = new ResourceID(i) });

        DiscoveredResources.Add(index, new ResourceDiscovery());

        for (int bi = 0; bi < bucketCount; bi++)
        {
          ResourceBuckets[index][bi].Load(reader, version);
        }

        var slot = ResourceSlots[index];
        for (int si = 0; si < GridCount; si++)
        {
          slot->Load(reader, index, version);
          slot++;
        }
        DiscoveredResources[index].Load(reader, version);
        resourcesLoaded[index] = true;
      }
      else
      {
        // The resource no longer exists, so its global bucket, buckets, slots and discovery flags
        // are read into throwaway values. This advances the stream by exactly what Save wrote. The
        // second discovery flag exists only from version 87 on, matching ResourceDiscovery.Load.
        ResourceBucket bucket = new ResourceBucket();
        bucket.Load(reader, version);
        for (int bi = 0; bi < bucketCount; bi++)
          bucket.Load(reader, version);

        ResourceSlot slot = new ResourceSlot();
        for (int si = 0; si < GridCount; si++)
          slot.Load(reader, index, version);

        reader.ReadBoolean();
        if (version >= 87)
          reader.ReadBoolean();
      }
    }

    // Computes the bucket grid for the current size. For example, a 100 x 60 grid gives ceil(100 /
    // 8) = 13 by ceil(60 / 8) = 8, so 104 buckets.
    int bucketWidth = Mathf.CeilToInt(GridWidth / ((float)BucketSize));
    int bucketHeight = Mathf.CeilToInt(GridHeight / ((float)BucketSize));
    if (bucketWidth * bucketHeight != bucketCount)
      Debug.LogWarning("Grid has different size than before loading");
    // Resources that are in the current settings but absent from the save get the same setup as in
    // a new world, using the bucket count read from the save.
    for (byte i = 0; i < resourcesLoaded.Length; i += 1)
    {
      if (!resourcesLoaded[i])
      {
        InitializeBucket(i, bucketCount, bucketWidth, bucketHeight);
        InitializeResourceSlots(i, bucketHeight);
        DiscoveredResources.Add((short)i, new ResourceDiscovery());
      }
    }
    //=========================

    //Entities

    {
      int workerCount = reader.ReadInt32();
      for (int i = 0; i < workerCount; i++)
      {
        ushort key = reader.ReadUInt16();
        Worker worker = new Worker();
        worker.Load(reader, version, indices);
        Workers.Add(key, worker);
      }
    }

    LastPopulationLevel = reader.ReadInt32();
    // Clamped into the valid NeedLevels range. With four need levels, a saved 7 becomes 3 and a
    // saved -1 becomes 0.
    LastPopulationLevel = Mathf.Clamp(LastPopulationLevel, 0, Game.Settings.UpkeepSettings.NeedLevels.Length - 1);
    //=========================
    //Values
    AssertMarker(reader);
    {
      int nextIDCount = reader.ReadInt32();

      for (int i = 0; i < nextIDCount; i++)
        NextIDs[i] = reader.ReadUInt16();
    }

    // Time, Animal and the subsystems below follow in exactly the order Save wrote them.
    Time.Load(reader, version);
    Animal.Load(reader, version, indices);

    ///WorldMap
    AssertMarker(reader);
    Notifications.Load(reader, version);
    Statistics.Load(reader, version);
    Productivity.Load(reader, version);
    Research.Load(reader, version, indices);
    Tutorial.Load(reader, version, indices);
    StatusEffects.Load(reader, version, indices);

    {
      // Timers were floats before version 103 and doubles from then on. Either way the value is
      // kept as a double, and it is dropped if its vegetation no longer exists.
      int vegetationSpawnsCount = reader.ReadInt32();
      for (int i = 0; i < vegetationSpawnsCount; i++)
      {
        double nextSpawn = 0;
        if (version < 103)
        {
          nextSpawn = reader.ReadSingle();
        }
        if (version >= 103)
        {
          nextSpawn = reader.ReadDouble();
        }
        short index = indices.Vegetations.GetNewIndex(i);
        if (index >= 0)
          NextVegetationSpawns[index] = nextSpawn;
      }
    }

    WorldMap.Load(reader, version, indices);
    BiomeTrack.Load(reader, version, indices);
    CameraMovement.Load(reader, version); 

    Upkeep.Load(version, reader);
    
    GlobalEvents.Load(reader, version, indices);

    Difficulty = DifficultySettings.Load(reader, version);
    // These fields exist only in saves from version 95 on. Older saves keep the initial values
    // from the field declarations, false and 0.
    if (version >= 95)
    {
      GameEndScreenShown = reader.ReadBoolean();
      ShowGameEndScreen = reader.ReadBoolean();
      if (version < 103)
      {
        TimeSinceEndScreen = reader.ReadSingle();
      }
      if (version >= 103)
      {
        TimeSinceEndScreen = reader.ReadDouble();
      }
    }

    // From version 97 on, the mode's ID is stored; if that mode was removed, the setting marked
    // IsDefault is used instead. Older saves have no mode, so one is inferred: a world with the
    // tutorial decided and enabled gets the first mode with a tutorial, otherwise the default
    // mode.
    if (version >= 97)
    {
      short difficultyIndex = indices.DifficultyModeSettings.GetNewIndex(reader.ReadInt16());
      if (difficultyIndex >= 0)
        DifficultyMode = Game.Settings.DifficultyModeSettings[difficultyIndex];
      else
        DifficultyMode = Game.Settings.DifficultyModeSettings.First(d => d.IsDefault);
    }
    else
    {
      if (Tutorial.TutorialDecided && Tutorial.TutorialEnabled)
        DifficultyMode = Game.Settings.DifficultyModeSettings.FirstOrDefault(d => d.HasTutorial);
      else
        DifficultyMode = Game.Settings.DifficultyModeSettings.First(d => d.IsDefault);
    }

    // When the saved resource set differs from the current one, every building's resource slots
    // are rebuilt through FieldOccupantSystem. This is needed because the slots of resources
    // initialized fresh above hold no data from those buildings.
    if((indices.Resources.GetLoadedCount() != GlobalResources.Length)
      || resourcesLoaded.Any(loaded => !loaded))
    {
      var buildings = WorldIterators.AllBuildings(this);
      while (buildings.Next())
      {
        FieldOccupant occupant = buildings.Current;
        FieldOccupantSystem.UpdateBuildingResourceSlots(this, occupant, false);
      }
    }
  }
  #endregion

  /// <summary>
  /// Lets each occupant check itself against the finished world. PostLoadInit calls this first,
  /// before any system is initialized.
  /// </summary>
  void ValidateFieldOccupantsAfterLoad(World world)
  {
    for (int i = 0; i < FieldOccupants.Count; i++)
      FieldOccupants.GetByIndex(i).ValidateAfterLoad(world);
  }

  /// <summary>
  /// The cursor depends on the interaction mode, on whether the pointer is over a field occupant or
  /// a worker, and on whether negation is active.
  /// </summary>
  public void ChangeCursor(InteractionMode mode)
  {
    Game.Settings.SetCursorDeviceSpecific(mode,
      Input.HoverEntity.Type == EntityType.FieldOccupant
      || Input.HoverEntity.Type == EntityType.Worker,
      Input.NegationActive);
  }

  #region Init Functions

  /// <summary>
  /// Pointer accessors into the column-major Fields array, where (x, y) maps to x * GridHeight + y.
  /// For example, with GridHeight 60, field (3, 5) is entry 185. The index is not range-checked, so
  /// positions must lie inside the grid (see InBounds).
  /// </summary>
  public Field* Field(GridPosition position) => Field((int)position.X, (int)position.Y);
  public Field* Field(int x, int y) => &Fields[x * GridHeight + y];
  /// <summary>
  /// The uint overload multiplies in long, so x * GridHeight cannot overflow int before indexing.
  /// </summary>
  public Field* Field(uint x, uint y) => &Fields[(long)x * GridHeight + y];

  public ResourceSlot* ResourceSlot(ResourceID resourceID, GridPosition position) => ResourceSlot(resourceID, (int)position.X, (int)position.Y);
  /// <summary>
  /// Uses the same column-major index, into the slot array of the given resource.
  /// </summary>
  public ResourceSlot* ResourceSlot(ResourceID resourceID, int x, int y) => &ResourceSlots[(int)resourceID][x * GridHeight + y];

  /// <summary>
  /// Bounds are half-open: X in [0, GridWidth) and Y in [0, GridHeight).
  /// </summary>
  public bool InBounds(GridPosition position)
  {
    return position.X >= 0 && position.X < GridWidth
      && position.Y >= 0 && position.Y < GridHeight;
  }

  /// <summary>
  /// Clamps a float position to stay within the grid.
  /// </summary>
  public Vector2 ClampIntoBounds(Vector2 position)
  {
    // For example, on a 100-wide grid x = -3 becomes 0 and x = 120.5 becomes 99. Values already
    // inside keep their fraction.
    position.x = Mathf.Clamp(position.x, 0, GridWidth - 1);
    position.y = Mathf.Clamp(position.y, 0, GridHeight - 1);
    return position;
  }

  /// <summary>
  /// Coroutine that builds a new world: PreLoadInit, then wait for GenerateLevel to finish, then
  /// PostLoadInit(false), which also spawns the start workers. Game.Data.World is assigned last,
  /// once every step has run.
  /// </summary>
  public static IEnumerator GenerateWorld(DifficultyModeSetting difficultyMode, DifficultySettings difficulty)
  {
    World world = new World() { DifficultyMode = difficultyMode, Difficulty = difficulty };
    world.PreLoadInit();

    yield return Game.SceneReferences.StartCoroutine(world.GenerateLevel());
    world.PostLoadInit(false);
    Game.Data.World = world;
  }

  /// <summary>
  /// Synchronous counterpart for a save. The same PreLoadInit and PostLoadInit bracket Load, with
  /// true passed so systems treat the world as loaded and start workers are not spawned.
  /// </summary>
  public static World LoadWorld(BinaryReader reader, uint version, string name)
  {
    World world = new World();

    world.PreLoadInit();
    world.Load(reader, version);
    world.PostLoadInit(true);
    return world;
  }

  /// <summary>
  /// Runs before any grid data exists, for both new and loaded worlds. Order matters at the end:
  /// InitTextureAtlas fills NameToSprite, InitSpriteList allocates Sprites, and
  /// RefreshOccupantSprites then fills Sprites by looking up those names.
  /// </summary>
  void PreLoadInit()
  {
    // Logs the byte size of each struct kept in raw buffers.
    Debug.Log(string.Format("{0} size {1}", nameof(Field), sizeof(Field)));
    Debug.Log(string.Format("{0} size {1}", nameof(ResourceSlots), sizeof(ResourceSlot)));
    Debug.Log(string.Format("{0} size {1}", nameof(FieldOccupant_Hot), sizeof(FieldOccupant_Hot)));
    Debug.Log(string.Format("{0} size {1}", nameof(FieldOccupant_Cold), sizeof(FieldOccupant_Cold)));
    Debug.Log(string.Format("{0} size {1}", nameof(FieldOccupant), sizeof(FieldOccupant)));
    Debug.Log(string.Format("{0} size {1}", nameof(OccupantSprite), sizeof(OccupantSprite)));

    EntityID.InitIDs(this);
    WorldMapSystem.PreLoadInit(this);
    VegetationSystem.Init(this);

    Game.Settings.PreLoadInit();

    IsGameOver = false;

    Time.PreLoadInit();
    Animal.PreLoadInit();
    GlobalEventSystem.PreLoadInit(this);
    BiomeSystem.PreLoadInit(this);
    Research.PreLoadInit();
    Tutorial.PreLoadInit();
    StatusEffects.PreLoadInit();
    Statistics.Init(this);
    Upkeep.PreLoadInit();
    GlobalEvents.PreLoadInit();
    InitTextureAtlas();
    InitSpriteList();
    CameraMovementSystem.PreLoadInit(this);
    RefreshOccupantSprites(this);
  }

  /// <summary>
  /// Counts the entries RefreshOccupantSprites will write for each occupant: additional sprite
  /// sets, construction sprite sets of buildings, and the main sprite list, each summed through
  /// GetTotalSpriteCount. Sprites is written by index with no bounds check, so this total has to
  /// cover everything RefreshOccupantSprites writes.
  /// </summary>
  unsafe void InitSpriteList()
  {
    int spriteCount = Game.Settings.OccupantSettings.Sum(o =>
    {
      var additional = o.AdditionalSprites?.Sum
        (s => s.SpriteSettings != null ? s.SpriteSettings.Sprites.Sum(x => x.GetTotalSpriteCount()) : 0) ?? 0;

      //iterate over all additional sprites
      //add number of sprites per additional sprite

      return additional;
    });

    int constructionSpriteCount = Game.Settings.OccupantSettings.Sum(o =>
    {
      if (o.Type == OccupantType.Building)
      {
        if (o.Building.ConstructionSettings != null)
        {
          var bSettings = o.Building.ConstructionSettings;
          if (bSettings.Sprites != null)
          {
            return bSettings.Sprites.Sum(s => s.SpriteSettings != null ? s.SpriteSettings.Sprites.Sum(x => x.GetTotalSpriteCount()) : 0);
          }
        }
      }
      return 0;
    });

    int mainSpriteCount = Game.Settings.OccupantSettings.Sum(o =>
    {
      var cur = o.SpriteList?.Sum(s => s.Sprites?.Sum(x => x.GetTotalSpriteCount()) ?? 0) ?? 0;
      return cur;
    });

    spriteCount = mainSpriteCount + spriteCount + constructionSpriteCount;
    // Allocated without clearing; RefreshOccupantSprites fills the entries.
    Sprites = MarshalUtil.Alloc<OccupantSprite>(spriteCount);
  }
  /// <summary>
  /// Runs after the grid and occupants exist. It first validates the occupants, then initializes
  /// the systems, with hasBeenLoaded telling loaded worlds apart from new ones. The console
  /// handlers added here are removed in Destroy.
  /// </summary>
  void PostLoadInit(bool hasBeenLoaded)
  {
    ValidateFieldOccupantsAfterLoad(this);
    JobSystem.Init(this);
    TimeSystem.Init(this);
    WorldMapSystem.Init(this, hasBeenLoaded);
    GlobalEventSystem.Init(this);
    BiomeSystem.Init(this, hasBeenLoaded);
    StatusEffectSystem.Init(this);
    AnimalSystem.Init(this, hasBeenLoaded);
    CameraMovementSystem.Init(this);
    RenderSystem.Init(this);
    DevCommands.Init();
    FieldSystem.Init(this);
    UISystem.Init(this);
    PathfindingSystem.Init(this);
    StateManager.Init(this);
    Productivity.Int(this);

    ResourceSystem.Init(this);
    //=========================

    new GridCircleIterator(this, new GridPosition(), new GridPosition(1, 1), 1, false);
    // Start workers are spawned only for new worlds; a loaded world already has its workers from
    // the save.
    if (!hasBeenLoaded)
      SpawnStartWorkers(this);

    Game.SceneReferences.Console.OnActivate += Console_OnActivate;
    Game.SceneReferences.Console.OnDeactivate += Console_OnDeactivate;
  }

  /// <summary>
  /// When the developer console closes, input returns to the menu action maps if a popup is open,
  /// otherwise to the gameplay map for the current camera mode.
  /// </summary>
  private void Console_OnDeactivate()
  {
    if(PopUpComponent.AnyPopUpOpen())
    {
      UISystem.SetMenuInputActionMaps();
    }
    else
    {
      UISystem.SetSpecificGeneralInputActionMap(CameraMovement.CameraMode);
    }
  }

  /// <summary>
  /// Opening the console disables game input. Update and LateUpdate also skip input processing and
  /// camera movement while the console is active.
  /// </summary>
  private void Console_OnActivate()
  {
    UISystem.DisableInputForDevConsole();
  }

  /// <summary>
  /// Coroutine that generates the map. Each attempt regenerates the ground and then the spawn
  /// template, stopping at the first attempt whose spawn generation reports success, up to four
  /// attempts. If all four fail, the last ground and template are used anyway. Fields are built
  /// before occupants because InitOccupants places occupants only on enabled fields.
  /// </summary>
  public IEnumerator GenerateLevel()
  {
    LevelSettings level = Game.Settings.Level;
    bool success = false;
    Texture2D occupantsTemplate = null;
    Texture2D ground = null;

    for (int safety = 0; !success && safety < 4; safety++)
    {
      yield return Game.SceneReferences.StartCoroutine(level.GroundGen.CreateMap());
      ground = level.GroundGen.Settings.GeneratedGround;
      occupantsTemplate = level.SpawnGen.CreateMap(ground, out success);
    }
    InitFields(ground);

    FieldOccupants = new FieldOccupantArray(10000);

    InitOccupants(occupantsTemplate);
  }

  /// <summary>
  /// Places occupants from the spawn template. Each enabled field whose pixel is not close to black
  /// (colour distance above 0.1) picks the spawn entry with the best matching colour, which is
  /// built complete only if its whole region is free. Earlier placements therefore win over later
  /// overlapping ones, in x-then-y order. The level's fixed start occupants and start resource
  /// stacks are placed afterwards and replace any occupant already at their position.
  /// </summary>
  void InitOccupants(Texture2D occupants)
  {
    var level = Game.Settings.Level;
    for (int i = 0; i < GridWidth; i++)
      for (int j = 0; j < GridHeight; j++)
      {
        if (Field(i, j)->Enabled)
        {
          Color data = occupants.GetPixel(i, j);
          if (ColorUtil.Distance(data, Color.black) > .1f)
          {
            int spawn = Game.Settings.Level.SpawnGen.Settings.Occupants.IndexOfBestMatchingColorItem(f => f.Colour, data);
            if (spawn != -1)
            {
              OccupantSettings s = Game.Settings.Level.SpawnGen.Settings.Occupants[spawn].Settings;

              if (WorldUtil.IsGridRegionFree(this, new GridPosition(i, j), s.Size, s.Region, false))
                WorldUtil.CreateFieldOccupantInstantly(this, s, (i, j), FieldOccupantState.Complete);
            }
          }
        }
      }

    foreach (var occupant in level.StartOccupants)
    {
      if (WorldUtil.GetFieldOccupant(this, occupant.Position, out var o))
        WorldUtil.DeleteOccupantInstantly(this, o);

      WorldUtil.CreateFieldOccupantInstantly(this,
        occupant.Occupant, occupant.Position, FieldOccupantState.Complete);
    }

    foreach (var resource in level.StartResources)
    {
      if (WorldUtil.GetFieldOccupant(this, resource.Position, out var o))
        WorldUtil.DeleteOccupantInstantly(this, o);

      WorldUtil.CreateResourceStack(this, resource.Position, resource.Resource.ResourceID, (int)resource.Amount);
    }
  }

  /// <summary>
  /// Start workers are scattered at random within 2.5 units of the level start position. The last
  /// argument spreads 0 to 1 across the workers: three workers get 0, 0.5 and 1, while a single
  /// worker gets null, which avoids dividing by zero.
  /// </summary>
  public void SpawnStartWorkers(World world)
  {
    LevelSettings level = Game.Settings.Level;
    var worker = level.StartWorker;
    var workerCount = level.StartWorkerCount;
    for (int i = 0; i < workerCount; i++)
    {
      WorldUtil.CreateWorker(this, worker,
        UnityEngine.Random.insideUnitCircle * 2.5f + level.StartPosition.ToVector2, world.BiomeTrack.CurrentBiome,
        workerCount <= 1 ? null : i / ((float)(workerCount - 1)));
    }
  }

  /// <summary>
  /// Builds the grid from the generated ground texture, one pixel per field, so the texture's size
  /// becomes the grid size. A field is enabled when its pixel is not close to white, and blocked
  /// when its GroundBlocked pixel is exactly white. Its type is the field setting with the best
  /// matching texture colour; a field with no match keeps type 0 from the cleared allocation.
  /// </summary>
  void InitFields(Texture2D Ground)
  {
    LevelSettings levelSettings = Game.Settings.Level;
    ResourceSetting[] settings = Game.Settings.Resources;

    GridWidth = Ground.width;
    GridHeight = Ground.height;
    GridCount = GridWidth * GridHeight;

    Fields = MarshalUtil.AllocAndClear<Field>(GridCount);
    FieldTypeWeights = MarshalUtil.AllocAndClear<BaseSimulationFrame>(GridCount * Game.Settings.Fields.Length);

    {
      // f walks Fields in x-outer, y-inner order, which matches the x * GridHeight + y layout.
      var f = Fields;
      for (int i = 0; i < GridWidth; i++)
        for (int j = 0; j < GridHeight; j++)
        {
          Color data = Ground.GetPixel(i, j);
          bool enabled = ColorUtil.Distance(data, Color.white) > .1;
          f->Enabled = enabled;
          bool blocked = levelSettings.GroundBlocked.GetPixel(i, j) == Color.white;
          f->Blocked = blocked;
          f->MovementSpeed = 1;

          if (enabled)
          {
            int fieldID = Game.Settings.Fields.IndexOfBestMatchingColorItem(f => f.TextureColor, data);
            if (fieldID != -1)
            {
              f->Type = (byte)fieldID;
            }
          }

          f++;
        }
    }

    // Animal regions are built after the fields because they read each field's Enabled flag.
    InitAnimalRegions(this);

    int bucketWidth = Mathf.CeilToInt(GridWidth / ((float)BucketSize));
    int bucketHeight = Mathf.CeilToInt(GridHeight / ((float)BucketSize));
    int bucketCount = bucketWidth * bucketHeight;

    GlobalResources = new ResourceBucket[settings.Length];
    ResourceBuckets = new ResourceBucket[settings.Length][];
    ResourceSlots = new ResourceSlot*[settings.Length];
    DiscoveredResources = new Dictionary<short, ResourceDiscovery>();
    for (int i = 0; i < Game.Settings.Resources.Length; i++)
    {
      InitializeBucket(i, bucketCount, bucketWidth, bucketHeight);
      InitializeResourceSlots(i, bucketHeight);
      // In a new world, discovery entries are keyed by the resource setting's ID.
      DiscoveredResources.Add(Game.Settings.Resources[i].ID, new ResourceDiscovery());
    }
  }

  /// <summary>
  /// Allocates the slot array for resource i, with each slot tagged with that resource. It then
  /// stores each slot's position and the index of its 8x8 bucket, (x &gt;&gt; 3) * bucketHeight +
  /// (y &gt;&gt; 3). For example, field (20, 50) with bucketHeight 8 lands in bucket 2 * 8 + 6 =
  /// 22.
  /// </summary>
  void InitializeResourceSlots(int i, int bucketHeight)
  {
    ResourceSlots[i] = MarshalUtil.AllocAndFill<ResourceSlot>(GridCount, new ResourceSlot() { ResourceID = new ResourceID(i) });

    for (int x = 0; x < GridWidth; x++)
    {
      for (int y = 0; y < GridHeight; y++)
      {
        ResourceSlot(new ResourceID(i), x, y)->BucketIndex = (byte)((x >> BucketSizeShift) * bucketHeight + (y >> BucketSizeShift));
        ResourceSlot(new ResourceID(i), x, y)->Position = new GridPosition(x, y);
      }
    }
  }

  /// <summary>
  /// Creates one bucket per 8x8 block of fields, column-major like the slots, with all amounts at
  /// zero. StartCorner is the block's lowest field and Center its midpoint; for example, block (2,
  /// 6) starts at (16, 48) and is centred at (20, 52).
  /// </summary>
  private void InitializeBucket(int i, int bucketCount, int bucketWidth, int bucketHeight)
  {

    ResourceBuckets[i] = new ResourceBucket[bucketCount];
    for (int x = 0; x < bucketWidth; x++)
      for (int y = 0; y < bucketHeight; y++)
      {
        ResourceBuckets[i][x * bucketHeight + y] =
          new ResourceBucket
          {
            StartCorner = new GridPosition(x * BucketSize, y * BucketSize),
            Center = new Vector2((x + .5f) * BucketSize, (y + .5f) * BucketSize),
            FreeResourceAmount = 0,
            FreeStorageAmount = 0,
            FutureResourceAmount = 0
          };
      }
  }

  /// <summary>
  /// Converts the Animal region textures to bool arrays and removes every non terrain field from the array
  /// </summary>
  public static void InitAnimalRegions(World world)
  {
    using var profile = new ProfileBlock("InitAnimalRegions");
    Texture2D[] regions = Game.Settings.Level.SpawnGen.Settings.AnimalRegions;
    world.AnimalRegions = new AnimalRegion[regions.Length];
    for (int i = 0; i < regions.Length; i++)
    {
      Texture2D region = regions[i];
      int width = region.width;
      int height = region.height;
      Color32[] colors = region.GetPixels32();
      var boolArr = new bool[width, height];
      var positions = new List<GridPosition>();
      for (int x = 0; x < width; x++)
        for (int y = 0; y < height; y++)
        {
          // GetPixels32 lists rows from the bottom up, so pixel (x, y) sits at x + y * width. A
          // cell belongs to the region when its red channel is above 127 and the field at the same
          // position is enabled.
          bool b = colors[x + y * width].r > 127 && world.Field(x, y)->Enabled;
          boolArr[x, y] = b;
          if (b)
            positions.Add((x, y));
        }
      world.AnimalRegions[i].Mask = boolArr;
      world.AnimalRegions[i].Positions = positions.ToArray();
    }
  }

  /// <summary>
  /// Packs every texture behind the configured sprite atlases into one Texture2DArray and builds
  /// the lookups that sprite setup uses. Each distinct texture gets a byte layer index in order of
  /// first appearance, and each sprite is stored by name.
  /// </summary>
  public static void InitTextureAtlas()
  {
    SpriteAtlas[] atlases = Game.Settings.TextureAtlases;

    Dictionary<Texture2D, byte> textureToIndex = new();
    Dictionary<string, Sprite> nameToSprite = new();

    int textureWidth = 0;
    int textureHeight = 0;
    byte textureIndex = 0;

    for (int i = 0; i < atlases.Length; i++)
    {
      SpriteAtlas atlas = atlases[i];
      var sprites = new Sprite[atlas.spriteCount];
      atlas.GetSprites(sprites);

      for (int j = 0; j < sprites.Length; j++)
      {
        Texture2D tex = sprites[j].texture;

        if (!textureToIndex.ContainsKey(tex))
        {
          textureWidth = Mathf.Max(textureWidth, tex.width);
          textureHeight = Mathf.Max(textureHeight, tex.height);

          textureToIndex.Add(tex, textureIndex);
          textureIndex++;
        }

        string name = sprites[j].name;
        // GetSprites returns copies whose names end in a seven-character copy suffix; stripping it
        // lets lookups use the sprite's own name. A later sprite with the same name overwrites an
        // earlier one.
        string nameWithoutCopySuffix = name.Substring(0, name.Length - 7);

        nameToSprite[nameWithoutCopySuffix] = sprites[j];
      }
    }

    Texture2D[] textures = new Texture2D[textureIndex];
    foreach (var pair in textureToIndex)
      textures[pair.Value] = pair.Key;

    // Quality picks a mip level and a matching scale: Low uses mip 2 at a quarter of the size,
    // Medium uses mip 1 at half, and High uses mip 0 at full size. For example, with a largest
    // texture of 2048 x 2048, Low gives 512 x 512 layers, which is exactly the size of mip 2.
    int mipOffset = 0;
    float scale = 1;
    switch (GameSettings.Instance.TextureQuality)
    {
      case ETextureQuality.Low:
        mipOffset = 2;
        scale = 0.25f;
        break;
      case ETextureQuality.Medium:
        mipOffset = 1;
        scale = 0.5f;
        break;
      case ETextureQuality.High:
        mipOffset = 0;
        scale = 1;
        break;
    }

    Texture2DArray texArr = new Texture2DArray((int)(textureWidth * scale), (int)(textureHeight * scale), textures.Length, TextureFormat.RGBA32, true);
    texArr.mipMapBias = -0.25f;
    for (int i = 0; i < textures.Length; i++)
    {
      Texture2D tex = textures[i];

      Texture2D cloned = null;
      // Every layer must match the array's size, so a smaller texture is copied into the
      // lower-left corner of a new texture with the largest width and height. The rest of that new
      // texture is not written.
      if (tex.width != textureWidth || tex.height != textureHeight)
      {
        cloned = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, true);

        Color32[] oldPixels = tex.GetPixels32();
        cloned.SetPixels32(0, 0, tex.width, tex.height, oldPixels);
        cloned.Apply();

        tex = cloned;
      }

      Color32[] pixels = tex.GetPixels32(mipOffset);
      texArr.SetPixels32(pixels, i);

      // The temporary copy is destroyed once its pixels are in the array.
      if (cloned != null)
        UnityEngine.Object.Destroy(cloned);
    }

    texArr.wrapMode = TextureWrapMode.Clamp;
    // Apply(true) uploads the layers and recomputes the array's mipmaps from the copied level.
    texArr.Apply(true);

    Game.Settings.ActiveTextureQuality = GameSettings.Instance.TextureQuality;
    Game.Settings.MainAtlasTextures = texArr;
    Game.Settings.TextureToIndex = textureToIndex;
    Game.Settings.NameToSprite = nameToSprite;
  }

  /// <summary>
  /// Merges one placement with one sprite image into a render entry. The condition state is masked
  /// by the condition types the placement uses, the two offsets are added, render option flags
  /// become booleans, and the flat Y offset defaults to 0.01 unless the placement sets its own.
  /// </summary>
  private static OccupantSprite CreateOccupantSprite(SpritePlacement spritePlacement, SpriteData spriteData, byte frameCount, bool lastSprite,
  bool isRoad, bool IsForSelectionOnly)
  {
    var mask = SpriteCondition.CreateConditionTypeMask(spritePlacement.ConditionSetting);
    var state = SpriteCondition.CreateState(spritePlacement.ConditionSetting);
    state.ApplyMask(mask);
    return new OccupantSprite()
    {
      UVRect = spriteData.UVRect,
      Scale = spriteData.Scale,
      Pivot = spriteData.Pivot,
      FlippedPivot = spriteData.FlippedPivot,
      Offset = spritePlacement.Offset + spriteData.Offset,
      Condition = state,
      ConditionMask = mask,
      FrameCount = frameCount,
      IsRoadTileSet = isRoad,
      IsForSelectionOnly = IsForSelectionOnly,
      FramesPerSecond = spritePlacement.FramesPerSecond,
      TextureIndex = spriteData.TextureIndex,
      Flat = (spritePlacement.Options & RenderOptions.Flat) != 0,
      FlatYOffset = spritePlacement.CustomYOffset ? spritePlacement.FlatYOffset : 0.01f,
      IgnoreScale = (spritePlacement.Options & RenderOptions.IgnoreScale) != 0,
      Selectable = (spritePlacement.Options & RenderOptions.Selectable) != 0,
      HoverOutline = (spritePlacement.Options & RenderOptions.Outline) != 0,
      LastSprite = lastSprite,
      UseWorkerShader = spritePlacement.UseWorkerShader
    };
  }

  /// <summary>
  /// Rebuilds the Sprites buffer from the occupant settings, with spriteIndex running on across all
  /// occupants. For each occupant it gathers placements in a fixed order (additional sets, then
  /// construction sets, then the main list), initializes their sprite data, and records the highest
  /// variant index among placements conditioned on variant.
  /// </summary>
  public static void RefreshOccupantSprites(World world)
  {
    int spriteIndex = 0;
    for (int index = 0; index < Game.Settings.OccupantSettings.Length; index++)
    {
      var occupant = Game.Settings.OccupantSettings[index];
      byte maxVariantIndex = 0;
      List<(SpritePlacement, Vector3)> spritePlacements = new();
      if (occupant.AdditionalSprites != null)
        for (int spriteSetIndex = 0; spriteSetIndex < occupant.AdditionalSprites.Length; spriteSetIndex++)
          if (occupant.AdditionalSprites[spriteSetIndex].SpriteSettings != null)
          foreach (var spP in occupant.AdditionalSprites[spriteSetIndex].SpriteSettings.Sprites)
          {
            var sP = spP;
            spritePlacements.Add((sP, occupant.AdditionalSprites[spriteSetIndex].Offset));
            sP.Sprite.Init(occupant.AdditionalSprites[spriteSetIndex].Offset);
            var conditions = sP.ConditionSetting;

            if (conditions.HasCondition(SpriteConditionType.Variant))
              maxVariantIndex = Utilities.MathUtil.Max(maxVariantIndex, sP.ConditionSetting.VariantIndex);
          }

      if (occupant.Building.ConstructionSettings != null && occupant.Building.ConstructionSettings.Sprites != null)
      {
        var construction = occupant.Building.ConstructionSettings;
        for (int spriteSetIndex = 0; spriteSetIndex < construction.Sprites.Length; spriteSetIndex++)
          if (construction.Sprites[spriteSetIndex].SpriteSettings != null)
          foreach (var spP in construction.Sprites[spriteSetIndex].SpriteSettings.Sprites)
          {
            var sP = spP;
            spritePlacements.Add((sP, construction.Sprites[spriteSetIndex].Offset));
            sP.Sprite.Init(construction.Sprites[spriteSetIndex].Offset);
            var conditions = sP.ConditionSetting;

            if (conditions.HasCondition(SpriteConditionType.Variant))
              maxVariantIndex = Utilities.MathUtil.Max(maxVariantIndex, sP.ConditionSetting.VariantIndex);
          }
      }

      if (occupant.SpriteList != null)
      {
        for (int spriteSetIndex = 0; spriteSetIndex < occupant.SpriteList.Length; spriteSetIndex++)
          foreach (var spP in occupant.SpriteList[spriteSetIndex].Sprites)
          {
            var sP = spP;
            spritePlacements.Add((sP, Vector3.zero));
            sP.Sprite.Init(Vector3.zero);
            var conditions = sP.ConditionSetting;

            if (conditions.HasCondition(SpriteConditionType.Variant))
              maxVariantIndex = Utilities.MathUtil.Max(maxVariantIndex, sP.ConditionSetting.VariantIndex);
          }
      }


      // The occupant's entries start at the current spriteIndex. VariantCount is one more than the
      // highest variant index, so variants 0 to 2 give 3, and it is 1 when no placement uses
      // variants.
      occupant.SpriteDataIndex = (ushort)spriteIndex;
      occupant.VariantCount = (byte)(maxVariantIndex + 1);

      {
        for (int i = 0; i < spritePlacements.Count; ++i)
        {
          var (spritePlacement, spriteOffset) = spritePlacements[i];
          // lastSprite marks every entry produced by the occupant's final placement, including all
          // frames of an animation.
          var lastSprite = (i + 1) >= spritePlacements.Count;

          var frames = spritePlacement.CalculateFrameCount();
          // A road tileset yields 47 entries. The last two characters of the sprite name are
          // replaced by 01 to 47, and each name is looked up in NameToSprite, which throws
          // KeyNotFoundException if a name is missing.
          if (spritePlacement.IsRoadTileset)
          {
            string name = spritePlacement.Sprite.Sprite.name;
            string nameWithoutIndex = name.Substring(0, name.Length - 2);

            for (int j = 0; j < 47; j++)
            {
              name = nameWithoutIndex + (j + 1).ToString("00");
              SpriteData newSpriteData = new()
              {
                Sprite = Game.Settings.NameToSprite[name]
              };
              newSpriteData.Init(spriteOffset);
              world.Sprites[spriteIndex++] = CreateOccupantSprite(spritePlacement, newSpriteData, frames, lastSprite, true, spritePlacement.IsForSelectionOnly);
            }
          }
          else
          {
            // A single-frame sprite is used as is. An animation replaces the last character of the
            // name with the frame number; for example, a sprite named Tree3 with 4 frames expands
            // to Tree0 through Tree3.
            if (frames == 1)
            {
              world.Sprites[spriteIndex++] = CreateOccupantSprite(spritePlacement, spritePlacement.Sprite, frames, lastSprite, false, spritePlacement.IsForSelectionOnly);
            }
            else
            {
              string name = spritePlacement.Sprite.Sprite.name;
              string nameWithoutIndex = name.Substring(0, name.Length - 1);

              for (int j = 0; j < frames; j++)
              {
                name = nameWithoutIndex + j.ToString();
                SpriteData newSpriteData = new()
                {
                  Sprite = Game.Settings.NameToSprite[name]
                };
                newSpriteData.Init(spriteOffset);
                world.Sprites[spriteIndex++] = CreateOccupantSprite(spritePlacement, newSpriteData, frames, lastSprite, false, spritePlacement.IsForSelectionOnly);
              }
            }
          }
        }
      }
    }
  }
  #endregion

  #region Update

  /// <summary>
  /// Runs one simulation and render step. Counts are cached first so every system in this frame
  /// reads the same values, and input and dev commands are skipped while the console is open.
  /// Occupants and workers update before CreateAndDeleteFieldOccupants applies queued creations and
  /// deletions, and idle workers get jobs after that; rendering comes near the end and statistics
  /// last.
  /// </summary>
  public void Update()
  {
    LastFreeWorkerCount = WorldUtil.GetIdleFreeWorkerCount(this);
    LastTotalWorkerCount = WorldUtil.GetTotalWorkerCount(this);
    LastUnemployedCount = WorldUtil.GetUnemployedWorkerCount(this);
    LastFoodAmount = ResourceSystem.GetAvailableResourceGroupAmount(this, Game.Settings.UpkeepSettings.FoodResource.ID);

    TimeSystem.UpdateTime(this);
    if (!Game.SceneReferences.Console.IsActive)
    {
      InputSystem.ProcessInput(this);
      DevCommands.Update(this);
    }
    ResourceSystem.Update(this);

    WorldMapSystem.Update(this);
    AudioSystem.Update(this);
    VegetationSystem.Update(this);
    ResearchSystem.Update(this);
    StatusEffectSystem.Update(this);
    AnimalSystem.Update(this);

    FieldOccupantSystem.UpdateFieldOccupants(this);
    WorkerSystem.UpdateLogic(this);
    WorkerSystem.UpdateAnimation(this);
    FieldOccupantSystem.UpdateErrorMessages(this);

    FieldOccupantSystem.CreateAndDeleteFieldOccupants(this);
    JobSystem.CreateJobsForIdleWorkers(this);


    UISystem.Update(this);
    GlobalEventSystem.Update(this);
    BiomeSystem.Update(this);
    FieldSystem.Update(this);
    RenderSystem.Render(this);

    Statistics.Update(this);
  }

  /// <summary>
  /// Composes AnimalZero's world-to-local matrix with the world root's local-to-world matrix and
  /// writes the result back as the root's position, rotation and scale. The root thus takes on the
  /// transform it had in AnimalZero's local space. The camera follows afterwards unless the console
  /// is active.
  /// </summary>
  public void LateUpdate()
  {
    var scene = Game.SceneReferences;
    var worldRoot = scene.WorldRoot;
    Matrix4x4 localToWorldMatrix = scene.AnimalZero.worldToLocalMatrix * worldRoot.localToWorldMatrix;

    worldRoot.position = localToWorldMatrix.GetColumn(3);
    worldRoot.rotation = localToWorldMatrix.rotation;
    worldRoot.localScale = localToWorldMatrix.lossyScale;

    if (!Game.SceneReferences.Console.IsActive)
    {
      CameraMovementSystem.UpdateCameraPosition(this);
    }
  }

  #endregion

  /// <summary>
  /// Set through GameOver, and PreLoadInit resets IsGameOver for both new and loaded worlds. The
  /// end-screen fields are saved; the game-over flag and reason are not.
  /// </summary>
  public bool IsGameOver = false;
  public string GameOverReason;
  public bool GameEndScreenShown = false;
  public bool ShowGameEndScreen = false;
  public double TimeSinceEndScreen = 0;

  public WorldTime Time;
  public Upkeep Upkeep;
  public DifficultySettings Difficulty;
  public DifficultyModeSetting DifficultyMode;
  /// <summary>
  /// AnimalRegions come from InitAnimalRegions for a new world and from Load for a saved one.
  /// </summary>
  public AnimalRegion[] AnimalRegions;
  /// <summary>
  /// One next-spawn time per vegetation setting, saved and loaded by position. Load writes into the
  /// existing array.
  /// </summary>
  public double[] NextVegetationSpawns;

  public void GameOver(string reason)
  {
    IsGameOver = true;
    GameOverReason = reason;
  }

  /// <summary>
  /// Releases what the world owns: particle effects, system resources, every unmanaged buffer, the
  /// occupant array and the atlas texture array, then removes the console handlers. The pointers
  /// are left as they are, so the world must not be used, or destroyed again, afterwards.
  /// </summary>
  public void Destroy()
  {
    OccupantParticleEffects.Clear();
    PathfindingSystem.Release();
    RenderSystem.Destroy();
    WorldMapSystem.Release();
    foreach (var slot in ResourceSlots) Marshal.FreeHGlobal((IntPtr)slot);
    Marshal.FreeHGlobal((IntPtr)Fields);
    Marshal.FreeHGlobal((IntPtr)Sprites);
    Marshal.FreeHGlobal((IntPtr)FieldTypeWeights);
    FieldOccupants.Destroy();

    UnityEngine.Object.Destroy(Game.Settings.MainAtlasTextures);
    Game.SceneReferences.Console.OnActivate -= Console_OnActivate;
    Game.SceneReferences.Console.OnDeactivate -= Console_OnDeactivate;

    Resources.UnloadUnusedAssets();
  }

  /// <summary>
  /// Particle effects per occupant, keyed by the occupant's numeric ID; one occupant can have
  /// several.
  /// </summary>
  public Dictionary<ushort, List<OccupantParticleEffectData>> OccupantParticleEffects = new();

  /// <summary>
  /// Creates and initializes an effect and appends it to the occupant's list, creating the list on
  /// first use.
  /// </summary>
  public void AddOccupantParticleEffect(FieldOccupant occupant, OccupantParticleEffectSetting setting)
  {
    OccupantParticleEffectData newEffect = new();
    newEffect.Init(setting, occupant);

    if (OccupantParticleEffects.ContainsKey(occupant.ID.ID))
      OccupantParticleEffects[occupant.ID.ID].Add(newEffect);
    else
      OccupantParticleEffects.Add(occupant.ID.ID, new() { newEffect });
  }

  /// <summary>
  /// Despawns every effect of the occupant and drops its entry. An occupant without effects is
  /// ignored.
  /// </summary>
  public void RemoveOccupantParticles(FieldOccupantID occupantId)
  {
    if (OccupantParticleEffects.ContainsKey(occupantId.ID))
    {
      var particleEffects = OccupantParticleEffects[occupantId.ID];

      foreach (var particle in particleEffects)
        particle.Despawn();

      OccupantParticleEffects.Remove(occupantId.ID);
    }
  }

  /// <summary>
  /// Expects the occupant to have an entry; without one, the dictionary indexer throws
  /// KeyNotFoundException. Each effect is updated with this world and occupant.
  /// </summary>
  public void UpdateOccupantParticleEffect(World world, FieldOccupant occupant)
  {
    var particleEffects = OccupantParticleEffects[occupant.ID.ID];

    foreach (var particle in particleEffects)
      particle.UpdateEffect(world, occupant);
  }
}
