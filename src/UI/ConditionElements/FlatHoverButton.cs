/*
 * Button with an optional hover object whose Text label is filled from the button's tooltip text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlatHoverButton : MonoBehaviour
{
    public ExposedButton Button;
    public GameObject HoverObject;
    public Text Text;

    public void Init()
    {
        var tooltip = Button.GetTooltip();
        // The label is optional; without it or a tooltip, Init does nothing.
        if (tooltip != null && Text != null)
        {
            Text.text = tooltip.TooltipText;
        }
    }
}
