using UnityEngine;
using UnityEngine.UI;

// One warning icon of the status section: shows an occupant's error message, explained in its tooltip.
public class StatusIcon : MonoBehaviour
{
    public Image Icon;
    public UITooltip Tooltip;

    public void Init(ErrorMessage message)
    {
        Icon.sprite = Game.Settings.IconSettings.ErrorIcons[(int)message].UiIcon.Sprite;
        Tooltip.SetTooltip(Game.Settings.IconSettings.ErrorIcons[(int)message].Tooltip.ToString());
        gameObject.SetActive(true);
    }
}
