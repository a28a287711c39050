using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// User interface needed for getting float values (volume sliders for example)
/// </summary>
public class ValueSlider : Selectable
{
	public ExposedSlider Slider;
	public TextMeshProUGUI Title;
	public TextMeshProUGUI ProgressText;
	public Image HoverImage;

	public InputActionReference Axis1DAction;

	bool _showPercentage;

	bool _isSelected;
	bool _wasChanged;

	float _hundredPercent;
	float _oldValue;

	string _titleTerm;
	float _timeDiff;
	const float _delay = 0.3f;

	void Settings_OnLanguageChange() {
		if(!string.IsNullOrWhiteSpace(_titleTerm) && Title != null) {
			Title.SetLocalizedString(LocalizationManager.GetTermTranslation(_titleTerm));
		}
	}

	/// <summary>
	/// Init slider
	/// </summary>
	/// <param name="titleTerm">Localization key</param>
	/// <param name="min"></param>
	/// <param name="max"></param>
	/// <param name="value"></param>
	/// <param name="showPercentage">If that is true progress text will show percentage value (default format is value/maxValue)</param>
	public void Init(string titleTerm, float min, float max, float value, bool showPercentage) {
		_titleTerm = titleTerm;
		_wasChanged = false;

		Slider.wholeNumbers = false;
		Slider.minValue = min;
		Slider.maxValue = max;
		Slider.value = value;
		_oldValue = value;

		if(Title != null) {
			Title.SetLocalizedString(LocalizationManager.GetTermTranslation(titleTerm));
		}

		_showPercentage = showPercentage;

		_hundredPercent = -1;
	}

	/// <summary>
	/// Init slider
	/// </summary>
	/// <param name="titleTerm">Localization key</param> 
	/// <param name="min"></param>
	/// <param name="max"></param>
	/// <param name="hundredPercent">Used for percentage calculator (i.e. if max value is 250 but progress is only out of 100, hundredPercent will be 100) </param>
	/// <param name="value"></param>
	/// <param name="wholeNumbers">Round float value to integer</param>
	/// <param name="showPercentage">If that is true progress text will show percentage value (default format is value/maxValue)</param>
	public void Init(string titleTerm, float min, float max, float hundredPercent, float value, bool wholeNumbers = false, bool showPercentage = true) {
		_titleTerm = titleTerm;
		_wasChanged = false;

		Slider.wholeNumbers = wholeNumbers;
		Slider.minValue = min;
		Slider.maxValue = max;
		Slider.value = value;
		_hundredPercent = hundredPercent;
		_oldValue = value;

		if(Title != null) {
			Title.SetLocalizedString(LocalizationManager.GetTermTranslation(_titleTerm));
		}

		_showPercentage = showPercentage;
	}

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

	public float GetValue() {
		return Slider.value;
	}

	public void SetValue(float value) {
		_wasChanged = true;
		Slider.SetValueWithoutNotify(value);
	}

	public void UpdateUi() {
		// The flag is only raised here, never cleared; it stays set while the value differs from
		// _oldValue, including after ResetChanged.
		if(!Mathf.Approximately(_oldValue, GetValue())) {
			_wasChanged = true;
		}

		if(HoverImage != null && HoverImage.IsActive() != _isSelected) {
			HoverImage.gameObject.SetActive(_isSelected);
		}

		if(_isSelected && Axis1DAction != null) {
			var triggerValue = Axis1DAction.action.ReadValue<float>();
			if(!Mathf.Approximately(triggerValue, 0)) {
				_wasChanged = true;

				Slider.ForcePressedState(true);

				// The first frame of a press steps by 1 for whole numbers or by 0.01 otherwise.
				if(_timeDiff <= 0) {//Action has just been triggered
					SetValue(Slider.value + (Mathf.Sign(triggerValue) * (Slider.wholeNumbers ? 1f : 0.01f)));
				}

				_timeDiff += Time.unscaledDeltaTime;

				// After 0.3 s of holding, whole numbers move 1 per frame and floats move
				// triggerValue per second, so a full push of 1.0 adds 1.0 each second.
				if(_timeDiff >= _delay) {//Action has been held for at least the delay
					SetValue(Slider.value + (Slider.wholeNumbers ? Mathf.Sign(triggerValue) : (triggerValue * Time.unscaledDeltaTime)));
				}
			} else {
				_timeDiff = 0;
				Slider.ForceHoverState(true);
			}
		} else {
			Slider.ForceHoverState(false);
			_timeDiff = 0;
		}

		// Example with min 0, max 250, hundredPercent 100: one percent is 1, so a value of 150
		// shows 150%. With min 0, max 1 and no hundredPercent, 0.505 shows 51% because CeilToInt
		// rounds up.
		if(_showPercentage) {
			float dif;

			if(_hundredPercent > 0) {
				dif = _hundredPercent - Slider.minValue;
			} else {
				dif = Slider.maxValue - Slider.minValue;
			}

			float hundredPercent = dif / 100;
			int percentage = Mathf.CeilToInt(Slider.value / hundredPercent);

			ProgressText.text = percentage.ToString() + "%";
		} else {
			ProgressText.text = Slider.value.ToString() + "/" + Slider.maxValue.ToString();
		}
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

		// Releases the forced pressed state so the slider does not come back pressed when
		// re-enabled.
		Slider.ForcePressedState(false);
	}

	public bool WasChanged() {
		return _wasChanged;
	}

	public float GetOldValue() {
		return _oldValue;
	}

	public void ResetChanged() {
		_wasChanged = false;
	}
}
