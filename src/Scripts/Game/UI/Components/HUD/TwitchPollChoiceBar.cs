using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TwitchPollChoiceBar: MonoBehaviour
{
    public Image ProgressBarImage;

    public TextMeshProUGUI Title;

    public TextMeshProUGUI PercentageText;

    public Image WinnerHighlight;

    public void ShowWinner(bool win)
    {
        WinnerHighlight.gameObject.SetActive(win);
    }

    /// <summary>
    /// Updates the UI.
    /// </summary>
    /// <param name="choice">the choice title.</param>
    /// <param name="totalvotes">total amount of votes.</param>
    /// <param name="votes">amount of votes for this choice.</param>
    public void UpdateUi(string choice, int totalvotes,int votes)
    {
        if(Title != null)
            HelperMethods.SetLocalizedString(Title, choice);

        // Fill is votes / totalvotes. For example, 3 of 12 votes fills 0.25. The poll pop-up
        // passes a total of at least 1.
        ProgressBarImage.fillAmount = (1f / totalvotes) * votes;

        // "F0" rounds to a whole percent, so 1 of 3 votes shows "33".
        string percentage = (100f / totalvotes * votes).ToString("F0");
        PercentageText.text = votes + " votes (" + percentage +"%)";
    }
}
