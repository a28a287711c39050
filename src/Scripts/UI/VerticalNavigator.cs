/// <summary>
/// Vertical container script, selects only one selectable child to be interactable at a time. 
/// </summary>
public class VerticalNavigator : TNavigator<SelectableNavigator>
{
	/// <summary>
	/// Every child is initialised and then disabled before base.Init, so only the child that Select
	/// enables stays active.
	/// </summary>
	public override void Init() {
		for(int i = 0; i < Children.Count; i++) {
			var child = Children[i];
			child.Init();
			child.enabled = false;
		}
		base.Init();
	}

	protected override void OnDeselected(SelectableNavigator todeselect) {
		todeselect.enabled = false;
	}

	/// <summary>
	/// Base calls this only for gamepad input; the child is enabled and re-initialised each time it
	/// becomes current.
	/// </summary>
	protected override void OnSelectable(SelectableNavigator toSelect) {
		toSelect.enabled = true;
		toSelect.Init();
	}

	public override void UpdateUI() {
		base.UpdateUI();

		if(Children.Count > 0) {
			// Only the selected child gets the per-frame update, so inactive rows ignore input.
			Children[GetSelectedIndex()].UpdateUI();
		}
	}

	protected override void OnTrigger(SelectableNavigator toTrigger) {
		toTrigger.SelectChild(toTrigger.GetSelectedIndex());
	}

	void OnDisable() {
		for(int i = 0; i < Children.Count; i++) {
			var child = Children[i];
			child.enabled = false;
		}
	}

	void OnEnable() {
		Select();
	}

	public override bool CanSelectChild(SelectableNavigator child) {
		return child.gameObject.activeInHierarchy;
	}
}
