using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// All occupants of the world, packed densely in unmanaged hot and cold arrays (Count entries, in no particular order),
/// with a table from FieldOccupantID to index. IDs can be reserved before their occupant exists (the grid already points
/// at them); deleting moves the last occupant into the freed index. The capacity is fixed so that handles stay valid.
/// </summary>
public unsafe class FieldOccupantArray
{
    private const int Free = -1;
    private const int Reserved = -2;

    public FieldOccupant_Hot* Hot;
    public FieldOccupant_Cold* Cold;
    public int Count;
    public readonly int Capacity;

    // index by ID (ID 0 is FieldOccupantID.None and never used)
    private readonly int[] _indexOfId;
    // stack of IDs that may be free (entries are checked when popped)
    private readonly Stack<ushort> _freeIds = new Stack<ushort>();

    public FieldOccupantArray(int capacity)
    {
        Capacity = Math.Clamp(capacity, 1, ushort.MaxValue - 1);
        Hot = (FieldOccupant_Hot*)Marshal.AllocHGlobal(sizeof(FieldOccupant_Hot) * Capacity);
        Cold = (FieldOccupant_Cold*)Marshal.AllocHGlobal(sizeof(FieldOccupant_Cold) * Capacity);
        _indexOfId = new int[Capacity + 1];
        Array.Fill(_indexOfId, Free);
        RebuildFreeIds();
    }

    private void RebuildFreeIds()
    {
        _freeIds.Clear();
        for (int id = Capacity; id >= 1; id--)
            if (_indexOfId[id] == Free)
                _freeIds.Push((ushort)id);
    }

    public FieldOccupant GetByIndex(int index) => new FieldOccupant(&Hot[index], &Cold[index]);

    public bool TryGet(FieldOccupantID id, out FieldOccupant occupant)
    {
        if (id.ID > 0 && id.ID <= Capacity)
        {
            int index = _indexOfId[id.ID];
            if (index >= 0)
            {
                occupant = GetByIndex(index);
                return true;
            }
        }

        occupant = default;
        return false;
    }

    public bool IsReserved(FieldOccupantID id) => id.ID > 0 && id.ID <= Capacity && _indexOfId[id.ID] == Reserved;

    public FieldOccupantID ReserveEntityID()
    {
        while (_freeIds.Count > 0)
        {
            ushort id = _freeIds.Pop();
            if (_indexOfId[id] == Free)
            {
                _indexOfId[id] = Reserved;
                return new FieldOccupantID(id);
            }
        }

        throw new InvalidOperationException("No free field occupant ID left (capacity " + Capacity + ")");
    }

    /// <summary>
    /// Gives back a reserved ID whose occupant was never created.
    /// </summary>
    public void FreeEntityID(FieldOccupantID id)
    {
        if (IsReserved(id))
        {
            _indexOfId[id.ID] = Free;
            _freeIds.Push(id.ID);
        }
    }

    /// <summary>
    /// Creates the zeroed entry of an occupant under a reserved (or free) ID; None reserves a new one.
    /// </summary>
    public FieldOccupant CreateEntity(FieldOccupantID id)
    {
        if (id.ID == 0)
            id = ReserveEntityID();
        if (id.ID > Capacity || _indexOfId[id.ID] >= 0)
            throw new InvalidOperationException("Field occupant ID " + id.ID + " is already in use");
        if (Count >= Capacity)
            throw new InvalidOperationException("Too many field occupants (capacity " + Capacity + ")");

        int index = Count++;
        _indexOfId[id.ID] = index;
        Hot[index] = default;
        Cold[index] = default;
        Hot[index].ID = id;
        return GetByIndex(index);
    }

    public void DeleteEntity(FieldOccupantID id)
    {
        if (id.ID == 0 || id.ID > Capacity)
            return;

        int index = _indexOfId[id.ID];
        if (index < 0)
        {
            FreeEntityID(id);
            return;
        }

        int last = Count - 1;
        if (index != last)
        {
            Hot[index] = Hot[last];
            Cold[index] = Cold[last];
            _indexOfId[Hot[index].ID.ID] = index;
        }

        Count--;
        _indexOfId[id.ID] = Free;
        _freeIds.Push(id.ID);
    }

    public EntityArrayIterator<FieldOccupant_Hot> GetIterator(Func<FieldOccupant_Hot, bool> filter)
    {
        return new EntityArrayIterator<FieldOccupant_Hot>(this, filter);
    }

    public void Destroy()
    {
        Marshal.FreeHGlobal((IntPtr)Hot);
        Marshal.FreeHGlobal((IntPtr)Cold);
        Hot = null;
        Cold = null;
        Count = 0;
    }

