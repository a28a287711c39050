/*
 * Models one stock of a single resource at a grid position: how much it holds, how much it may
 * hold, and how much of each is promised to pending pickups and deliveries. Every mutating method
 * wraps its change in a RessourceUpdate. That object snapshots the slot's Bucket* figures before
 * the change and, on disposal, adds the differences to the world's global totals and to the slot's
 * bucket, so those aggregates follow each change without a full recount. Reconfiguring methods
 * increment Version, and the methods that settle reservations take the version seen when reserving
 * and refuse a stale one. Save and Load handle the fields in one fixed order.
 */
using MSLib;
using System;
using System.IO;
using UnityEngine;
using Assets.Scripts.Gameplay.Scanner;

[System.Serializable]
public struct ResourceSlot
{
    public ResourceID ResourceID;
    public byte       BucketIndex; // Will never change even during rehash.
    public Priority Priority
    {
        readonly get => _priority;
        private set => _priority = value;
    }
    private Priority _priority;
    public GridPosition Position;
    public SlotType Type
    {
        readonly get => _type;
        private set => _type = value;
    }
    private SlotType _type;
    public int      Amount
    {
        readonly get => _amount;
        private set => _amount = value;
    }
    private int _amount;
    public int      Capacity
    {
        readonly get => _capacity;
        private set => _capacity = value;
    }
    private int _capacity;
    public int ReservedResources
    {
        readonly get => _ReservedResources;
        private set => _ReservedResources = value;
    }
    private int       _ReservedResources;

    public int        ReservedStorage
    {
        readonly get => _ReservedStorage;
        private set => _ReservedStorage = value;
    }
    private int _ReservedStorage;
    public byte       Version
    {
        readonly get => _version;
        private set => _version = value;
    }
    /// <summary>
    /// Incremented on each reconfiguration; as a byte it wraps to 0 after 255.
    /// </summary>
    private byte _version;

    public bool    Input            => (Type & SlotType.Input) != 0;
    public bool    Output           => (Type & SlotType.Output) != 0;
    public bool    DisableForStorage;
    public bool    OutputToEatOnly;
    /// <summary>
    /// Example: Capacity 20, Amount 10, ReservedResources 3 and ReservedStorage 4 give
    /// FreeResourceAmount 7, FreeStorageAmount 6 and FutureAmount 11, the amount once pending
    /// pickups and deliveries complete.
    /// </summary>
    public int     FreeResourceAmount => Amount - ReservedResources;
    public int     FreeStorageAmount  => Capacity - Amount - ReservedStorage;
    public int     FutureAmount       => Amount - ReservedResources + ReservedStorage;
    /// <summary>
    /// Rounds the worker's carry multiplier times the resource's base carry amount, e.g. 1.5 × 4 =
    /// 6.
    /// </summary>
    public int     CarryAmount(Worker worker) => Mathf.RoundToInt(worker.Setting.CarryMultiplier * Game.Settings.Resources[this.ResourceID.ID].CarryAmount);
    
    /// <summary>
    /// Counts free space as demand only for input-only slots at exactly Medium or High priority,
    /// whereas the other Bucket figures test Priority &gt;= Medium.
    /// </summary>
    public int BucketRequestedResourceAmount
    {
        get
        {
            if (Priority == Priority.Medium
                || Priority == Priority.High)
            {
                if (Input && !Output)
                {
                    return FreeStorageAmount;
                }
            }

            return 0;
        }
    }
    public int BucketStorageAmount
    {
        get
        {
            if (Priority >= Priority.Medium
                           && Input)
            {
                return FreeStorageAmount;
            }

            return 0;
        }
    }
    /// <summary>
    /// Free stock offered for pickup by output slots at Medium or above, except slots marked
    /// OutputToEatOnly.
    /// </summary>
    public int BucketResourceAmount
    {
        get
        {
            if (Priority >= Priority.Medium
                           && Output)
            {
                if (OutputToEatOnly)
                {
                    return 0;
                }

                return (FreeResourceAmount);
            }

            return 0;
        }
    }
    /// <summary>
    /// High-priority output-only slots report only their free stock. Other output slots at Medium
    /// or above report FutureAmount, which also counts incoming reserved deliveries.
    /// </summary>
    public int BucketFutureResourceAmount
    {
        get
        {
            if (Priority >= Priority.High && Output 
                                                 && !Input)
            {
                return FreeResourceAmount;
            }
            if (Priority >= Priority.Medium
                                                 && Output)
            {
                return FutureAmount;
            }

            return 0;
        }
    }
    public int BucketReservedResourceAmount => ReservedResources;
    public void    EnableForStorage(bool enable) => DisableForStorage = !enable;

