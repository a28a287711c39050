/*
 * Groups Interactors flag values: AllInteractors combines Plant, Building and Worker, while
 * Occupants returns ResourceStack alone, which is not part of AllInteractors.
 */
namespace Assets.Scripts.Systems.InteractionStates
{
    public static class InteractorHelper
    {
        public static Interactors AllInteractors()
        {
            return Interactors.Plant | Interactors.Building | Interactors.Worker;
        }
        
        public static Interactors Occupants()
        {
            return Interactors.ResourceStack;
        }
    }
}
