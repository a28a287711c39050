using System;
using Assets.Scripts.Settings;

// The error messages of the occupants: gathered once a frame (after occupants and workers have updated) into
// FieldOccupant_Cold.ErrorMessages, most important first (in the order of ErrorMessage). RenderSystem shows the first
// as the flag over the occupant, StatusSection lists them all.
public static partial class FieldOccupantSystem
{
    private static readonly bool[] _raisedErrors = new bool[Enum.GetValues(typeof(ErrorMessage)).Length];

    public static unsafe void UpdateErrorMessages(World world)
    {
        for (int i = 0; i < world.FieldOccupants.Count; i++)
        {
            var occupant = world.FieldOccupants.GetByIndex(i);

            Array.Clear(_raisedErrors, 0, _raisedErrors.Length);
            if (occupant.Type == OccupantType.Building)
            {
                RaiseBuildingErrors(world, occupant);
            }

            byte count = 0;
            for (int error = 1; error < _raisedErrors.Length && count < OccupantSettings.MAX_ERROR_COUNT; error++)
            {
                if (_raisedErrors[error])
                {
                    occupant.Cold->ErrorMessages[count++] = (byte) error;
                }
            }

            occupant.Cold->ErrorCount = count;
        }
    }

    private static unsafe void RaiseBuildingErrors(World world, FieldOccupant occupant)
    {
        if (occupant.State == FieldOccupantState.Deconstruction)
        {
            RaiseError(ErrorMessage.MarkedForDeconstruction);
            return;
        }

        if (occupant.Disabled)
        {
            RaiseError(ErrorMessage.Disabled);
            return;
        }

        if (occupant.State != FieldOccupantState.Complete)
        {
            return;
        }

        // Set by the building's own update (production that cannot start or store its product)
        RaiseError(occupant.Cold->UpdateError);

        var settings = occupant.Settings.Building;
        if (settings.MaxWorkerCount > 0)
        {
            if (occupant.WorkerCount == 0)
            {
                RaiseError(ErrorMessage.NoWorker);
            }
            else if (occupant.WorkerCount < settings.MinWorkerCount)
            {
                RaiseError(ErrorMessage.NotEnoughWorkers);
            }
        }

        var work = occupant.Cold->Work;
        if ((work.Type == WorkType.Scavenging || work.Type == WorkType.AnimalMission) && work.Started)
        {
            RaiseError(ErrorMessage.WorkerOnMission);
        }

        // What the employees ran into when asking the building for a task, and their health
        for (int i = 0; i < occupant.WorkerCount; i++)
        {
            if (!world.Workers.TryGetValue(occupant.Workers[i], out Worker worker) || worker.Employer != occupant.ID)
            {
                continue;
            }

            RaiseError(worker.TaskError);

            if (worker.Poison == 1)
            {
                RaiseError(ErrorMessage.WorkerPoisoned);
            }
            else if (worker.Poison >= 2)
            {
                RaiseError(ErrorMessage.WorkerBadlyPoisoned);
            }
        }
    }

    private static void RaiseError(ErrorMessage error)
    {
        _raisedErrors[(int) error] = true;
    }
}
