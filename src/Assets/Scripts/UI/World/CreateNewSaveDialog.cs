/*
 * Shows a yes/no dialog with a title and a description and reports the choice through a callback.
 * Show and ShowAndWait both fill the labels, reset the stored result and store the callback;
 * ShowAndWait is a coroutine that also yields every frame until a choice is made. Update checks
 * Yes before No, stores the result, calls the callback and then hides the dialog, which stops
 * further Update calls.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CreateNewSaveDialog : MonoBehaviour
{
    public Text TitleLabel;
    public Text DescriptionLabel;

    public ExposedButton YesButton;
    public ExposedButton NoButton;

    private bool _hasResult;
    private bool _result;
    private Action<bool> _action;


    public IEnumerator ShowAndWait(string title, string description, Action<bool> resultAction)
    {
        this.gameObject.SetActive(true);
        this.TitleLabel.text = title;
        this.DescriptionLabel.text = description;

        _hasResult = false;
        _result = false;
        _action = resultAction;

        while (!_hasResult)
        {
            yield return true;
        }
    }

    public void Show(string title, string description, Action<bool> resultAction)
    {
        this.gameObject.SetActive(true);
        this.TitleLabel.text = title;
        this.DescriptionLabel.text = description;

        _hasResult = false;
        _result = false;
        _action = resultAction;
    }

    public void Update()
    {
        if (this.YesButton.Pressed())
        {
            _result = true;
            _hasResult = true;
            _action.Invoke(_result);
            this.gameObject.SetActive(false);
        }
        else if (this.NoButton.Pressed())
        {
            _result = false;
            _hasResult = true;
            _action.Invoke(_result);
            this.gameObject.SetActive(false);
        }
    }
}
