/*
 * A coroutine shows the popup with its texts and waits frame by frame until Update sees the close
 * button pressed. It then hides the popup.
 */
using Shapes;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ErrorPopUp : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI DescriptionLabel;
    public ExposedButton CloseButton;

    private bool _isOpen;

    public IEnumerator Show(string title, string description)
    {
        gameObject.SetActive(true);
        HelperMethods.SetLocalizedString(Title, title);
        HelperMethods.SetLocalizedString(DescriptionLabel, description);
        _isOpen = true;
        while (_isOpen)
        {
            yield return true;
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Closing only clears the flag. The Show coroutine does the hiding on its next step.
    /// </summary>
    public void Update()
    {
        if (CloseButton.Pressed())
        {
            _isOpen = false;
        }
    }
}
