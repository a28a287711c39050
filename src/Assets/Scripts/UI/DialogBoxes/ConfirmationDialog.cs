/*
 * A Yes/No dialog. Show sets the title, the description and the callback. Update polls the
 * buttons, passes the answer to the callback and hides the dialog. ShowAndWait is a coroutine that
 * also makes the given panel non-interactive until an answer arrives, then makes it interactive
 * again.
 */
using System;
using System.Collections;
using TMPro;

public class ConfirmationDialog : CloseableUIComponent
{
	public TextMeshProUGUI TitleLabel;
	public TextMeshProUGUI DescriptionLabel;
	public ExposedButton YesButton;
	public ExposedButton NoButton;

	private bool _hasResult;
	private bool _result;
	private Action<bool> _action;

	public IEnumerator ShowAndWait(string title, string description, PanelBase panel, Action<bool> resultAction)
	{
		panel.SetInteractable(false);
		Show(true);
		HelperMethods.SetLocalizedString(TitleLabel, title);
		HelperMethods.SetLocalizedString(DescriptionLabel, description);
		_hasResult = false;
		_result = false;
		_action = resultAction;
		// Yields every frame until Update records an answer.
		while(_hasResult == false)
		{
			yield return true;
		}
		panel.SetInteractable(true);
	}

	public void Show(string title, string description, Action<bool> resultAction)
	{
		Show(true);
		HelperMethods.SetLocalizedString(TitleLabel, title);
		HelperMethods.SetLocalizedString(DescriptionLabel, description);
		_hasResult = false;
		_result = false;
		_action = resultAction;
	}

	public void Update()
	{
		// A Show call must come first so that _action is set. The callback runs before the dialog
		// is hidden.
		if (YesButton.Pressed())
		{
			_result = true;
			_hasResult = true;
			_action.Invoke(_result);
			Show(false);
		}
		else if (NoButton.Pressed())
		{
			_result = false;
			_hasResult = true;
			_action.Invoke(_result);
			Show(false);
		}

	}

	public override void Init(World world)
	{
	}

	public override void UpdateUi(World world)
	{
	}
}
