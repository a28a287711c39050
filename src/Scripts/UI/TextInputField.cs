/*
 * Wraps a TMP input field with a localized title and a hover image, and tracks whether its text
 * differs from a baseline. Init sets both the text and that baseline, UpdateUi is polled to sync
 * the hover image and recompute the change flag, and ResetChanged adopts the current text as the
 * new baseline. Selection only counts while a gamepad is the current input device. Title
 * translation is refreshed on language change while the component is enabled.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// User interface for getting text input from user and is selectable element in container
/// </summary>
public class TextInputField : Selectable
{
	public TextMeshProUGUI Title;
	public TMP_InputField InputField;
	public Image HoverImage;

	bool _isSelected;
	bool _wasChanged;
	string _oldValue;
	string _titleTerm;
	/// <summary>
	/// Subscribed in OnEnable and removed in OnDisable, so only enabled fields react to language
	/// changes.
	/// </summary>
	void Settings_OnLanguageChange() {
		if(!string.IsNullOrWhiteSpace(_titleTerm) && Title != null) {
			Title.SetLocalizedString(LocalizationManager.GetTermTranslation(_titleTerm));
		}
	}

	public void Init(string titleTerm, string text) {
		_titleTerm = titleTerm;
		_wasChanged = false;

		_oldValue = text;
		InputField.text = text;

		if(Title != null) {
			Title.SetLocalizedString(LocalizationManager.GetTermTranslation(titleTerm));
		}
	}

	/// <summary>
	/// For other devices base.OnSelect is skipped, so no selected state is applied and the hover
	/// image stays hidden.
	/// </summary>
	public override void OnSelect(BaseEventData eventData) {
		if(UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad) {//Only for gamepad
			base.OnSelect(eventData);
			_isSelected = true;
		}
	}

	public override void OnDeselect(BaseEventData eventData) {
		base.OnDeselect(eventData);
		_isSelected = false;
	}

	public string GetText() {
		return InputField.text;
	}

	public void SetText(string text) {
		_wasChanged = true;
		InputField.text = text;
	}

	public void UpdateUi() {
		if(HoverImage != null && HoverImage.IsActive() != _isSelected) {
			HoverImage.gameObject.SetActive(_isSelected);
		}

		// Recomputed on every call, so a flag set by SetText is replaced here by the plain text
		// comparison with the baseline.
		_wasChanged = _oldValue != InputField.text;
	}

	protected override void OnEnable() {
		base.OnEnable();
		if(GameSettings.Instance != null) {
			GameSettings.Instance.OnLanguageChange += Settings_OnLanguageChange;
		}

		if(EventSystem.current != null) {
			_isSelected = EventSystem.current.currentSelectedGameObject == gameObject;
		}
	}

	protected override void OnDisable() {
		base.OnDisable();
		if(GameSettings.Instance != null) {
			GameSettings.Instance.OnLanguageChange -= Settings_OnLanguageChange;
		}

		if(HoverImage != null) {
			HoverImage.gameObject.SetActive(false);
		}
	}
	public bool WasChanged() {
		return _wasChanged;
	}

	public string GetOldText() {
		return _oldValue;
	}

	public void ResetChanged() {
		_oldValue = InputField.text;
		_wasChanged = false;
	}
}
