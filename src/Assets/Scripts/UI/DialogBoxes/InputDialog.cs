/*
 * A text-input dialog. Show puts the default text either into the field or into a separate label,
 * depending on defaultAsInput, and focuses the field when an event system exists. Update enables
 * Yes only while the text is not blank. Either button passes the choice and the current text to
 * the callback and then hides the dialog.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class InputDialog : MonoBehaviour
{
	public TextMeshProUGUI TitleLabel;
	public TMP_InputField InputField;
	public TextMeshProUGUI DefaultLabel;
	public ExposedButton YesButton;
	public ExposedButton NoButton;

	private bool _hasResult;
	private bool _result;
	private Action<bool, string> _action;

	public void Show(string title, string defaultText, bool defaultAsInput, Action<bool, string> resultAction)
	{
		gameObject.SetActive(true);
		if(defaultAsInput)
		{
            InputField.text = defaultText;
            DefaultLabel.text = string.Empty;
        }
		else
		{
            InputField.text = string.Empty;
			DefaultLabel.text = defaultText;
        }
        HelperMethods.SetLocalizedString(TitleLabel, title);
        // Focus is skipped when no event system is present.
        if (EventSystem.current != null)
        {
			EventSystem.current.SetSelectedGameObject(InputField.gameObject);
		}
        _hasResult = false;
        _result = false;
        _action = resultAction;
	}

	public void Update()
	{
		YesButton.interactable = !string.IsNullOrWhiteSpace(InputField.text);
		if (YesButton.Pressed())
		{
			_result = true;
			_hasResult = true;
			_action.Invoke(_result, InputField.text);
			gameObject.SetActive(false);
		}
		else if (NoButton.Pressed())
		{
			_result = false;
			_hasResult = true;
			// The current text is passed even when the player presses No.
			_action.Invoke(_result, InputField.text);
			gameObject.SetActive(false);
		}
	}
}
