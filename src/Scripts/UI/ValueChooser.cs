/*
 * Lets the user cycle through a list of boxed values of any type with left and right buttons or a
 * 1D axis, and shows the current one in ValueLabel, localizing enums and bools. Init must run
 * before UpdateUi or any value method, since it sets the list and the first selection. UpdateUi is
 * polled by the owner to drive the hover image, the scale tween, stepping with hold-to-repeat
 * timing, and the change flag. A language change re-translates the title and re-renders the
 * current value.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Class used for selecting specific value on horizontal choosing object. Could be container if values are not same type
/// </summary>
public class ValueChooser : Selectable
{
	public ExposedButton LeftButton;
	public ExposedButton RightButton;
	public InputActionReference Axis1DInput;

	public TextMeshProUGUI ValueLabel;
	public TextMeshProUGUI TypeLabel;

	public GameObject HoverImage;
	
	public GameObject ScaleGameObject;
	public float ScaleOnHover = 1.1f;

	public bool UseAutoNavigation = true;

	string _titleTerm;

	/// <summary>
	/// The List&lt;object&gt; overload of Init stores the caller's list itself, so later edits to
	/// that list show up here.
	/// </summary>
	List<object> _values;
	int _selectedIndex;

	/// <summary>
	/// Seconds the axis must be held before the next repeated step.
	/// </summary>
	const float _delay = 0.3f;

	bool _isSelected;
	bool _wasChanged;

	Tween _tween;
	/// <summary>
	/// Hold timer for the axis; a step happens only while it is zero or below.
	/// </summary>
	float _timeWaited;

	void Settings_OnLanguageChange() {
		if(!string.IsNullOrWhiteSpace(_titleTerm)) {
			if(TypeLabel != null) {
				TypeLabel.text = LocalizationManager.GetTermTranslation(_titleTerm);
			}
			SetSelectedIndex(_selectedIndex);
		}
	}

	/// <summary>
	/// Init value chooser with different types of values
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="titleTerm">Localization key</param>
	/// <param name="values"></param>
	public void Init<T>(string titleTerm, List<T> values) {
		// Cast boxes value types; SetSelectedValue later finds them through IndexOf, which
		// compares boxed values with Equals, so a boxed 3 matches another boxed 3.
		Init(titleTerm, values.Cast<object>().ToList());
	}

	/// <summary>
	/// Init value chooser with different types of values
	/// </summary>
	/// <param name="titleTerm">Localization key</param>
	/// <param name="values"></param>
	public void Init(string titleTerm, List<object> values) {
		_wasChanged = false;

		_values = values;

		_titleTerm = titleTerm;
		if(TypeLabel != null) {
			TypeLabel.text = LocalizationManager.GetTermTranslation(_titleTerm);
			// Falls back to the raw term when it has no translation.
			if(string.IsNullOrEmpty(TypeLabel.text)) {
				TypeLabel.text = titleTerm;
			}
		}

		SetSelectedIndex(0);

		// Arrow buttons are hidden when there is nothing to switch to, that is, with one value or
		// none.
		var canChangeValue = _values.Count > 1;
		LeftButton.SetActive(canChangeValue);
		RightButton.SetActive(canChangeValue);

		// Mode.None stops Selectable navigation from moving the selection to neighbouring
		// elements.
		if(!UseAutoNavigation) {
			Navigation nav = navigation;
			nav.mode = Navigation.Mode.None;
			navigation = nav;
		}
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

	void Hover(bool hover) {
		if(!interactable) {
			return;
		}

		if(ScaleGameObject != null) {
			// Kept in _tween so OnDisable can kill it and reset the scale.
			_tween = ScaleGameObject.transform.DOScale(hover ? ScaleOnHover : 1, 0.1f);
		}
	}

	/// <summary>
	/// Need to be invoked to make object interactable/update selected value from keyboard (could not depend on this)
	/// </summary>
	public void UpdateUi() {
		if(!interactable) {
			return;
		}

		if(HoverImage != null && HoverImage.activeInHierarchy != _isSelected) {
			// The hover image appears only if this is selected and a gamepad is connected.
			HoverImage.gameObject.SetActive(_isSelected && Gamepad.current != null);
		}

		// Negative axis means left, positive means right, and zero or no action means neither.
		var triggerValue = Axis1DInput != null ? Axis1DInput.action.ReadValue<float>() : 0;
		var leftPressed = triggerValue < 0;
		var rightPressed = triggerValue > 0;

		if(_isSelected) {
			// Holding right gives a step on the first frame (timer 0), then the timer grows by the
			// frame time and, once it passes 0.3s, is reset here so the next check steps again,
			// giving one step about every 0.3s.
			if(_timeWaited > _delay) {
				_timeWaited = 0;
			}

			LeftButton.ForceHover(leftPressed);
			RightButton.ForceHover(rightPressed);

			Hover(leftPressed | rightPressed);
		}

		if(LeftButton.Pressed() || (_isSelected && leftPressed)) {
			if(_timeWaited <= 0) {
				// Wraps around: with 3 values, index 0 becomes -1 and then 2.
				_selectedIndex--;
				if(_selectedIndex < 0) {
					_selectedIndex += _values.Count;
				}
				SetSelectedIndex(_selectedIndex);

				_wasChanged = true;
			}
		}
		if(RightButton.Pressed() || (_isSelected && rightPressed)) {
			if(_timeWaited <= 0) {
				// Wraps around: with 3 values, index 2 becomes 3 and then 0.
				_selectedIndex++;
				if(_selectedIndex >= _values.Count) {
					_selectedIndex -= _values.Count;
				}
				SetSelectedIndex(_selectedIndex);

				_wasChanged = true;
			}
		}

		// Releasing the axis resets the timer, so the next press steps at once; button presses
		// alone never advance it.
		if(leftPressed | rightPressed) {
			_timeWaited += Time.unscaledDeltaTime;
		} else {
			_timeWaited = 0;
		}
	}

	public void SetSelectedValue(object selected) {
		// IndexOf gives -1 for an unknown value, which makes GetSelectedValue return null and the
		// label empty.
		SetSelectedIndex(_values.IndexOf(selected));
	}

	public void SetSelectedIndex(int index) {
		_selectedIndex = index;

		var selectedVal = GetSelectedValue();
		if(ValueLabel != null) {
			// Plain ToString is the default; enums and bools then overwrite it with localized
			// text.
			ValueLabel.text = selectedVal != null ? selectedVal.ToString() : string.Empty;
			if(selectedVal is System.Enum selectedEnum) {
				ValueLabel.text = selectedEnum.ToLocalizedString(true);
			} else if(selectedVal is bool selectedBool) {
				ValueLabel.text = selectedBool.ToLocalizedString();
			}
		}
	}

	public object GetSelectedValue() {
		if(_selectedIndex < 0) {
			return null;
		}

		return _values[_selectedIndex];
	}

	public T GetSelectedValue<T>() {
		if(_selectedIndex < 0) {
			return default(T);
		}

		// Unboxing throws InvalidCastException unless T matches the stored type exactly.
		return (T)_values[_selectedIndex];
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

		//It's needed because animation doesn't finish on disable and stays in forward animation
		if(ScaleGameObject != null) {
			_tween?.Kill(false);
			ScaleGameObject.transform.localScale = Vector3.one;//So set scale to normal manually
		}

		if(HoverImage != null) {
			HoverImage.gameObject.SetActive(false);
		}

		// Clears the event system's selection so a disabled chooser does not stay selected.
		if(EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) {
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public bool WasChanged() {
		return _wasChanged;
	}

	/// <summary>
	/// Unlike TextInputField, no baseline is kept; only the flag is cleared.
	/// </summary>
	public void ResetChanged() {
		_wasChanged = false;
	}
}