    /// <summary>
    /// Empties and disables the slot and bumps Version, so reservations made earlier can no longer
    /// be settled; DisableForStorage is left as it was.
    /// </summary>
    public void Clear(World world)
    {
        using (new RessourceUpdate(world, this))
        {
            Type                = SlotType.None;
            Priority            = Priority.Disabled;
            Amount              = 0;
            Capacity            = 0;
            ReservedResources   = 0;
            ReservedStorage     = 0;
            OutputToEatOnly     = false;
            Version++;
        }
    }

    public void    SetPriority(World world, Priority prio)
    {
        using (new RessourceUpdate(world, this))
        {
            Priority = prio;
        }
    }

    /// <summary>
    /// Replaces type, priority, amount and capacity and drops all reservations. The Version bump
    /// makes later version-checked settle calls carrying the old version return false.
    /// </summary>
    public void ChangeProperties(World world, SlotType type, Priority priority, int capacity, int amount)
    {
        using (new RessourceUpdate(world, this))
        {
            Type = type;
            Priority = priority;
            Amount = amount;
            Capacity = capacity;
            ReservedResources = 0;
            ReservedStorage = 0;
            Version++;
        }
    }

    /// <summary>
    /// Same as the other overload, but Amount and Capacity are kept.
    /// </summary>
    public void ChangeProperties(World world, SlotType type, Priority priority)
    {
        using (new RessourceUpdate(world, this))
        {
            Type = type;
            Priority = priority;
            ReservedResources = 0;
            ReservedStorage = 0;
            Version++;
        }
    }

    /// <summary>
    /// Keeps resource reservations and Version unless storage had been reserved. In that case both
    /// reservations are dropped and Version bumps, invalidating the settle calls of all earlier
    /// reservations.
    /// </summary>
    public void ChangeToOutput(World world, Priority priority)
    {
        using (new RessourceUpdate(world, this))
        {
            Type = SlotType.Output;
            Priority = priority;
            if (ReservedStorage != 0)
            {
                ReservedStorage = 0;
                ReservedResources = 0;
                Version++;
            }
        }
    }
    
    
    /// <summary>
    /// Rejects amounts of 0 or less. Capacity only grows, e.g. Capacity 10 and Amount 8 plus 5 give
    /// Amount 13 and Capacity 13.
    /// </summary>
    public bool    AddUnreservedResourcedAndIncreaseCapacityIfNecessary(World world, int amount)
    {
        if (amount <= 0)
            return false;

        using (new RessourceUpdate(world, this))
        {
            Amount += amount;
            Capacity = Capacity < Amount ? Amount : Capacity;
        }

        return true;
    }
    /// <summary>
    /// Sets rather than adds; Capacity is raised to the new Amount if needed but never lowered.
    /// </summary>
    public bool    SetUnreservedResourcedAndIncreaseCapacityIfNecessary(World world, int amount)
    {
        if (amount <= 0)
            return false;

        using (new RessourceUpdate(world, this))
        {
            Amount = amount;
            Capacity = Capacity < Amount ? Amount : Capacity;
        }

        return true;
    }
    
