/*
 * A developer placement mode: each click outside the UI creates the selected number and kind of
 * workers on the hovered cell, in the current biome.
 */
namespace Assets.Scripts.Systems.InteractionStates
{
    // InteractionMode.Cheat_PlaceWorker (dev command SpawnWorkerOnPosition): a click places the chosen workers on the hovered cell.
    public class PlaceWorkerState : InteractionState
    {
        public PlaceWorkerState(RingmenuActions action) : base(Interactors.None, action) { }

        public override void HandleNegation(World world, bool negate)
        {
        }

        public override void Interaction(World world)
        {
            // Clicks over the UI, and frames without a click, place nothing.
            if (world.Input.IsOverUI || !world.Input.MouseClick)
            {
                return;
            }

            int amount = world.Input.WorkerAmountToPlace;
            for (int i = 0; i < amount; i++)
            {
                // With several workers, the last argument spreads from 0 to 1, so amount 3 gives
                // 0, 0.5 and 1. A single worker gets null, and an amount of 0 or less places none.
                world.CreateWorker(world.Input.SelectedWorkerToPlace, world.Input.Hover.ToVector2, world.BiomeTrack.CurrentBiome,
                    amount > 1 ? i / (float)(amount - 1) : (float?)null);
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
        }

        public override void MarkHoverOccupantsForSingleClick(World world)
        {
        }
    }
}
