/*
 * One row in the decision outcome list: an icon, a name, and a count, with the name and count
 * colored by the negative flag. Init may be called again on the same row. The tooltip component is
 * attached only once, and it reads _toolTipText when asked, so a later Init changes the tooltip
 * text.
 */
using Assets.Scripts.Atlas.Models.Data;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OutcomeUI : MonoBehaviour
{
    public Image Image;
    public TextMeshProUGUI CountLabel;
    public TextMeshProUGUI NameLabel;
    public GameObject ToolTipTarget;

    public Color NormalColor;
    public Color NegativeColor;
    
    private string _toolTipText;
    private UITooltip _toolTip;


    public void Init(World world, Sprite icon, string text, string tooltip, int count, bool showPlusMinus, bool negative)
    {
        Image.sprite = icon;

        NameLabel.SetLocalizedString(text);
        _toolTipText = tooltip;

        NameLabel.color = negative ? NegativeColor : NormalColor;
        CountLabel.color = negative ? NegativeColor : NormalColor;

        string formattedValue = "";

        // Examples: count 5 with signs shows "+ 5", and count -3 shows "- 3". Count 0 shows an
        // empty label in both modes.
        int value = Mathf.Abs(count);

        if (showPlusMinus)
        {
            if (count > 0) formattedValue = value.ToString("'+' ##");
            else if (count < 0) formattedValue = value.ToString("'-' ##");
        }
        else
        {
            if (count != 0) formattedValue = value.ToString();
        }

        CountLabel.SetLocalizedString(formattedValue);

        // The null check keeps repeated Init calls from reassigning the tooltip callback; rows
        // without a ToolTipTarget get no tooltip.
        if (_toolTip == null && ToolTipTarget != null)
        {
            _toolTip = ToolTipTarget.gameObject.GetOrAddComponent<UITooltip>();
            _toolTip.TooltipRequested = SetToolTipString;
        }
    }

    private void SetToolTipString(UITooltip obj)
    {
        obj.SetTooltip(_toolTipText);
    }
}
