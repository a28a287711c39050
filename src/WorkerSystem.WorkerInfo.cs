using UnityEngine;

// The worker a sub task is aimed at (the patient of a Heal task), for task descriptions.
public static partial class WorkerSystem
{
    public static bool GetWorkerInfo(World world, SubTask subTask, out WorkerID id, out string name, out Vector2 position,
        out byte poison, out Worker worker)
    {
        id = subTask.ServiceTarget;
        if (id.ID == 0 || !WorldUtil.GetWorker(world, id, out worker))
        {
            name = "";
            position = default;
            poison = 0;
            worker = null;
            return false;
        }

        name = worker.Name;
        position = worker.Position;
        poison = worker.Poison;
        return true;
    }
}
