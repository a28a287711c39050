using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A cell of the world grid. Cell (X, Y) has its center at world position (X, 0, Y).
/// </summary>
[Serializable]
public struct GridPosition : IEquatable<GridPosition>
{
    public short X;
    public short Y;

    public GridPosition(int x, int y)
    {
        X = (short)x;
        Y = (short)y;
    }

    /// <summary>
    /// The cell whose center is nearest to the given grid-space position.
    /// </summary>
    public GridPosition(Vector2 position)
    {
        X = (short)Mathf.RoundToInt(position.x);
        Y = (short)Mathf.RoundToInt(position.y);
    }

    public Vector3 ToWorldPosition => new Vector3(X, 0, Y);

    public Vector2 ToVector2 => new Vector2(X, Y);

    public int SqrDistance => X * X + Y * Y;

    public float Distance => Mathf.Sqrt(SqrDistance);

    public void Deconstruct(out int x, out int y)
    {
        x = X;
        y = Y;
    }

    public static implicit operator GridPosition((int x, int y) position) => new GridPosition(position.x, position.y);

    public static GridPosition operator +(GridPosition a, GridPosition b) => new GridPosition(a.X + b.X, a.Y + b.Y);

    public static GridPosition operator -(GridPosition a, GridPosition b) => new GridPosition(a.X - b.X, a.Y - b.Y);

    public static GridPosition operator +(GridPosition a, int b) => new GridPosition(a.X + b, a.Y + b);

    public static GridPosition operator -(GridPosition a, int b) => new GridPosition(a.X - b, a.Y - b);

    public static bool operator ==(GridPosition a, GridPosition b) => a.X == b.X && a.Y == b.Y;

    public static bool operator !=(GridPosition a, GridPosition b) => !(a == b);

    public bool Equals(GridPosition other) => this == other;

    public override bool Equals(object obj) => obj is GridPosition other && Equals(other);

    public override int GetHashCode() => (X << 16) ^ (ushort)Y;

    public override string ToString() => $"({X}, {Y})";

    public void Save(BinaryWriter writer)
    {
        writer.Write(X);
        writer.Write(Y);
    }

    public void Load(BinaryReader reader)
    {
        X = reader.ReadInt16();
        Y = reader.ReadInt16();
    }

    /// <summary>
    /// Orders two dragged corners into the lower left corner and the size of the rectangle spanned by both (inclusive).
    /// </summary>
    public static (GridPosition start, GridPosition size) CreateStartAndSizeFromStartAndEnd(GridPosition start, GridPosition end)
    {
        var min = new GridPosition(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y));
        var size = new GridPosition(Math.Abs(end.X - start.X) + 1, Math.Abs(end.Y - start.Y) + 1);
        return (min, size);
    }

    public static GridRect CalculateRect(GridPosition start, GridPosition end)
    {
        var (min, size) = CreateStartAndSizeFromStartAndEnd(start, end);
        return new GridRect(min, size);
    }

    /// <summary>
    /// The cells of a road dragged from start to end: first along the longer axis, then along the other one (an L shape).
    /// Cells outside the grid or on disabled fields are left out.
    /// </summary>
    public static List<GridPosition> CalculateRoadPositions(World world, GridPosition start, GridPosition end)
    {
        var positions = new List<GridPosition>();
        int dx = end.X - start.X;
        int dy = end.Y - start.Y;
        int stepX = Math.Sign(dx);
        int stepY = Math.Sign(dy);
        var corner = Math.Abs(dx) >= Math.Abs(dy) ? new GridPosition(end.X, start.Y) : new GridPosition(start.X, end.Y);

        AddLine(world, positions, start, corner, stepX, stepY);
        AddLine(world, positions, corner, end, stepX, stepY);
        return positions;
    }

    private static unsafe void AddLine(World world, List<GridPosition> positions, GridPosition from, GridPosition to, int stepX, int stepY)
    {
        var position = from;
        while (true)
        {
            if (!positions.Contains(position) && world.InBounds(position) && world.Field(position)->Enabled)
            {
                positions.Add(position);
            }

            if (position == to)
            {
                break;
            }

            if (position.X != to.X)
            {
                position.X = (short)(position.X + stepX);
            }
            else
            {
                position.Y = (short)(position.Y + stepY);
            }
        }
    }
}

/// <summary>
/// A rectangle of cells given by its lower left corner and its size.
/// </summary>
[Serializable]
public struct GridRect
{
    public GridPosition Start;
    public GridPosition Size;

    public GridRect(GridPosition start, GridPosition size)
    {
        Start = start;
        Size = size;
    }

    public GridPosition End => new GridPosition(Start.X + Size.X - 1, Start.Y + Size.Y - 1);

    public bool Contains(GridPosition position)
    {
        return position.X >= Start.X && position.X < Start.X + Size.X
            && position.Y >= Start.Y && position.Y < Start.Y + Size.Y;
    }
}
