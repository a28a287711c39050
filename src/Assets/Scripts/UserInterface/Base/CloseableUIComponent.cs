// A UI component that can be shown and closed (panels, popups, dialogs, filters).
public abstract class CloseableUIComponent : UIComponent
{
    public virtual void Show(bool show)
    {
        gameObject.SetActive(show);
    }

    public virtual void Show(World world, bool show)
    {
        Show(show);
    }

    public virtual bool IsShown()
    {
        return gameObject.activeSelf;
    }
}
