using System;
using UnityEngine;

/// <summary>
/// Sets poison on the ground or removes it when this building goes active or inactive
/// </summary>
[Serializable]
public class SetPoisonGround : ICustomBehaviour
{
    public byte PoisonRadius = 1;
    
    public void OnUpdate(World world, FieldOccupant occupant) { }

    /// <summary>
    /// Tiles hold poison while this occupant is Complete or Deconstruction. PoisonCount is a
    /// counter, so overlapping sources add up. Each increment must be undone by the matching
    /// decrement when the occupant leaves those states.
    /// </summary>
    public unsafe void OnStateChange(World world, FieldOccupant occupant, FieldOccupantState currentState, FieldOccupantState newState)
    {
        var wasPoised = currentState == FieldOccupantState.Complete || currentState == FieldOccupantState.Deconstruction;
        var isPoised = newState == FieldOccupantState.Complete || newState == FieldOccupantState.Deconstruction;
        // A PoisonRadius of 0 still poisons one ring of tiles.
        var radius = Mathf.Max(1, (int)PoisonRadius);
        // extra tiles to catch diagonals, since this just sets a dirty flag, it doesn't do much performance impact
        var offsetRadius = radius + 2;
        if (wasPoised != isPoised)
        {
            if (isPoised)
            {
                // we become poised, so add poison to surrounding tiles
                foreach (var position in WorldIterators.GridRect(world, occupant.Position - radius, occupant.Settings.Size + radius * 2))
                {
                    world.Field(position)->PoisonCount++;
                }
            }
            else
            {
                // we are no longer poised, so remove poison from surrounding tiles
                foreach (var position in WorldIterators.GridRect(world, occupant.Position - radius, occupant.Settings.Size + radius * 2))
                {
                    // Must cover exactly the area that was incremented. A changed PoisonRadius or
                    // Size while poisoned would leave counts unbalanced.
                    world.Field(position)->PoisonCount--;
                }
            }

            // reset other buildings around us
            foreach (var position in WorldIterators.GridRect(world, occupant.Position - offsetRadius, occupant.Settings.Size + offsetRadius * 2))
            {
                world.Field(position)->Dirty = true;
            }
        }
    }
}
