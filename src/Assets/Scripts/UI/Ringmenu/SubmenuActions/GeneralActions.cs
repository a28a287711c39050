/// <summary>
/// Maps the main ring menu to the world's tools. Three slots switch the interaction mode and the
/// bottom slot shows or hides the building panel; these four act only in the strategy camera, both
/// in their handlers and in `GetImplementedSlots`. The right and top-right slots open the tech tree
/// and glossary in any camera mode.
/// </summary>
public class GeneralActions : RingmenuActions
{
    public GeneralActions(RingMenuSetting setting) : base(setting, false)
    {
    }

    public override void Init(World world)
    {
    }

    public override void RingTop(World world, CameraMode mode) {}
    public override void RingTopLeft(World world, CameraMode mode)
    {
        if (mode == CameraMode.Strategy)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.CollectionTool);
        }
    }

    public override void RingLeft(World world, CameraMode mode)
    {
        if (mode == CameraMode.Strategy)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.Priority);
        }
    }

    public override void RingBottomLeft(World world, CameraMode mode)
    {
        if (mode == CameraMode.Strategy)
        {
            world.StateManager.ChangeInteractionMode(world, InteractionMode.DestructionTool);
        }
    }

    public override void RingBottom(World world, CameraMode mode)
    {
        if (mode == CameraMode.Strategy)
        {
            UISystem.CloseAllOtherWindows(Game.SceneReferences.UIRoot.RingMenu, world);

            // Passes the inverse of the panel's current visibility, so each press toggles it.
            UISystem.ShowBuildingPanel(world, !Game.SceneReferences.UIRoot.BuildingDisplay.IsShown());
        }
    }

    public override void RingBottomRight(World world, CameraMode mode)
    {
    }

    public override void RingRight(World world, CameraMode mode)
    {
        UISystem.ShowTechTree(world, true);
    }

    public override void RingTopRight(World world, CameraMode mode)
    {
        UISystem.ShowGlossary(world, true);
    }

    public override bool[] GetImplementedSlots(World world)
    {
        CameraMode mode = world.CameraMovement.CameraMode;

        // Entry order is top, top-left, left, bottom-left, bottom, bottom-right, right, top-right,
        // matching the handlers with bodies.
        return new []
        {
            false,
            mode == CameraMode.Strategy, 
            mode == CameraMode.Strategy, 
            mode == CameraMode.Strategy, 
            mode == CameraMode.Strategy,
            false,
            true,
            true
        };
    }
}
