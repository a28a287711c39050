/*
 * Fills a bar image by value relative to a maximum and can set a localized title and in-bar text;
 * the overloads differ only in which texts they touch.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    public Image ProgressBarImage;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI ProgressText;
    public int MaxValue;

    public void UpdateUi(string title, int maxValue, int value, string inbarText)
    {
        if (Title != null)
        {
            HelperMethods.SetLocalizedString(Title, title);
        }

        MaxValue = maxValue;
        // The fill is value divided by max, e.g. 3 of 4 gives 0.75; maxValue must be nonzero.
        ProgressBarImage.fillAmount = (1f / MaxValue) * value;

        if (ProgressText != null)
        {
            HelperMethods.SetLocalizedString(ProgressText, inbarText);
        }
    }

    public void UpdateUi(string title, int maxValue, int value)
    {
        if (Title != null)
        {
            HelperMethods.SetLocalizedString(Title, title);
        }

        MaxValue = maxValue;
        ProgressBarImage.fillAmount = (1f / MaxValue) * value;

        if (ProgressText != null)
        {
            // The raw value is printed with a percent sign and not converted, so it reads as a
            // true percentage only when maxValue is 100.
            ProgressText.text = value + "%";
        }
    }

    public void UpdateUi(int maxValue, int value)
    {
        MaxValue = maxValue;
        ProgressBarImage.fillAmount = (1f / MaxValue) * value;

        if (ProgressText != null)
        {
            ProgressText.text = value + "%";
        }
    }
}
