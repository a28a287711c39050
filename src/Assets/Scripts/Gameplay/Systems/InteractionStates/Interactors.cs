/*
 * Kinds of object that take part in interactions, declared as a flags enum.
 */
using System;

namespace Assets.Scripts.Systems.InteractionStates
{
    [Flags]
    public enum Interactors
    {
        None = 0,
        Plant = 1,
        Building = 2,
        ResourceStack = 3,
        Worker = 4
    }
}
