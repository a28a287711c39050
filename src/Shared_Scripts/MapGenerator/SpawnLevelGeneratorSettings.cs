/*
 * Holds the textures and per-occupant spawn rules for a playable level. ValidateSpawnable first
 * runs per-entry checks, reporting the first failing rule through error. It then checks the total
 * area that forced minimum spawns need. Each Spawnable stores its ranges as Vector2 pairs, which
 * the validation treats as a minimum in x and a maximum in y.
 */
using System;

using UnityEngine;
[CreateAssetMenu(fileName = "Loadlevel", menuName = "Settings/PlayableLevel")]
public class SpawnLevelGeneratorSettings : ScriptableObject
{
	#region INSPECTOR_VARIBALES

	public Texture2D GroundBlocked;

	public GroundLevelGeneratorSettings Settings;

	[Utilities.EnumArray(typeof(AnimalRegionType))]
    public Texture2D[] AnimalRegions;
	
	[Tooltip("Set the number of tries for standart occupants")]
	public int safetyLowPrioSpawn;

	[Tooltip("Set the number of tries for priority occupants")]
	public int safetyPrioSpawn;

	[Tooltip("From this startpoint to the endpoint there will not spawn any occupants at the start of the game")]
	public GridPosition StartAreaUpperLeftCorner;

	[Tooltip("From this startpoint to the endpoint there will not spawn any occupants at the start of the game")]
	public GridPosition StartAreaBottomRightCorner;

	public Spawnable[] Occupants;

	public Texture2D Ground;

	public Texture2D OccupantMap;

	#endregion INSPECTOR_VARIABLES






	#region UNITY_CALLS_AND_EVENTS

	private void Generate()
    {
		



    }





	#region DATA_VALIDATION

	/// <summary>
	/// Returns true for an empty array. Entries are checked in order and the first failure ends the
	/// call; error is written only on failure.
	/// </summary>
	public bool ValidateSpawnable(Spawnable[] occupants, ref string error)
    {
		//check if the objects are saved at all
		foreach(var occupant in occupants)
        {
			var occupantSettiongs = occupant;
			if (occupantSettiongs.Settings == null)
            {
				error = "You need to choose an Object to spawn";
				return false; 
            }

			// NumOfspawns is a min (x) / max (y) pair, and equal values pass.
			if (occupantSettiongs.NumOfspawns.x > occupantSettiongs.NumOfspawns.y)
            {
				error = "The minimum spawn needs to be lower than the maximum spawn";
				return false;
            }

			//Space where no other object can spawn (space for a building to be placed
			if (occupantSettiongs.BuildingSpace.x < 0 || occupantSettiongs.BuildingSpace.y < 0)
            {
				error = "Building Space cannot be negative";
				return false;
            }
			// Each BuildingSpace component must lie within 0 to 10 inclusive.
			if(occupantSettiongs.BuildingSpace.x > 10 || occupantSettiongs.BuildingSpace.y > 10)
            {
				error = "Building Space is too big";
				return false;
            }
			if (occupantSettiongs.ClusterArea.x > occupantSettiongs.ClusterArea.y)
            {
				error = "The minimum spawn distance needs to be lower than the maximum spawn distance";
				return false;
            }
			//if the object size is bigger than the minimum distance we have to check if we spawn only 1 object
			if (occupantSettiongs.ClusterSize.y - occupantSettiongs.ClusterSize.x > 0)
			{
				// This check is only reached when ClusterSize.y exceeds ClusterSize.x. For an
				// occupant of Size 2x3 with ClusterSize (1,4), a ClusterArea.x of 1.5 fails
				// because 1.5 < min(2,3)=2, while 2 passes. The ClusterSize order check comes
				// after this one.
				if (occupantSettiongs.ClusterArea.x < Mathf.Min(occupantSettiongs.Settings.Size.X, occupantSettiongs.Settings.Size.Y) && (occupantSettiongs.ClusterSize.y > 1))
                {
					error = "The minimum distance needs to be at least the size of the Object to spawn";
					return false;
                }
			}
			if (occupantSettiongs.ClusterSize.x > occupantSettiongs.ClusterSize.y)
            {
				error = "The minimum cluster size needs to be lower than the maximum cluster size";
				return false;
            }
			// SpawnOnEverything and a non-empty SpawnOn exclude each other, so exactly one of them
			// must hold.
			if (occupantSettiongs.SpawnOnEverything && (occupantSettiongs.SpawnOn.Length != 0))
            {
				error = "The s\"Spawn on\" should be empty if you allow spawning on all Ground Types";
				return false;
            }
			if (!occupantSettiongs.SpawnOnEverything && occupantSettiongs.SpawnOn.Length == 0)
            {
				error = "The \"Spawn on\" list needs at least one entry";
				return false;
            }

			//avoid colours too close to black
			if (Utilities.ColorUtil.Distance(occupantSettiongs.Colour, Color.black) < 0.1f )
            {
                error = "You have a colour that is too close to black";
				return false;
            }
			// The inner loop also meets the current entry, but entries sharing the same Settings
			// are skipped. Only different objects must differ by a colour distance of at least
			// 0.05.
			foreach (var item in occupants)
			{
				if (Utilities.ColorUtil.Distance(occupantSettiongs.Colour, item.Colour) < 0.05 && occupantSettiongs.Settings != item.Settings)
				{
					error = "You have two different Object with the same Colour";
					return false;
				}
			}
		}
		// This runs only after every entry passed the checks above, so Settings is non-null here.
		// Each entry adds ForcedMinimumSpawn times its footprint, rounded; ForcedMinimumSpawn 10
		// on a 3x3 occupant adds 90. The total may be at most 5500.
		int spaceNeeded = 0;
		foreach (var occupant in occupants)
        {
			spaceNeeded += Mathf.RoundToInt(occupant.ForcedMinimumSpawn * (occupant.Settings.Size.X * occupant.Settings.Size.Y));
		}
		if (spaceNeeded > 55*100)
        {
			error = "There is not enough space to spawn all of your objects, You have at least" + spaceNeeded + "/" + 55*100 + "fields occupied";
			return false;
		}
			

		return true;
    }
	
