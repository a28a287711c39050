/*
 * Wraps a bare 16-bit number as a field-occupant ID and converts it to an EntityID typed
 * FieldOccupant, to an int, or to a string taken from that EntityID.
 */
using System;

    [Serializable]
    public struct FieldOccupantID
    {
        public ushort ID;

        public EntityID ToEntityID
        {
            get { return new EntityID(EntityType.FieldOccupant, ID); }
        }

        public EntityID ToEntityIDOrNone
        {
            // Zero maps to EntityID.None (Type 0) rather than to a FieldOccupant-typed ID of 0.
            get { return ID == 0 ? EntityID.None : ToEntityID; }
        }

        public FieldOccupantID(EntityID id)
        {
            // Keeps only the number; the EntityID's Type is not checked.
            this.ID = id.ID;
        }

        public FieldOccupantID(ushort id)
        {
            this.ID = id;
        }

        public static implicit operator int(FieldOccupantID id)
        {
            return id.ID;
        }

        public static implicit operator EntityID(FieldOccupantID id)
        {
            return id.ToEntityID;
        }

        public override string ToString()
        {
            return ToEntityID.ToString();
        }
        public static readonly FieldOccupantID None = new FieldOccupantID {ID = 0};
    }
