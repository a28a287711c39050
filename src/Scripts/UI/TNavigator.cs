using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Base for a row or column of children where one index is selected and left/right input moves it.
/// Subclasses decide what selecting, deselecting and triggering a child means.
/// </summary>
public abstract class TNavigator<T> : MonoBehaviour
{
	public InputActionReference LeftAction; //Button or Key
	public InputActionReference RightAction;//Button or Key

	public Image LeftActionImage;//Icon
	public Image RightActionImage;//Icon

	public bool TriggerOnSelect;

	public bool ChildrenSelectable = true;
	public bool LoopSelection = true;

	public T FirstSelected;
	int _firstselectedId = -1;

	int _selected;

	public List<T> Children;

	InputDeviceType _inputDeviceType;

	bool _leftTriggered, _rightTriggered;

	protected abstract void OnSelectable(T toSelect);

	protected abstract void OnDeselected(T todeselect);

	protected abstract void OnTrigger(T toTrigger);

	/// <summary>
	/// Invoked if navigator checks for child is selectable or not
	/// </summary>
	public abstract bool CanSelectChild(T child);

	public int GetSelectedIndex() {
		return _selected;
	}

	/// <summary>
	/// Out-of-range indices only wrap when LoopSelection is on; otherwise nothing changes and false
	/// is returned. ignoreRestrictions skips CanSelectChild.
	/// </summary>
	public bool SelectChild(int index, bool ignoreRestrictions = false) {
		if(index < 0 || index >= Children.Count) {
			//If index is outside child range
			if(LoopSelection) {
				if(index < 0) {
					// Any negative index jumps to the last child rather than wrapping by modulo:
					// with 4 children, -3 becomes 3, while 5 becomes 1.
					index = Children.Count - 1;
				} else {
					index %= Children.Count;
				}
			} else {
				return false;
			}
		}

		if(ignoreRestrictions || CanSelectChild(Children[index])) {
			_selected = index;
			Select();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Finds child to be selected and selects it
	/// </summary>
	public virtual void Init() {
		if(FirstSelected != null && Children != null) {
			//If FirstSelected is not null, find it's index
			for(var i = 0; i < Children.Count; i++) {
				// There is no break, so if FirstSelected appears more than once the last match
				// wins.
				if(Children[i].Equals(FirstSelected)) {
					_firstselectedId = i;
				}
			}
		}

		_inputDeviceType = UISystem.GetCurrentInputDeviceType();

		SetSpriteOfAction(LeftActionImage, LeftAction, _inputDeviceType);
		SetSpriteOfAction(RightActionImage, RightAction, _inputDeviceType);

		// With no FirstSelected, searching right from -1 yields the first selectable child
		// starting at index 0; if none is selectable, index 0 is kept anyway.
		_selected = _firstselectedId < 0 ? GetNextSelectableChildIndex(false, -1) : _firstselectedId;//Find selected index
		if(_selected < 0) {
			_selected = 0;
		}

		if(enabled) {
			Select();//Initial selection
		}
	}

	/// <summary>
	/// Presses are latched into flags here so a press in any frame survives until UpdateUI consumes
	/// it. With one child or none there is nothing to move to.
	/// </summary>
	void Update() {
		if(Children.Count > 1) {
			//Use input action directly instead of proxy action to check is it triggered in the whole frame
			if(LeftAction != null && LeftAction.action.triggered) {
				_leftTriggered = true;
			}
			if(RightAction != null && RightAction.action.triggered) {
				_rightTriggered = true;
			}
		}
	}

	public virtual void UpdateUI() {
		int direction = 0;

		if(_leftTriggered) {
			direction = -1;
		}
		// If both sides were pressed since the last UpdateUI, right wins.
		if(_rightTriggered) {
			direction = 1;
		}

		// Flags are cleared on every call so each press moves at most one step.
		_leftTriggered = false;
		_rightTriggered = false;

		var newInputDeviceType = UISystem.GetCurrentInputDeviceType();//Check device type
		if(_inputDeviceType != newInputDeviceType) {//Device changed
			_inputDeviceType = newInputDeviceType;
			SetSpriteOfAction(LeftActionImage, LeftAction, _inputDeviceType);
			SetSpriteOfAction(RightActionImage, RightAction, _inputDeviceType);
		}

		//If anything to select, if component is enabled, if index is right

		if(Children.Count > 0 && enabled && _selected >= 0) {
			// Also moves when the current child stopped being selectable, even without input;
			// direction 0 searches to the right.
			if(direction != 0 || !CanSelectChild(Children[_selected])) {
				int nextIndex = GetNextSelectableChildIndex(direction < 0, _selected);
				// Equal to _selected or -1 means no other child can be selected, so the current
				// one is not deselected.
				if(nextIndex != _selected && nextIndex >= 0) {//If next selectable child
					if(ChildrenSelectable) {
						OnDeselected(Children[_selected]);
					}
					_selected = nextIndex;
					Select();//Select child
				}
			}
		}
	}

	protected void Select() {
		if(Children == null || Children.Count == 0 || _selected < 0) {
			return;
		}

		if(Children[_selected] != null) {
			// Children are only made visible/selectable under gamepad input, while triggering
			// happens for any device.
			if(ChildrenSelectable && _inputDeviceType == InputDeviceType.Gamepad) {
				OnSelectable(Children[_selected]);//Make selected child visible/selectable
			}
			if(TriggerOnSelect) {
				OnTrigger(Children[_selected]);//Trigger child
			}
		}
	}

	/// <summary>
	/// The binding is looked up by a group named after the InputDeviceType value, so control scheme
	/// group names must match those enum names.
	/// </summary>
	void SetSpriteOfAction(Image image, InputAction inputAction, InputDeviceType inputType) {
		if(image == null) {
			return;
		}

		int actionIndex = inputAction.GetBindingIndex(InputBinding.MaskByGroup(inputType.ToString()));
		bool actionExists = false;

		if(actionIndex >= 0) {
			var binding = inputAction.bindings[actionIndex];
			var sprite = UISystem.GetDeivceInputSprite(binding.path);

			if(sprite != null) {
				image.sprite = sprite;
				image.SetNativeSize();
				actionExists = true;
			}
		}

		image.gameObject.SetActive(actionExists && Children.Count > 0);//Hide if there are no children or the device doesn't have proper key
	}
	/// <summary>
	/// Returns -1 when nothing can be selected. A currentIndex of -1 starts the search at index 0
	/// going right.
	/// </summary>
	public int GetNextSelectableChildIndex(bool leftDirection, int currentIndex) {
		if(Children.Count == 0 || currentIndex >= Children.Count) {//If nothing to select or input index is larger or equal to count
			return -1; 
		}

		int ind = currentIndex;

		if(LoopSelection) {
			// Stepping by Count-1 is a step left that keeps the index non-negative: with 5
			// children, (0 + 4) % 5 = 4.
			int stepSize = leftDirection ? Children.Count - 1 : 1;

			// Starting at -1 makes tries reach Count only after all Count positions, the current
			// one included, failed CanSelectChild.
			int tries = -1;
			do {
				ind = (ind + stepSize) % Children.Count;
				tries++;
			} while (tries < Children.Count && !CanSelectChild(Children[ind]));

			if(tries == Children.Count) {//If there are no selectable
				ind = (currentIndex >= 0 && CanSelectChild(Children[currentIndex])) ? currentIndex : -1;//Get back to current or -1 if current is not selectable
			}
		} else {//Not looping
			// Without looping the search stops at either end; it then stays on the current child
			// if that is still selectable, otherwise returns -1.
			int stepSize = leftDirection ? -1 : 1;
			do {
				ind += stepSize;
			} while (ind >= 0 && ind < Children.Count && !CanSelectChild(Children[ind]));//Take next child, until there is no more children or child is selectable

			if(ind < 0 || ind == Children.Count) {//If currentInd is outside children
				ind = (currentIndex >= 0 && CanSelectChild(Children[currentIndex])) ? currentIndex : -1;//Same as above
			}
		}

		return ind;
	}
}
