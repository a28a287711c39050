/*
 * Implements the cancel tool on top of OccupantState. Over the selection rectangle it outlines
 * occupants. For each outlined one it calls MarkForDestruction and MarkForCollection with false,
 * then plays the cancel sound. Its interactor set comes from InteractorHelper.Occupants(), which
 * is ResourceStack only.
 */
namespace Assets.Scripts.Systems.InteractionStates
{
    public class CancelState : OccupantState
    {
        public CancelState(RingmenuActions action) : base(InteractorHelper.Occupants(), action, Game.Settings.InteractionModeSettings.CancelToolActiveColor, false)
        {
        }

        protected override bool GetGeneralToolCondition(FieldOccupant occupant)
        {
            // WorldUtil.CanBeCancelled decides which occupants the tool applies to at all.
            return WorldUtil.CanBeCancelled(occupant);
        }

        protected override bool GetPositivToolCondition(FieldOccupant occupant)
        {
            // Always true, so no extra condition is added here.
            return true;
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            var (start, end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            
            var occupants = WorldIterators.OccupantRect(world, start, end);

            foreach (var occupant in occupants)
            {
                OutlineOccupant(occupant, _isNegative, false);
            }
        }

        protected override void MultipleObjectInteraction(World world)
        {
            var (start, end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            // The hover pass uses OccupantRect, while the action uses OccupantRectCheckEveryField
            // over the same rectangle.
            var occupants = WorldIterators.OccupantRectCheckEveryField(world, start, end);
            
            int occupantCount = 0;

            foreach (var occupant in occupants)
            {
                DoInteraction(world, occupant);
                // Counts every yielded occupant, outlined or not, so the sound plays whenever the
                // rectangle held any occupant.
                occupantCount++;
            }

            if (occupantCount > 0)
            {
                AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.CancelSound, UnityEngine.Vector3.zero);
            }
        }

        protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
        {
            DoInteraction(world, occupant);

            // A single click always plays the sound, even if the occupant was not outlined and
            // nothing changed.
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.CancelSound, UnityEngine.Vector3.zero);
        }

        private void DoInteraction(World world, FieldOccupant occupant)
        {
            unsafe
            {
                // Only outlined occupants are changed; ShowOutline is read through the occupant's
                // Hot data pointer.
                if (occupant.Hot->ShowOutline)
                {
                    FieldOccupantSystem.MarkForDestruction(world, occupant, false);
                    FieldOccupantSystem.MarkForCollection(world, occupant, false);
                }
            }
        }
    }
}
