/// <summary>
/// Base for the action set that a ring menu shows in one mode. The setting and the HasToggles flag
/// are fixed at construction, and the display reads the descriptions and sprites from the setting.
/// Subclasses must supply Init, GetImplementedSlots, whose array the display reads at indices 0 to
/// 7 to enable slots, and the eight slot actions, which receive the world and the camera mode. The
/// toggle queries return false unless overridden, and the display reads them only when HasToggles
/// is true.
/// </summary>
public abstract class RingmenuActions
{
    public readonly bool HasToggles;

    public readonly RingMenuSetting Setting;
    public RingmenuActions(RingMenuSetting setting, bool hasToggles = false)
    {
        this.Setting = setting;
        this.HasToggles = hasToggles;
    }

    public abstract void Init(World world);

    public abstract bool[] GetImplementedSlots(World world);
    public virtual bool IsToggledRingTop(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingTopLeft(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingLeft(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingBottomLeft(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingBottom(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingBottomRight(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingRight(World world)
    {
        return false;
    }

    public virtual bool IsToggledRingTopRight(World world)
    {
        return false;
    }

    public abstract void RingTop(World world, CameraMode mode);

    public abstract void RingTopLeft(World world, CameraMode mode);

    public abstract void RingLeft(World world, CameraMode mode);

    public abstract void RingBottomLeft(World world, CameraMode mode);

    public abstract void RingBottom(World world, CameraMode mode);

    public abstract void RingBottomRight(World world, CameraMode mode);

    public abstract void RingRight(World world, CameraMode mode);

    public abstract void RingTopRight(World world, CameraMode mode);
}
