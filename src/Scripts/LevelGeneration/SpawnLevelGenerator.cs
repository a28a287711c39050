using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class SpawnLevelGenerator : ScriptableObject
{

	#region Structs

	public struct Spawned
	{

		public OccupantSettings OccupantSettings;
		public int X;
		public int Y;

		public Spawned(OccupantSettings occupantSettings, int x, int y)
		{
			OccupantSettings = occupantSettings;
			X = x;
			Y = y;
		}

	}

	#endregion Structs

	public SpawnLevelGeneratorSettings Settings;

	public Texture2D CreateMap(Texture2D ground, out bool validMap)
	{
		validMap = true;
		Settings.OccupantMap = new Texture2D(Settings.GroundBlocked.width, Settings.GroundBlocked.height);
		Settings.OccupantMap.SetPixels32(Settings.GroundBlocked.GetPixels32());
		Settings.OccupantMap.Apply(false);

		//Respect the Start Corners in which we dont place anything!
		for (int y = Settings.StartAreaUpperLeftCorner.Y; y < Settings.StartAreaBottomRightCorner.Y; y++)
		{
			for (int x = Settings.StartAreaUpperLeftCorner.X; x < Settings.StartAreaBottomRightCorner.X; x++)
			{
				Settings.OccupantMap.SetPixel(x, y, Color.white);
			}
		}

		foreach (SpawnLevelGeneratorSettings.Spawnable rspawn in Settings.Occupants)
		{
			SpawnLevelGeneratorSettings.Spawnable spawn = rspawn;


			int nb_spawn = Random.Range((int)spawn.NumOfspawns.x, (int)spawn.NumOfspawns.y + 1);
			int forced_spawn_amount = spawn.ForcedMinimumSpawn;
			int random_iteration = 0;

			while (nb_spawn > 0 || forced_spawn_amount > 0)
			{
				int[] random_coords = GetRandomSeedPosition();
				if (IsEligibleSpawnField(spawn, random_coords, ground))
				{
					int spawned;
					if (SpawnCluster(spawn, random_coords, spawn.Colour, ground, out spawned))
					{
						nb_spawn--;
						forced_spawn_amount -= spawned;
					}
				}
				random_iteration++;

				if (random_iteration >= Settings.safetyLowPrioSpawn)
				{
#if UNITY_EDITOR
					Debug.LogWarning("Our map seems to be filled !!!\t" + spawn.Settings.Size + ((nb_spawn > 0) ? " num of spawn left!\t = " + nb_spawn : "") + ((forced_spawn_amount > 0) ? "forced spawn amount: " + forced_spawn_amount + " but reached " + random_iteration + " of " + Settings.safetyLowPrioSpawn + " max iterations" : ""));
#endif
					if (!(spawn.PrioritySpawn && random_iteration <= Settings.safetyPrioSpawn) && !(forced_spawn_amount > 0 && random_iteration <= Settings.safetyPrioSpawn))
					{
						if (forced_spawn_amount > 0 && spawn.PrioritySpawn)
						{
#if UNITY_EDITOR
							Debug.LogError("Invalid Map!");
#endif
							validMap = false;
						}
						break;
					}
				}
			}


		}

		//Insert generated Map!
		for (int y = 0; y < Settings.OccupantMap.height; y++)
		{
			for (int x = 0; x < Settings.OccupantMap.width; x++)
			{
				if (Settings.OccupantMap.GetPixel(x, y) == Color.white) //Paint all remaining fields black
				{
					Settings.OccupantMap.SetPixel(x, y, Color.black);
				}
			}
		}

		Settings.OccupantMap.Apply();
		return Settings.OccupantMap;
	}

	/// <summary>
	/// Picks a random position within the size of the ground map
	/// </summary>
	/// <returns></returns>
	private int[] GetRandomSeedPosition()
	{
		int rand_x = Mathf.RoundToInt(Random.Range(0, Settings.GroundBlocked.width));
		int rand_y = Mathf.RoundToInt(Random.Range(0, Settings.GroundBlocked.height));

		return new int[] { rand_x, rand_y };
	}

	private bool IsEligibleSpawnField(SpawnLevelGeneratorSettings.Spawnable spawn, int[] coords, Texture2D ground)
	{
		bool Proceed_Ground = false;
		bool Proceed_Area = false;
		bool Prio_spawn = false;
		Color mapColor = Settings.OccupantMap.GetPixel(coords[0], coords[1]);

		if (Has(spawn.SpawnRegions, SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.FullAnimal) && spawn.SpawnOnEverything && mapColor != Color.white)
		{
			Proceed_Ground = true;
			Proceed_Area = true;
		}
		else if (Has(spawn.SpawnRegions, SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.FullAnimal) && mapColor != Color.white)
		{
			Proceed_Area = true;
		}
		else if (spawn.SpawnOnEverything && mapColor != Color.white)
		{
			Proceed_Ground = true;
		}

		if (!Has(spawn.SpawnRegions, SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.FullAnimal))
		{
			//Is it in the area we wanted to spawn?
			for (int i = 0; i < Settings.AnimalRegions.Length; i++) //Check all of the regions...
			{
				string rname = Settings.AnimalRegions[i].name.TrimStart('R', 'e', 'g', 'i', 'o', 'n', '_');
				SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType type = GetAnimalRegion(rname);

				if (Has(spawn.SpawnRegions, type))
				{
					Color c = Settings.AnimalRegions[i].GetPixel(coords[0], coords[1]);
					if (c == Color.white && mapColor != Color.white)
					{
						Proceed_Area = true;
					}
				}
			}
		}

		if (!spawn.SpawnOnEverything)
		{
			foreach (FieldSettings fs in spawn.SpawnOn)
			{
				Color pixelColor = ground.GetPixel(coords[0], coords[1]);
				if (Utilities.ColorUtil.Distance(pixelColor, fs.TextureColor) < 0.1 && mapColor != Color.white)
				{
					Proceed_Ground = true;
				}
			}
		}

		if (mapColor == Color.black || (spawn.PrioritySpawn && Utilities.ColorUtil.Distance(mapColor, spawn.Colour) > .5f))
		{
			Prio_spawn = true;
		}

		return Proceed_Area && Proceed_Ground && Prio_spawn;
	}

	private bool SpawnCluster(SpawnLevelGeneratorSettings.Spawnable s, int[] coords, Color colour, Texture2D ground, out int spawned)
	{
		spawned = 0;

		int x = coords[0];
		int y = coords[1];

		//Spaeing the individual Units in a "Cluster"
		float numCluster = Random.Range(s.ClusterSize.x, s.ClusterSize.y);

		for (int i = 0; i < numCluster; i++)
		{
			//Get individual Offset:
			int offX = 0;
			int offY = 0;

			while (Mathf.Abs(offX) < s.ClusterArea.x)
			{
				offX = Mathf.RoundToInt(Random.Range(-s.ClusterArea.y, s.ClusterArea.y));
			}
			while (Mathf.Abs(offY) < s.ClusterArea.x)
			{
				offY = Mathf.RoundToInt(Random.Range(-s.ClusterArea.y, s.ClusterArea.y));
			}
			if (SpawnObject(s, new int[] { x + offX, y + offY }, s.Colour, ground))
			{
				spawned++;
			}
		}

		if (spawned == 0)
		{
			return false;
		}
		return true;
	}

	private bool SpawnObject(SpawnLevelGeneratorSettings.Spawnable s, int[] coords, Color colour, Texture2D ground)
	{
		bool collides = false;
		//Verification of his surroundings
		GridPosition size = s.Settings.Size;
		int coordX = coords[0];
		int coordY = coords[1];

		int building_space = s.BuildingSpace.x;
		int building_space_y = s.BuildingSpace.y;

		for (int y = coordY - building_space_y; y < coordY + size.Y + building_space_y; y++)
		{
			for (int x = coordX - building_space; x < coordX + size.X + building_space; x++)
			{
				if (!IsEligibleSpawnField(s, new int[] { x, y }, ground))
				{
					collides = true;
				}
			}
		}

		if (building_space > 0 && building_space_y > 0 && !ValidBuildingSpace(coordX, coordY, building_space, building_space_y, size))
		{
			return false;
		}



		if (collides)
		{
			return false;
		}

		for (int y = coordY; y < coordY + size.Y; y++)
		{
			for (int x = coordX; x < coordX + size.X; x++)
			{
				Settings.OccupantMap.SetPixel(x, y, colour);
				Settings.OccupantMap.Apply(false);
			}
		}
		return true;
	}

	private void PaintBuildingSpace(int x, int y, int marginX, int marginY, GridPosition size, Color colour)
	{
		//top
		for (int i = y - marginY; i < y; i++)
		{
			for (int j = x; j < x + marginX; j++)
			{
				Settings.OccupantMap.SetPixel(j, i, colour);
			}
		}

		//Right
		for (int i = y; i < y + marginY; i++)
		{
			for (int j = x + size.X; j < x + size.X + marginX; j++)
			{
				Settings.OccupantMap.SetPixel(j, i, colour);
			}
		}

		//bottom
		for (int i = (y + size.Y); i < (y + size.Y) + marginY; i++)
		{
			for (int j = x; j < x + marginX; j++)
			{
				Settings.OccupantMap.SetPixel(j, i, colour);
			}
		}

		//Left
		for (int i = y; i < y + marginY; i++)
		{
			for (int j = x - marginX; j < x; j++)
			{
				Settings.OccupantMap.SetPixel(j, i, colour);
			}
		}

		Settings.OccupantMap.Apply(false);
	}

	private bool ValidBuildingSpace(int x, int y, int marginX, int marginY, GridPosition size)
	{
		bool validmargin = true;

		int margin_x = marginX;
		int size_x = size.X;

		//top
		for (int i = y - marginY; i < y; i++)
		{
			for (int j = x; j < x + margin_x; j++)
			{
				Color c = Settings.GroundBlocked.GetPixel(j, i);
				Color o = Settings.OccupantMap.GetPixel(j, i);

				if (c == Color.white) //There is something blocked in the margin!
				{
					return false;
				}

				if (o != Color.black)
				{
					return false;
				}
			}
		}

		//Right
		for (int i = y; i < y + marginY; i++)
		{
			for (int j = x + size_x; j < (x + size_x) + margin_x; j++)
			{
				Color c = Settings.GroundBlocked.GetPixel(j, i);
				Color o = Settings.OccupantMap.GetPixel(j, i);
				if (c == Color.white) //There is something blocked in the margin!
				{
					return false;
				}

				if (o != Color.black)
				{
					return false;
				}
			}
		}

		//bottom
		for (int i = (y + size.Y); i < (y + size.Y) + marginY; i++)
		{
			for (int j = x; j < x + margin_x; j++)
			{
				Color c = Settings.GroundBlocked.GetPixel(j, i);
				Color o = Settings.OccupantMap.GetPixel(j, i);

				if (c == Color.white) //There is something blocked in the margin!
				{
					return false;
				}

				if (o != Color.black)
				{
					return false;
				}
			}
		}

		//Left
		for (int i = y; i < y + marginY; i++)
		{
			for (int j = x - margin_x; j < x; j++)
			{
				Color c = Settings.GroundBlocked.GetPixel(j, i);
				Color o = Settings.OccupantMap.GetPixel(j, i);

				if (c == Color.white) //There is something blocked in the margin!
				{
					return false;
				}

				if (o != Color.black)
				{
					return false;
				}
			}
		}

		return validmargin;
	}

	#region AnimalRegions

	public static Boolean Has(SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType target, SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType comparison)
	{
		return (target & comparison) == comparison;
	}

	public SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType GetAnimalRegion(string s)
	{
		if (s == "Head")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Head;
		}
		if (s == "Gallbladder")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Gallbladder;
		}
		if (s == "Heart")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Heart;
		}
		if (s == "Sides")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Sides;
		}
		if (s == "Spine")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Spine;
		}
		if (s == "Stomach")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Stomach;
		}
		if (s == "Tail")
		{
			return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.Tail;
		}

		return SpawnLevelGeneratorSettings.Spawnable.AnimalRegionType.FullAnimal;
	}

	#endregion AnimalRegions

}
