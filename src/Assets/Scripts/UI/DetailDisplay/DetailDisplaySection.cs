using UnityEngine;

// One block of the detail display; its navigator joins the display's gamepad navigation.
public class DetailDisplaySection : MonoBehaviour
{
    public SelectableNavigator Navigator;

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public virtual bool UseNavigator()
    {
        return Navigator != null;
    }
}
