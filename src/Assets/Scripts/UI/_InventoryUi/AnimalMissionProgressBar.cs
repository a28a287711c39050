/*
 * Shows a fill-based progress bar together with either a text or a warning label, or with a
 * whole-number percentage of MaxValue.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AnimalMissionProgressBar : MonoBehaviour
{
    public Image ProgressBarImage;
    public Image Icon;
    public TextMeshProUGUI ProgressText;
    public TextMeshProUGUI WarningText;
    public int MaxValue;

    public void UpdateUi(string text, float percentage, bool isWarning)
    {
        ProgressBarImage.fillAmount = percentage;

        // The same text goes to exactly one of the two labels, and the other label is cleared.
        if (ProgressText != null)
        {
            ProgressText.SetLocalizedString(isWarning ? string.Empty : text);
        }

        if (WarningText != null)
        {
            WarningText.SetLocalizedString(isWarning ? text : string.Empty);
        }
    }


    public void UpdateUi(float percentage)
    {
        ProgressBarImage.fillAmount = percentage;

        if (ProgressText != null)
        {
            ProgressText.isRightToLeftText = false;
            // A percentage of 0.456 with a MaxValue of 100 shows 45%. GetValue reads the same
            // floored figure back from the fill.
            ProgressText.text = (Mathf.FloorToInt(percentage * MaxValue)).ToString() + "%";
        }

        if (WarningText != null)
        {
            WarningText.SetLocalizedString(string.Empty);
        }
    }


    public int GetValue()
    {
        return Mathf.FloorToInt(ProgressBarImage.fillAmount * MaxValue);
    }
}
