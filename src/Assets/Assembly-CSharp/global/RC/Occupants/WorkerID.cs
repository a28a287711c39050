/*
 * Wraps a 16-bit number as a worker ID, converting it to an EntityID typed Worker, to an int and
 * to a string the same way FieldOccupantID does.
 */
using System;


[Serializable]
    public struct WorkerID
    {
        public ushort ID;
        public static readonly FieldOccupantID None = new FieldOccupantID {ID = 0};

    public EntityID ToEntityID 
    {
        get { return new EntityID(EntityType.Worker, ID); }
    }

    public EntityID ToEntityIDOrNone
    {
        get { return ID == 0 ? EntityID.None : ToEntityID; }
    }

    public static WorkerID AllocateNewID(World world)
    {
        // Draws from the world's Worker counter, so EntityID.InitIDs must have run for this world
        // first.
        ushort newID = EntityID.AllocateNewID(world, EntityType.Worker);
        return new WorkerID {ID = newID};
    }

    public WorkerID(ushort id)
	{
	    ID = id;
    }

    public static implicit operator int(WorkerID id)
    {
        return id.ID;
    }

    public static implicit operator EntityID(WorkerID id)
    {
        return id.ToEntityID;
    }

    public override string ToString()
    {
        return ToEntityID.ToString();
    }
}
