/*
 * Displays a need's title and status, with an optional description and a tooltip whose text is
 * stored by SetToolTip and read each time the tooltip is requested.
 */
using Assets.Scripts.HelperStructs;
using TMPro;
using UnityEngine;

public class NeedDisplay : MonoBehaviour
{
    public TextMeshProUGUI TitleLabel;

    public TextMeshProUGUI StatusLabel;

    [Header("Optional")] public TextMeshProUGUI DescriptionLabel;
    public UITooltip ToolTipTrigger;
    private string _toolTip;

    public void Init()
    {
        if (ToolTipTrigger != null)
        {
            // The tooltip calls back into ShowToolTip, so later SetToolTip calls change its text
            // without rebinding.
            ToolTipTrigger.TooltipRequested = ShowToolTip;
        }
    }

    public void SetStatus(int status, int toFulfill)
    {
        // Shows progress as a fraction, e.g. 3 and 5 give "3/5".
        StatusLabel.text = status + "/" + toFulfill;
    }
    public void SetStatus(string status)
    {
        StatusLabel.text = status;
    }

    public void SetDescription(string description)
    {
        // DescriptionLabel is optional, and the description is ignored when it is not assigned.
        if (DescriptionLabel != null)
        {
            DescriptionLabel.SetLocalizedString(description);
        }
    }

    public void SetToolTip(string toolTip)
    {
        _toolTip = toolTip;
    }

    private void ShowToolTip(UITooltip toolTip)
    {
        toolTip.SetTooltip(_toolTip);
    }
}
