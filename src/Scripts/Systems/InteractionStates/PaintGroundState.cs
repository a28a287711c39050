namespace Assets.Scripts.Systems.InteractionStates
{
    // InteractionMode.Cheat_PaintGround (dev command PaintGround): a click gives the cells under the brush the chosen field type.
    public class PaintGroundState : InteractionState
    {
        public PaintGroundState(RingmenuActions action) : base(Interactors.None, action) { }

        public override void HandleNegation(World world, bool negate)
        {
        }

        public override unsafe void Interaction(World world)
        {
            if (world.Input.IsOverUI || !world.Input.MouseClick)
            {
                return;
            }

            foreach (var pos in WorldIterators.GridRect(world, world.Input.Hover, world.Input.PaintBrushSize))
            {
                world.Field(pos)->Type = world.Input.SelectedFieldType;
            }
            // the ground blends towards its neighbours' types: those around the brush blend anew too
            foreach (var pos in WorldIterators.GridRect(world, world.Input.Hover - 1, world.Input.PaintBrushSize + 2))
            {
                world.Field(pos)->Dirty = true;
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
