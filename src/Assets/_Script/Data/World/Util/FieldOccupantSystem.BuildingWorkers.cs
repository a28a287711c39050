// A building's employees: forgets the ones that died or are gone, and dismisses the last hired while it employs more
// than it wants (TargetWorkerCount lowered by the player, or set to 0 by deconstruction). Hiring is JobSystem's.
// A house's residents: moves out the last ones while it has fewer beds than residents (Positions set to 0 by
// deconstruction or damage), then takes in homeless villagers while it has a free bed.
public static partial class FieldOccupantSystem
{
    public static unsafe void UpdateBuildingWorkers(World world, FieldOccupant occupant)
    {
        for (int i = occupant.WorkerCount - 1; i >= 0; i--)
        {
            ushort id = occupant.Workers[i];
            if (!world.Workers.TryGetValue(id, out Worker worker) || worker.IsDead)
            {
                occupant.RemoveWorker(new WorkerID(id));
            }
        }

        while (occupant.WorkerCount > occupant.TargetWorkerCount)
        {
            Worker worker = world.Workers[occupant.Workers[occupant.WorkerCount - 1]];
            EndEmployment(world, occupant, worker);
        }

        ref Housing housing = ref occupant.Cold->Housing;
        while (housing.ResidentCount > housing.Positions)
        {
            occupant.RemoveResident(world.Workers[housing.Residents[housing.ResidentCount - 1]]);
        }

        foreach (Worker worker in world.Workers.Values)
        {
            if (housing.ResidentCount >= housing.Positions)
            {
                break;
            }

            if (!worker.IsDead && worker.IsHomeless)
            {
                housing.Residents[housing.ResidentCount++] = worker.ID.ID;
                worker.Residence = occupant.ID;
            }
        }
    }
}
