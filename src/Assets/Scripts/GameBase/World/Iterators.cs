/*
 * Enumerates grid cells and world occupants inside rectangles or circles without allocating, plus
 * World extension methods that build these enumerators. GridRectIterator walks a rectangle row by
 * row and skips cells that are out of bounds or whose field is not Enabled. The occupant iterators
 * wrap a cell iterator, look up the occupant on each cell, filter by OccupantType, and report an
 * occupant spanning several cells only on one chosen cell. Each iterator is a struct whose
 * GetEnumerator returns a copy of itself, so foreach advances that copy and leaves the original
 * untouched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks cells with X changing fastest, from Start up to but excluding Start + Size on each axis.
/// </summary>
public struct GridRectIterator : IEnumerator<GridPosition>, IDisposable
{
	public World World;
	public GridPosition CurrentPosition;
	public GridPosition Start;
	public GridPosition Size;

	public GridPosition Current => CurrentPosition;
	object IEnumerator.Current => Current;

	public GridRectIterator(World world, GridPosition position, GridPosition size)
	{
		World = world;
		CurrentPosition = Start = position;
		// Starts one column left of Start so the first MoveNext increment lands on Start, e.g.
		// Start (3,5) is stored as (2,5) and becomes (3,5).
		CurrentPosition.X--;
		Size = size;
	}

	public GridRectIterator(World world, GridRect rect)
	{
		World = world;
		CurrentPosition = Start = rect.Start;
		CurrentPosition.X--;
		Size = rect.Size;
	}

	/// <summary>
	/// Steps at least once and wraps to Start.X on the next row when X passes the right edge,
	/// ending once Y passes the last row. The loop keeps stepping past skipped cells, so Start
	/// (0,0) with Size (2,2) visits (0,0), (1,0), (0,1), (1,1) minus any disabled ones.
	/// </summary>
	public unsafe bool MoveNext()
	{
		do
		{
			CurrentPosition.X++;
			if (CurrentPosition.X >= Start.X + Size.X)
			{
				CurrentPosition.X = Start.X;
				CurrentPosition.Y++;
				if (CurrentPosition.Y >= Start.Y + Size.Y)
					return false;
			}
		} while (!World.InBounds(CurrentPosition) || !World.Field(CurrentPosition)->Enabled);

		return true;
	}

	public void Reset()
	{
		CurrentPosition = Start;
		CurrentPosition.X--;
	}

	public void Dispose()
	{
	}

	public GridRectIterator GetEnumerator() => this;
}

/// <summary>
/// Yields occupants found in a GridCircleIterator walk, reporting each one only on its footprint
/// cell nearest the circle centre.
/// </summary>
public struct OccupantCircleIterator : IEnumerator<FieldOccupant>, IDisposable
{
	public GridCircleIterator Iterator;
	public OccupantType Type;
	public FieldOccupant CurrentOccupant;

	public FieldOccupant Current => CurrentOccupant;
	object IEnumerator.Current => Current;
	
	public OccupantCircleIterator(World world, GridPosition position, GridPosition doubleOffset, int radius,
		OccupantType type = OccupantType.None)
	{
		Iterator = new GridCircleIterator(world, position, doubleOffset, radius, false);
		Type = type;
		CurrentOccupant = default;
	}

	public bool MoveNext()
	{
		while (Iterator.MoveNext())
		{
			var pos = Iterator.Current;
			// GetFieldOccupant writes straight into CurrentOccupant, and empty cells are skipped.
			if (!Iterator.World.GetFieldOccupant(pos, out CurrentOccupant))
				continue;
			if (Type == OccupantType.None || CurrentOccupant.Type == Type)
			{
				//check if current pos == resource pos
				float dist = float.MaxValue;
				var closest = new GridPosition();
				// Cell centres are compared in doubled units (2x+1, 2y+1) against Center2, so
				// half-cell centres stay integers. For example, cell (3,4) becomes (7,9). Ties
				// keep the first cell in GridRect order, and GridRect itself skips disabled cells.
				foreach (var resPos in Iterator.World.GridRect(CurrentOccupant.Position, CurrentOccupant.Settings.Size))
				{
					var newDist = (new GridPosition(resPos.X * 2 + 1, resPos.Y * 2 + 1) - Iterator.Center2).SqrDistance;
					if (newDist < dist)
					{
						dist = newDist;
						closest = resPos;
					}
				}

				// A multi-cell occupant is reported at most once, when the walk reaches its
				// closest cell. If that cell is never visited, the occupant is not reported.
				if (pos == closest)
					return true;
			}
		}

		return false;
	}

	public void Reset()
	{
		Iterator.Reset();
	}

	public void Dispose()
	{
		Iterator.Dispose();
	}

	public OccupantCircleIterator GetEnumerator() => this;
}

public struct OccupantRectIterator : IEnumerator<FieldOccupant>, IDisposable
{
	public GridRectIterator Iterator;
	public OccupantType Type;
	public FieldOccupant CurrentOccupant;
	/// <summary>
	/// When true, every occupied cell is reported, so an occupant covering several cells appears
	/// once per cell.
	/// </summary>
	public bool IncludeEveryField;

	public FieldOccupant Current => CurrentOccupant;
	object IEnumerator.Current => Current;

	public OccupantRectIterator(World world, GridPosition position, GridPosition size, bool includeEveryField = false,
		OccupantType type = OccupantType.None)
	{
		Iterator = new GridRectIterator(world, position, size);
		Type = type;
		CurrentOccupant = default;
		IncludeEveryField = includeEveryField;
	}

	public bool MoveNext()
	{
		while (Iterator.MoveNext())
		{
			var pos = Iterator.Current;
			if (!Iterator.World.GetFieldOccupant(pos, out CurrentOccupant)) 
				continue;
			if (Type != OccupantType.None && CurrentOccupant.Type != Type) 
				continue;
			// Unless every field is wanted, report each occupant only on its first field inside the rect.
			if (!IncludeEveryField && (Mathf.Max(CurrentOccupant.Position.X, Iterator.Start.X) != pos.X || Mathf.Max(CurrentOccupant.Position.Y, Iterator.Start.Y) != pos.Y))
				continue; 
			// Example of the first-cell rule: occupant origin (2,2) and rect Start (3,1) pass only
			// at (3,2). If that cell is disabled, the occupant is not reported.
			return true;
		}

		return false;
	}

	public void Reset()
	{
		Iterator.Reset();
	}

	public void Dispose()
	{
	}

	public OccupantRectIterator GetEnumerator() => this;
}

/// <summary>
/// Extension methods that build the iterators above. The circle helpers default to radius 100, and
/// the typed variants only set the OccupantType filter.
/// </summary>
public static class WorldIterators
{
	public static GridRectIterator GridRect(this World world, GridPosition position, GridPosition size) =>
		new(world, position, size);

	public static GridRectIterator GridRect(this World world, GridRect rect) => new(world, rect);

	public static OccupantRectIterator OccupantRectCheckEveryField(this World world, GridPosition position,
		GridPosition size) => new(world, position, size, true);

	public static OccupantRectIterator OccupantRect(this World world, GridPosition position, GridPosition size) =>
		new(world, position, size);

	public static OccupantRectIterator BuildingRect(this World world, GridPosition position, GridPosition size) =>
		new(world, position, size, false, OccupantType.Building);

	public static OccupantRectIterator PlantRect(this World world, GridPosition position, GridPosition size) =>
		new(world, position, size, false, OccupantType.Plant);
	
	public static OccupantRectIterator ResourceStackRect(this World world, GridPosition position, GridPosition size) =>
		new(world, position, size, false, OccupantType.ResourceStack);

	public static GridCircleIterator GridCircle(this World world, GridPosition position,
		GridPosition doubleOffset = default, int radius = 100, bool skipFirst = false) =>
		new(world, position, doubleOffset, radius, skipFirst);

	public static OccupantCircleIterator OccupantCircle(this World world, GridPosition position,
		GridPosition doubleOffset = default, int radius = 100) =>
		new(world, position, doubleOffset, radius);

	public static OccupantCircleIterator BuildingCircle(this World world, GridPosition position,
		GridPosition doubleOffset = default, int radius = 100) =>
		new(world, position, doubleOffset, radius, OccupantType.Building);

	public static OccupantCircleIterator PlantCircle(this World world, GridPosition position,
		GridPosition doubleOffset = default, int radius = 100) =>
		new(world, position, doubleOffset, radius, OccupantType.Plant);

	/// <summary>
	/// Passes null instead of a predicate, unlike the two methods below, which match on Type.
	/// </summary>
	public static EntityArrayIterator AllOccupants(this World world) =>
		world.FieldOccupants.GetIterator(null);

	public static EntityArrayIterator AllBuildings(this World world) =>
		world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Building);

	public static EntityArrayIterator AllPlants(this World world) =>
		world.FieldOccupants.GetIterator(o => o.Type == OccupantType.Plant);
}
