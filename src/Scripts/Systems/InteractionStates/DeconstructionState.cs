/*
 * Implements the building deconstruction tool on top of OccupantState. Hovering outlines the
 * buildings in the selection rectangle, and the action marks each outlined occupant for
 * destruction. In positive mode, and when no filter is active, the action also clears the plot ID
 * of every field in the rectangle. _isNegative, inherited from the base class, picks between the
 * deconstruction sound and the cancel sound.
 */
using Assets.Scripts.Util;
using Assets.Scripts.Settings;

namespace Assets.Scripts.Systems.InteractionStates
{
    public class DeconstructionState : OccupantState
    {
        public DeconstructionState(RingmenuActions action) : base(Interactors.Building, action, Game.Settings.InteractionModeSettings.DestructionToolDefaultColor, Game.Settings.InteractionModeSettings.ReverseDestructionToolColor, true)
        {
        }

        protected override bool GetGeneralToolCondition(FieldOccupant occupant)
        {
            unsafe
            {
                // Leaves out buildings whose work type is AnimalMission or Scavenging, read
                // through the occupant's Cold data pointer.
                return occupant.Type == OccupantType.Building && occupant.Cold->Work.Type != WorkType.AnimalMission && occupant.Cold->Work.Type != WorkType.Scavenging;
            }
        }

        protected override bool GetPositivToolCondition(FieldOccupant occupant)
        {
            // Needs WorldUtil.CanBeDeconstructed to pass and the building not to be in the
            // Deconstruction state already.
            return WorldUtil.CanBeDeconstructed(occupant) && occupant.State != FieldOccupantState.Deconstruction;
        }

        public override void MarkHoverOccupantsForDragging(World world)
        {
            var (start, end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            var occupants = WorldIterators.BuildingRect(world, start, end);
            
            foreach (var occupant in occupants)
            {
                OutlineOccupant(occupant, _isNegative, false);
            }
        }

        protected override void MultipleObjectInteraction(World world)
        {
            var (start, end) = GridPosition.CreateStartAndSizeFromStartAndEnd(world.Input.StartSelection, world.Input.EndSelection);
            // The hover pass uses BuildingRect while this uses OccupantRect; DoInteraction then
            // keeps only outlined occupants.
            var occupants = WorldIterators.OccupantRect(world, start, end);
            
            int occupantCount = 0;

            foreach (var occupant in occupants)
            {
                DoInteraction(world, occupant);
                occupantCount++;
            }
            
            // Plays when the rectangle yielded any occupant, whether or not it was outlined.
            if(occupantCount > 0)
                AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.CancelSound : Game.Settings.AudioSettings.BuildingDeconstructionSound, UnityEngine.Vector3.zero);
        }

        protected override void SingleObjectInteraction(World world, FieldOccupant occupant)
        {
            DoInteraction(world, occupant);

            AudioSystem.PlaySoundEffect(_isNegative ? Game.Settings.AudioSettings.CancelSound : Game.Settings.AudioSettings.BuildingDeconstructionSound, UnityEngine.Vector3.zero);
        }

        private void DoInteraction(World world, FieldOccupant occupant)
        {
            unsafe
            {
                if (occupant.Hot->ShowOutline)
                {
                    // The third argument is true only for an occupant in the Complete state.
                    FieldOccupantSystem.MarkForDestruction(world, occupant, occupant.State == FieldOccupantState.Complete);
                }
            }
        }

        public override void Interaction(World world)
        {
            base.Interaction(world);

            // With no filter active, every field in the rectangle from StartSelection to
            // EndSelection loses its plot ID in positive mode. In negative mode the loop runs but
            // changes nothing.
            if (!GetIsFilterActive())
            {
                GridRect rect = GridPosition.CalculateRect(world.Input.StartSelection, world.Input.EndSelection);
                foreach (var pos in WorldIterators.GridRect(world, rect))
                {
                    unsafe
                    {
                        Field* field = world.Field(pos);
                        if (!_isNegative)
                        {
                            field->PlotID = FieldOccupantID.None;
                        }
                    }
                }
            }
        }
    }
}
