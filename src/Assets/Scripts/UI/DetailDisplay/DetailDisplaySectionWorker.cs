// A detail display section about the selected villager.
public abstract class DetailDisplaySectionWorker : DetailDisplaySection
{
    public virtual void Init(World world, Worker worker)
    {
        Enable();
    }

    public abstract void UpdateUi(World world, Worker worker);

    public abstract bool ShouldBeVisible(World world, Worker worker);
}
