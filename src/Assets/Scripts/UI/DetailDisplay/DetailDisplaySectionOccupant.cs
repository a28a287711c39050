// A detail display section about the selected field occupant (building, plant, resource stack).
public abstract class DetailDisplaySectionOccupant : DetailDisplaySection
{
    public virtual void Init(World world, FieldOccupant occupant)
    {
        Enable();
    }

    public abstract void UpdateUi(World world, FieldOccupant occupant);

    public abstract bool ShouldBeVisible(World world, FieldOccupant occupant);
}