    /// <summary>
    /// Fails on disabled slots or when FreeStorageAmount is below the request, so a reservation
    /// never exceeds the free space at the moment it is made.
    /// </summary>
    public bool TryReserveStorage(World world, EntityID entityID, int amount)
    {
        if (Priority == Priority.Disabled) // Just to make sure we don't reserve 
            return false;
        
        if (FreeStorageAmount < amount)
        {
            return false;
        }

        using (new RessourceUpdate(world, this))
        {
            ReservedStorage += amount;
        }

        return true;
    }
    /// <summary>
    /// Same check, but a refusal throws ArgumentException instead of returning false.
    /// </summary>
    public void ReserveStorage(World world, EntityID entityID, int amount)
    {
        if (!TryReserveStorage(world, entityID, amount))
        {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Fails on disabled slots or when less than amount is unreserved. On success the amount is set
    /// aside for a later TryRemoveReservedResources.
    /// </summary>
    public bool TryReserveResources(World world, EntityID entityID, int amount)
    {
        if (Priority == Priority.Disabled) // Just to make sure we don't reserve 
            return false;
        
        if (FreeResourceAmount < amount)
        {
            return false;
        }

        using (new RessourceUpdate(world, this))
        {
            ReservedResources += amount;

        }

        return true;
    }    
    
    public void ReserveResources(World world, EntityID entityID, int amount)
    {
        if (!TryReserveResources(world, entityID, amount))
        {
            throw new ArgumentException();
        }
    }

    /// <summary>
    /// Cancels part of a resource reservation without moving stock. A stale version returns false,
    /// and cancelling more than is reserved clamps to 0.
    /// </summary>
    public bool    TryRemoveResourceReservation(World world, EntityID entityID, int amount, byte version)
    {
        if (version != Version)
            return false;

        using (new RessourceUpdate(world, this))
        {
            ReservedResources -= amount;
            if (ReservedResources < 0)
            {
                ReservedResources = 0;
            }
        }

        return true;
    }
    public bool    TryRemoveStorageReservation(World world, EntityID entityID, byte amount, byte version)
    {
        if (version != Version)
            return false;

        using (new RessourceUpdate(world, this))
        {
            ReservedStorage -= amount;
            if (ReservedStorage < 0)
            {
                ReservedStorage = 0;
            }
        }

        return true;
    }
    /// <summary>
    /// Completes a pickup by removing both the stock and the matching reservation. It refuses a
    /// stale version or a removal that would make Amount negative. An emptied High-priority slot
    /// whose type is exactly Output is then cleared; Clear runs after the first update has been
    /// disposed, so each update applies its own delta.
    /// </summary>
    public bool    TryRemoveReservedResources(World world, EntityID entityID, int amount, byte version)
    {
        if (version != Version)
            return false;

        if (Amount - amount < 0)
        {
            return false;
        }

        using (new RessourceUpdate(world, this))
        {
            Amount -= amount;
            ReservedResources -= amount;
            if (ReservedResources < 0)
            {
                ReservedResources = 0;
            }
        }

        if (Amount == 0 && Priority == Priority.High && Type == SlotType.Output)
        {
            Clear(world);
        }
        return true;
    }
    /// <summary>
    /// Takes stock that nobody reserved, so there is no version check; the same clearing of an
    /// emptied slot applies.
    /// </summary>
    public bool TryRemoveUnreservedResources(World world, int amount)
    {
        if (FreeResourceAmount < amount)
        {
            return false;
        }
        
        using (new RessourceUpdate(world, this))
        {
            Amount -= amount;
        }

        if (Amount == 0 && Priority == Priority.High && Type == SlotType.Output)
        {
            Clear(world);
        }
        return true;
    }
    /// <summary>
    /// Completes a delivery by adding stock and releasing up to amount of the storage reservation,
    /// clamped at 0; capacity is not checked here.
    /// </summary>
    public bool    TryAddReservedResources(World world, EntityID entityID, int amount, byte version)
    {
        if (version != Version)
            return false;

        using (new RessourceUpdate(world, this))
        {
            Amount += amount;
            ReservedStorage -= amount;
            if (ReservedStorage < 0)
            {
                ReservedStorage = 0;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds stock with no checks on priority, capacity or version, and always returns true.
    /// </summary>
    public bool    AddUnreservedResources(World world, int amount)
    {
        using (new RessourceUpdate(world, this))
        {
            Amount += amount;
        }

        return true;
    }
    
    

    /// <summary>
    /// Field order must match Load. ResourceID is not written; Load takes it from its id argument.
    /// </summary>
    public void    Save(BinaryWriter writer)
    {
        writer.Write(BucketIndex);
        Position.Save(writer);
        writer.Write((byte)Type);
        writer.Write((byte)Priority);
        writer.Write(Amount);
        writer.Write(Capacity);
        writer.Write(ReservedResources);
        writer.Write(ReservedStorage);
        writer.Write(Version);
        writer.Write(DisableForStorage);
        writer.Write(OutputToEatOnly);
    }
    public void    Load(BinaryReader reader, short id, uint version)
    {
        ResourceID.ID = id;
        BucketIndex = reader.ReadByte();
        Position.Load(reader);
        Type = (SlotType)reader.ReadByte();
        Priority = (Priority)reader.ReadByte();
        Amount = reader.ReadInt32();
        Capacity = reader.ReadInt32();
        ReservedResources = reader.ReadInt32();
        ReservedStorage = reader.ReadInt32();
        Version = reader.ReadByte();
        // The two flags are present from version 86; for older saves they keep the values the
        // struct already held.
        if (version >= 86)
        {
            DisableForStorage = reader.ReadBoolean();
            OutputToEatOnly = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// Scope object used in a using block around each change. The constructor snapshots the five
    /// Bucket figures of the slot stored in the world, and Dispose adds the differences to
    /// GlobalResources and to the slot's ResourceBuckets entry. Example: reserving 4 units of
    /// storage on a Medium input slot with 6 free lowers FreeStorageAmount by 4 in both aggregates.
    /// </summary>
    public class RessourceUpdate : IDisposable
    {
        private int                _oldStorageAmount;
        private int                _oldResourceAmount;
        private int                _oldFutureAmount;
        private int                _oldReservedAmount;
        private int                _oldRequestedAmount;
        private World              _world;
        /// <summary>
        /// Only Position and ResourceID of this copy are used, to find the stored slot again.
        /// </summary>
        private ResourceSlot        _slot;

        public unsafe RessourceUpdate(World world, ResourceSlot slot)
        {
            _world = world;
            _slot = slot;
            // The snapshot is read through the pointer ResourceSystem returns, not from the passed
            // copy. The deltas therefore capture a method's changes only when that method mutates
            // the same stored slot.
            var realSlot = ResourceSystem.GetResourceSlot(_world, _slot.Position, _slot.ResourceID);
            _oldStorageAmount = realSlot->BucketStorageAmount;
            _oldResourceAmount = realSlot->BucketResourceAmount;
            _oldFutureAmount = realSlot->BucketFutureResourceAmount;
            _oldReservedAmount = realSlot->BucketReservedResourceAmount;
            _oldRequestedAmount = realSlot->BucketRequestedResourceAmount;
        }

        public unsafe void Dispose()
        {
            var realSlot = ResourceSystem.GetResourceSlot(_world, _slot.Position, _slot.ResourceID);

            // Each total moves by the new figure minus the old one, so successive updates
            // accumulate correctly regardless of the order of these statements.
            _world.GlobalResources[realSlot->ResourceID.ID].RequestedResourceAmount += realSlot->BucketRequestedResourceAmount - _oldRequestedAmount;
            
            _world.GlobalResources[realSlot->ResourceID.ID].FutureResourceAmount += realSlot->BucketFutureResourceAmount - _oldFutureAmount;
            _world.GlobalResources[realSlot->ResourceID.ID].FreeStorageAmount   += realSlot->BucketStorageAmount   - _oldStorageAmount;
            _world.GlobalResources[realSlot->ResourceID.ID].FreeResourceAmount  += realSlot->BucketResourceAmount   - _oldResourceAmount;
            _world.GlobalResources[realSlot->ResourceID.ID].ReservedResourceAmount  += realSlot->BucketReservedResourceAmount   - _oldReservedAmount;

            // The methods that open an update never assign BucketIndex, so the delta lands in the
            // bucket whose totals included the old figures.
            _world.ResourceBuckets[realSlot->ResourceID.ID][realSlot->BucketIndex].RequestedResourceAmount += realSlot->BucketRequestedResourceAmount - _oldRequestedAmount;
            _world.ResourceBuckets[realSlot->ResourceID.ID][realSlot->BucketIndex].FreeStorageAmount   += realSlot->BucketStorageAmount   - _oldStorageAmount;
            _world.ResourceBuckets[realSlot->ResourceID.ID][realSlot->BucketIndex].FreeResourceAmount  += realSlot->BucketResourceAmount   - _oldResourceAmount;
            _world.ResourceBuckets[realSlot->ResourceID.ID][realSlot->BucketIndex].FutureResourceAmount += realSlot->BucketFutureResourceAmount - _oldFutureAmount;
            _world.ResourceBuckets[realSlot->ResourceID.ID][realSlot->BucketIndex].ReservedResourceAmount  += realSlot->BucketReservedResourceAmount   - _oldReservedAmount;
        }
    }
}
