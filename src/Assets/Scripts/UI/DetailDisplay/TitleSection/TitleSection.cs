/*
 * Shows a title and a description, and hides the description line when its text is empty or only
 * whitespace.
 */
using TMPro;
using UnityEngine;

public class TitleSection : DetailDisplaySection
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI Description;

    public void Init(string title, string description)
    {
        Enable();
        Name.text = title;
        Description.text = description;
        Description.gameObject.SetActive(!string.IsNullOrWhiteSpace(description));
    }
}
