using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Walks the enabled cells within a radius around a center, nearest first.
/// The center is given in doubled coordinates: 2 * position + doubleOffset, so passing an occupant's
/// position and size centers the circle on the middle of that occupant.
/// </summary>
public unsafe struct GridCircleIterator : IEnumerator<GridPosition>, IDisposable
{
    // Per parity of the doubled center (x odd, y odd): cell offsets in doubled units, sorted by distance.
    private static readonly int[][] _offsets = new int[4][];
    private static readonly int[] _tableRadius = new int[4];
    private static readonly object _lock = new object();

    public World World;
    public GridPosition Center2;
    public int Radius;
    public bool SkipFirst;

    private int[] _table;
    private int _index;
    private bool _first;
    private GridPosition _current;

    public GridPosition Current => _current;
    object IEnumerator.Current => Current;

    public GridCircleIterator(World world, GridPosition position, GridPosition doubleOffset, int radius, bool skipFirst)
    {
        World = world;
        Center2 = new GridPosition(position.X * 2 + doubleOffset.X, position.Y * 2 + doubleOffset.Y);
        Radius = Math.Max(0, radius);
        SkipFirst = skipFirst;
        _table = GetTable(Center2.X & 1, Center2.Y & 1, Radius);
        _index = -1;
        _first = true;
        _current = default;
    }

    private static int[] GetTable(int parityX, int parityY, int radius)
    {
        int key = parityX * 2 + parityY;
        lock (_lock)
        {
            if (_offsets[key] != null && _tableRadius[key] >= radius)
            {
                return _offsets[key];
            }

            int tableRadius = Math.Max(radius, 32);
            // A cell center in doubled coordinates is odd; the offset to the center therefore has parity (1 - centerParity).
            int offX = 1 - parityX;
            int offY = 1 - parityY;
            int limit = 2 * tableRadius + 1;
            var list = new List<(int dx, int dy, int dist)>();
            for (int dx = -limit; dx <= limit; dx++)
            {
                if (((dx - offX) & 1) != 0) continue;
                for (int dy = -limit; dy <= limit; dy++)
                {
                    if (((dy - offY) & 1) != 0) continue;
                    int dist = dx * dx + dy * dy;
                    if (dist <= 4 * tableRadius * tableRadius)
                        list.Add((dx, dy, dist));
                }
            }

            list.Sort((a, b) => a.dist != b.dist ? a.dist.CompareTo(b.dist)
                : a.dy != b.dy ? a.dy.CompareTo(b.dy) : a.dx.CompareTo(b.dx));

            var table = new int[list.Count * 3];
            for (int i = 0; i < list.Count; i++)
            {
                table[i * 3] = list[i].dx;
                table[i * 3 + 1] = list[i].dy;
                table[i * 3 + 2] = list[i].dist;
            }

            _offsets[key] = table;
            _tableRadius[key] = tableRadius;
            return table;
        }
    }

    public bool MoveNext()
    {
        int maxDist = 4 * Radius * Radius;
        while (true)
        {
            _index++;
            int i = _index * 3;
            if (i >= _table.Length || _table[i + 2] > maxDist)
            {
                return false;
            }

            // cell center (2c + 1) = center2 + offset
            var position = new GridPosition((Center2.X + _table[i] - 1) >> 1, (Center2.Y + _table[i + 1] - 1) >> 1);
            if (!World.InBounds(position) || !World.Field(position)->Enabled)
            {
                continue;
            }

            if (_first && SkipFirst)
            {
                _first = false;
                continue;
            }

            _first = false;
            _current = position;
            return true;
        }
    }

    public void Reset()
    {
        _index = -1;
        _first = true;
        _current = default;
    }

    public void Dispose()
    {
    }

    public GridCircleIterator GetEnumerator() => this;
}