    #region Save / Load

    public void Save(BinaryWriter writer)
    {
        World.AddMarker(writer);
        writer.Write(Capacity);
        writer.Write(Count);
        writer.Write(sizeof(FieldOccupant_Hot));
        writer.Write(sizeof(FieldOccupant_Cold));
        writer.Write(new ReadOnlySpan<byte>(Hot, Count * sizeof(FieldOccupant_Hot)));
        writer.Write(new ReadOnlySpan<byte>(Cold, Count * sizeof(FieldOccupant_Cold)));

        int reservedCount = 0;
        for (int id = 1; id <= Capacity; id++)
            if (_indexOfId[id] == Reserved)
                reservedCount++;
        writer.Write(reservedCount);
        for (int id = 1; id <= Capacity; id++)
            if (_indexOfId[id] == Reserved)
                writer.Write((ushort)id);
    }

    public static FieldOccupantArray Load(BinaryReader reader, uint version, SettingsIndexLookup indices)
    {
        World.AssertMarker(reader);
        int capacity = reader.ReadInt32();
        int count = reader.ReadInt32();
        int hotSize = reader.ReadInt32();
        int coldSize = reader.ReadInt32();
        if (hotSize != sizeof(FieldOccupant_Hot) || coldSize != sizeof(FieldOccupant_Cold) || count < 0 || count > capacity)
            throw new InvalidDataException("Field occupant data of this save does not match this version");

        var array = new FieldOccupantArray(capacity);
        var hot = reader.ReadBytes(count * hotSize);
        var cold = reader.ReadBytes(count * coldSize);
        if (hot.Length != count * hotSize || cold.Length != count * coldSize)
            throw new EndOfStreamException();
        Marshal.Copy(hot, 0, (IntPtr)array.Hot, hot.Length);
        Marshal.Copy(cold, 0, (IntPtr)array.Cold, cold.Length);
        array.Count = count;

        for (int i = 0; i < count; i++)
            array._indexOfId[array.Hot[i].ID.ID] = i;

        int reservedCount = reader.ReadInt32();
        for (int i = 0; i < reservedCount; i++)
            array._indexOfId[reader.ReadUInt16()] = Reserved;
        array.RebuildFreeIds();

        // Settings may have been reordered or removed since the save: map the stored indices, drop what no longer exists.
        for (int i = array.Count - 1; i >= 0; i--)
        {
            var hotEntry = &array.Hot[i];
            short settingsIndex = indices.OccupantSettings.GetNewIndex(hotEntry->SettingsId);
            short resourceIndex = indices.Resources.GetNewIndex(array.Cold[i].StackedResource.ID);
            if (settingsIndex < 0 || (hotEntry->Type == OccupantType.ResourceStack && resourceIndex < 0))
            {
                array.DeleteEntity(hotEntry->ID);
                continue;
            }

            hotEntry->SettingsId = settingsIndex;
            if (resourceIndex >= 0)
                array.Cold[i].StackedResource = new ResourceID(resourceIndex);
        }

        return array;
    }

    #endregion
}

/// <summary>
/// Walks the occupants of a FieldOccupantArray whose hot data passes a filter (null: all). Use: while (it.Next()) it.Current...
/// </summary>
public unsafe struct EntityArrayIterator<T> where T : unmanaged
{
    private readonly FieldOccupantArray _array;
    private readonly Func<T, bool> _filter;
    private int _index;

    public EntityArrayIterator(FieldOccupantArray array, Func<T, bool> filter)
    {
        _array = array;
        _filter = filter;
        _index = -1;
    }

    public FieldOccupant Current => _array.GetByIndex(_index);

    public bool Next()
    {
        while (++_index < _array.Count)
        {
            if (_filter == null || _filter(*(T*)&_array.Hot[_index]))
                return true;
        }

        return false;
    }

    public void Reset() => _index = -1;
}

/// <summary>
/// The iterator over all occupants, as WorldIterators hands it out.
/// </summary>
public struct EntityArrayIterator
{
    private EntityArrayIterator<FieldOccupant_Hot> _iterator;

    public EntityArrayIterator(EntityArrayIterator<FieldOccupant_Hot> iterator)
    {
        _iterator = iterator;
    }

    public FieldOccupant Current => _iterator.Current;

    public bool Next() => _iterator.Next();

    public void Reset() => _iterator.Reset();

    public static implicit operator EntityArrayIterator(EntityArrayIterator<FieldOccupant_Hot> iterator) => new EntityArrayIterator(iterator);
}