	#endregion DATA_VALIDATION





	#endregion UNITY_CALLS_AND_EVENTS



	[Serializable]
	public struct Spawnable
	{

		#region INSPECTOR VARIABLES

		[Space]

		public OccupantSettings Settings;

		[Tooltip("Leaves space around the object in every major direction to place a building")] 
		public Vector2Int BuildingSpace;


		[Tooltip("Forces the algorithm to spawn this object (This may delete other objects), if the minimum amount is not reached, another map is created")]
		public bool PrioritySpawn;
		[Tooltip("Forces the algorithm to spawn at least this number of objects")]
		public int ForcedMinimumSpawn;


		/// <summary>
		/// Validated as min (x) / max (y) pairs: the spawn count, the cluster size, and for
		/// ClusterArea the minimum and maximum spawn distance.
		/// </summary>
		public Vector2 NumOfspawns;
		public Vector2 ClusterSize;

		[Tooltip("define the area in which the occupants get spawned, you define the x and y radius around the middle point")]
		public Vector2 ClusterArea;


		public Color Colour;

		[Space]
		public bool SpawnOnEverything;
		public FieldSettings[] SpawnOn;

		public AnimalRegionType SpawnRegions;
		#endregion INSPECTOR_VARIABLES
		#region UNITY_CALLS_AND_EVENTS
		/// <summary>
		/// The field and the parameter share the name SpawnOnEverything, so this. is needed to
		/// assign the field. clusterDistance is stored in ClusterArea.
		/// </summary>
		public Spawnable(OccupantSettings settings, Vector2Int buildingSpace, bool prioritySpawn, int minimumSpawn, 
			Vector2 spawn, Vector2 clusterSize, Vector2 clusterDistance, Color colour, bool spawnOnAllGroundTypes, 
			bool spawnOnAllAreas, FieldSettings[] allowedGrounds, bool SpawnOnEverything, AnimalRegionType regions)
		{
			Settings = settings;
			this.BuildingSpace = buildingSpace;
			this.PrioritySpawn = prioritySpawn;
			this.ForcedMinimumSpawn = minimumSpawn;
			this.NumOfspawns = spawn;
			this.ClusterArea = clusterDistance;
			this.ClusterSize = clusterSize;
			this.Colour = colour;
			this.SpawnOn = allowedGrounds;

			this.SpawnRegions = regions;
			this.SpawnOnEverything = SpawnOnEverything;
		}

		/// <summary>
		/// A flags enum with power-of-two values, so regions combine into one mask. It has no zero
		/// member naming an empty mask.
		/// </summary>
		[Flags]
		public enum AnimalRegionType
		{
			FullAnimal = 1,
			Head = 2,
			Tail = 4,
			Sides = 8,
			Spine = 16,
			Heart = 32,
			Stomach = 64,
			Gallbladder = 128,
		}

		#endregion UNITY_CALLS_AND_EVENTS

	}
}
