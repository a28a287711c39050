/*
 * Implements the harvest tool for plants on top of OccupantState. Hovering outlines the plants in
 * the selection rectangle. The action calls MarkForCollection on each outlined plant, with true in
 * positive mode and false in negative mode. Both passes use PlantRect over the same rectangle.
 */
namespace Assets.Scripts.Systems.InteractionStates
{
    public class HarvestState : OccupantState
    {
        public HarvestState(RingmenuActions action) : base(Interactors.Plant, action, Game.Settings.InteractionModeSettings.HarvestingToolHarvestColor, Game.Settings.InteractionModeSettings.HarvestingToolRemoveHarvestColor, true)
        {
        }

        protected override void MultipleObjectInteraction(World world)
        {
            var (start, end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);

            var occupants = WorldIterators.PlantRect(world, start, end);
            
            int occupantCount = 0;

            foreach (var occupant in occupants)
            {
                DoInteraction(world, occupant);
                occupantCount++;
            }

            // Plays when the rectangle yielded any plant, outlined or not; negative mode uses the
            // cancel sound.
            if(occupantCount > 0)
                AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.CancelSound : Game.Settings.AudioSettings.HarvestSelectSound, UnityEngine.Vector3.zero);
        }

        protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
        {
            DoInteraction(world, occupant);

            AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.CancelSound : Game.Settings.AudioSettings.HarvestSelectSound, UnityEngine.Vector3.zero);
        }

        private void DoInteraction(World world, FieldOccupant occupant)
        {
            unsafe
            {
                // Only outlined plants change; ShowOutline is read through the occupant's Hot data
                // pointer.
                if (occupant.Hot->ShowOutline)
                {
                    FieldOccupantSystem.MarkForCollection(world, occupant, !_isNegative);
                }
            }
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            var (start, end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            var occupants = WorldIterators.PlantRect(world, start, end);
            
            foreach (var occupant in occupants)
            {
                OutlineOccupant(occupant, _isNegative, false);
            }
        }

        protected override bool GetPositivToolCondition(FieldOccupant occupant)
        {
            unsafe
            {
                // Positive only for plants that are neither marked for collection nor already
                // taken by a collection job.
                return !(occupant.Cold->MarkedForCollection || occupant.Cold->CollectionJobTaken);
            }
        }

        protected override bool GetGeneralToolCondition(FieldOccupant occupant)
        {
            // WorldUtil.CanBeHarvested decides which occupants the tool applies to at all.
            return WorldUtil.CanBeHarvested(occupant);
        }
    }
}
