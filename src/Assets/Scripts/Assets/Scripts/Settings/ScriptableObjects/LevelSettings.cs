/*
 * Describes how a level starts: the ground and spawn generators, the blocked-ground texture and
 * the start grid position. It also lists the start resources and occupants, the worker type, count
 * and skin-colour gradient, and optionally a pool of possible start events.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using System.Linq;
using Assets.Scripts.Gameplay.Occupants.Resources;
using Assets.Scripts.Gameplay.Plants;

public class LevelSettings : ScriptableObject
{
    [Required]
    public GroundLevelGenerator GroundGen;
    public Texture2D GroundBlocked;
    [Required]
    public SpawnLevelGenerator SpawnGen;

    public GridPosition StartPosition;
    public List<StartResource> StartResources;
    public List<StartOccupant> StartOccupants;
    public WorkerSetting StartWorker;
    public int StartWorkerCount;
    public Gradient StartWorkerSkinColors;

    public bool HasStartEvent;

    [ShowIf(nameof(HasStartEvent))]
    [Required]
    public BiomeEventSetting[] PossibleStartEvents;

    /// <summary>
    /// Passes whenever HasStartEvent is off. Otherwise it needs a non-empty array with no null
    /// entry, and writes message only on failure.
    /// </summary>
    public bool Validate(ref string message)
    {
        if (!HasStartEvent)
        {
            return true;
        }

        if (PossibleStartEvents == null || 
            PossibleStartEvents.Length == 0 || 
            PossibleStartEvents.Any(m => m == null))
        {
            message = "PossibleStartEvents required";
            return false;
        }

        return true;
    }
}
