using System;
using UnityEngine;

/// <summary>
/// Changes animal stats when a building is active
/// </summary>
[Serializable]
public class ChangeAnimalStatsWhileActive : ICustomBehaviour
{
    public AnimalStatSetting Stat;
    public float Amount;

    public void OnUpdate(World world, FieldOccupant occupant) { }
    
    /// <summary>
    /// Amount is added on entering Complete and removed on leaving it. Plants also get it on
    /// entering Deconstruction and lose it on leaving. A plant going from Complete to
    /// Deconstruction gets +Amount and -Amount, a net zero. The stat only stays balanced if every
    /// transition is reported.
    /// </summary>
    public void OnStateChange(World world, FieldOccupant occupant, FieldOccupantState oldState, FieldOccupantState newState)
    {
        // change animal stats when we change to active state, but only if we were not in active state
        if (newState == FieldOccupantState.Complete && oldState != FieldOccupantState.Complete)
        {
            world.Animal.Stats[(int)Stat.ID] += Amount;
        } else if (occupant.Type == OccupantType.Plant && newState == FieldOccupantState.Deconstruction && oldState != FieldOccupantState.Deconstruction)
        {
            world.Animal.Stats[(int)Stat.ID] += Amount;
        }
        
        // otherwise revert the stat bonus when we're not in active state anymore
        if (oldState == FieldOccupantState.Complete && newState != FieldOccupantState.Complete)
        {
            world.Animal.Stats[(int)Stat.ID] -= Amount;
        }
        if (occupant.Type == OccupantType.Plant && oldState == FieldOccupantState.Deconstruction && newState != FieldOccupantState.Deconstruction)
        {
            world.Animal.Stats[(int)Stat.ID] -= Amount;
        }
    }
}
