/*
 * Runs the build panel while the camera is in strategy mode. Category buttons pick a category, and
 * FillBuildingButtons rebuilds one BuildingButton per unlocked building. UpdateArrowButtonLogic
 * pages through those buttons seven at a time by sliding their container, keeping a page start per
 * category. Toolbar buttons switch the interaction mode to harvest, destroy or priority and show
 * the matching filter. Visibility is an Animator flag, and a pin saved in game settings keeps the
 * panel open.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;


public class BuildingDisplay : CloseableUIComponent
{
	public RectTransform CategoryButtonContainer;
	public RectTransform BuildingButtonContainer;
	public BuildingButtonTooltip BuildingToolTip;
	public ExposedButton RightButton;
	public Image RightResearchHighlight;
	public ExposedButton LeftButton;
	public Image LeftResearchHighlight;
	public ExposedButton MainButton;

	public BuildingButton BuildingButtonPrefab;

	public Animator Animator;

	public ExposedButtonListNavigator CategoryNavigator;
	public ExposedButtonListNavigator TypeNavigator;

	[System.NonSerialized]
	public BuildingCategoryButton SelectedCategory;

	public CollectionFilter CollectionFilter;
	public PriorityFilter PriorityFilter;
	public DeconstructionFilter DeconstructionFilter;

	[Header("Toolbar Buttons")]
	public ExposedButton HarvestToolButton;
	public ExposedButton DestroyToolButton;
	public ExposedButton PriorityToolButton;
	public ExposedButton PinButton;
	public ExposedButton TechTreeButton;

	private List<BuildingCategoryButton> _categoryButtons;
	private List<BuildingButton> _buildingButtons;
	/// <summary>
	/// Index of the first visible building button for each category. Paging moves it in steps of
	/// NumberOfBuildingButtons, and FillBuildingButtons resets it to 0.
	/// </summary>
	private Dictionary<BuildingCategory, int> _currentPositions;
	private BuildingCategory _currentCategory;
	private float _buildingButtonWidth;
	private const int NumberOfBuildingButtons = 7;
	private OccupantSettings _hoveredBuilding;
	/// <summary>
	/// Navigator selection seen on the previous paging check, used to tell whether the selection
	/// moved forward or back.
	/// </summary>
	private int _lastSelectedPosition = 0;
	
	public override void Init(World world) {
		_pinned = GameSettings.Instance.BuidlingMenuPinned;
		CategoryNavigator?.Init();
		_currentPositions = new Dictionary<BuildingCategory, int>();
		_buildingButtonWidth = BuildingButtonPrefab.GetComponent<RectTransform>().rect.width;
		_categoryButtons = new List<BuildingCategoryButton>();
		foreach (BuildingCategoryButton cat in CategoryButtonContainer.GetComponentsInChildren<BuildingCategoryButton>() ) {
			cat.Init();
			_categoryButtons.Add(cat);
			_currentPositions.Add(cat.Category, 0);
		}
		SelectedCategory = _categoryButtons.First();

		CollectionFilter.Init(world);
		PriorityFilter.Init(world);
		DeconstructionFilter.Init(world);

		FillBuildingButtons(world, SelectedCategory);
		BuildingToolTip.gameObject.SetActive(false);
		_hoveredBuilding = null;
		HideAllFilter(world);
		// Called while _deactivateUsingUiTime is still 0, so the panel starts hidden without
		// playing the close sound.
		Show(world,false);
	}
	
	public override void UpdateUi(World world) {
		if (world.CameraMovement.CameraMode != CameraMode.Strategy) {
			HideAllFilter(world);
			return;
		}

		bool isShown = IsShown();

		// IsUsingUI is released only once the panel is hidden and the 0.2 second window set by
		// Show has passed.
		if (world.Input.IsUsingUI && !isShown && Time.unscaledTime > _deactivateUsingUiTime)
		{
			world.Input.IsUsingUI = false;
		}

		// The &= can only clear the flag: the pause menu is blocked while the panel is shown and
		// not pinned.
		world.Input.CanShowPauseMenu &= !isShown || GetPinned();

		if (MainButton.Pressed()) {
			if (_currentCategory != SelectedCategory.Category) {
				FillBuildingButtons(world, SelectedCategory);
			}
			
			UISystem.ShowBuildingPanel(world, !isShown);
			isShown = !isShown;
		}

		UpdateToolButtons(world);

		if (PinButton.Pressed())
		{
			_pinned = !_pinned;
			GameSettings.Instance.BuidlingMenuPinned = _pinned;
			GameSettings.Instance.SaveSettings();
		}
		
		PinButton.Toggle(GetPinned());
		
		// Clearing _hoveredBuilding lets HoverBuilding show the tooltip again for the same
		// building after the panel reopens.
		if (!isShown) {
			BuildingToolTip.gameObject.SetActive(false);
			_hoveredBuilding = null;
		}
		
		if (!isShown) {
			return;
		}

		CategoryNavigator?.UpdateUI();
		foreach (BuildingCategoryButton cat in _categoryButtons) {
			if (cat.Button.Pressed()) {
				ChangeCategory(cat);
				FillBuildingButtons(world, cat);
			}
			cat.UpdateUI(world, SelectedCategory.Category);
		}
		
		// When the number of unlocked buildings in the selected category no longer matches the
		// button count, for example after research, the row is rebuilt.
		if (SelectedCategory.GetUnlockedBuildings(world).Length != _buildingButtons.Count) {
			FillBuildingButtons(world, SelectedCategory);
		}

		TypeNavigator?.UpdateUI();
		UpdateArrowButtonLogic();
		
		foreach (var button in _buildingButtons) {
			button.UpdateUI(world);
		}
		
		if (Game.Settings.GameActionSettings.ResetAction.action.triggered && !GetPinned())
		{
			UISystem.ShowBuildingPanel(world, false);
		}
		
		BuildingToolTip.UpdateUI(world);
	}

	private void UpdateToolButtons(World world)
	{
		bool disableCurrent = false;
		// At most one tool press is handled per frame: destroy is checked first, then harvest,
		// then priority.
		if (TechTreeButton.Pressed())
		{
			UISystem.ShowTechTree(world, !Game.SceneReferences.UIRoot.ResearchWindow.IsShown());
		}

		if (DestroyToolButton.Pressed()) {
			// Pressing a tool that is not active enters its mode and shows only its filter.
			// Pressing the active tool falls through to the reset to Standard below.
			if (!DestroyToolButton.IsToggled()) {
				world.Input.Reset();
				world.StateManager.ChangeInteractionMode(world, InteractionMode.DestructionTool);
				CollectionFilter.Show(world,false);
				DeconstructionFilter.Show(true);
				PriorityFilter.Show(false);
			} else {
				disableCurrent = true;
			}
		} else if (HarvestToolButton.Pressed())
		{
			if (!HarvestToolButton.IsToggled()) {
				world.Input.Reset();
				world.StateManager.ChangeInteractionMode(world, InteractionMode.CollectionTool);
				CollectionFilter.Show(world, true);
				DeconstructionFilter.Show(false);
				PriorityFilter.Show(false);
			}
			else {
				disableCurrent = true;
			}
		} else if (PriorityToolButton.Pressed())
		{
			if (!PriorityToolButton.IsToggled()) {
				world.Input.Reset();
				world.StateManager.ChangeInteractionMode(world, InteractionMode.Priority);
				CollectionFilter.Show(world,false);
				DeconstructionFilter.Show(false);
				PriorityFilter.Show(true);
			}
			else {
				disableCurrent = true;
			}
		}
		
		// A right click also cancels the active tool, unless a popup is open.
		if (disableCurrent || (UISystem.RightClickTriggered() && !PopUpComponent.AnyPopUpOpen())) {
			world.Input.Reset();
			world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
			HideAllFilter(world);
		}

		HarvestToolButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.CollectionTool);
		DestroyToolButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.DestructionTool);
		PriorityToolButton.Toggle(world.StateManager.GetCurrentMode() == InteractionMode.Priority);
		switch (world.StateManager.GetCurrentMode())
		{
			case InteractionMode.DestructionTool:
				DeconstructionFilter.UpdateUi(world);
				break;
			case InteractionMode.Priority:
				PriorityFilter.UpdateUi(world);
				break;
			case InteractionMode.CollectionTool:
				CollectionFilter.UpdateUi(world);
				break;
			default:
				HideAllFilter(world);
				break;
		}
	}

	private void HideAllFilter(World world)
	{
		CollectionFilter.Show(world, false);
		DeconstructionFilter.Show(false);
		PriorityFilter.Show(false);
	}

	private void FillBuildingButtons(World world, BuildingCategoryButton categoryButton) {
		// The category comes from SelectedCategory, so callers must set it first. That category's
		// page start restarts at 0.
		_currentCategory = SelectedCategory.Category;
		_buildingButtons = new List<BuildingButton>();
		_lastSelectedPosition = 0;
		_currentPositions[_currentCategory] = 0;
		TypeNavigator.Children.Clear();
		foreach (Transform child in BuildingButtonContainer) {
			GameObject.Destroy(child.gameObject);
		}
		var unlockedBuildings = categoryButton.GetUnlockedBuildings(world).ToList();
		var newlyResearchedBuildingIndex = new List<int>();

		for (var i = 0; i < unlockedBuildings.Count; i++)
		{
			// Buttons are created in unlock order, so button i, navigator child i and unlocked
			// building i all match.
			BuildingButton newButton = Instantiate(BuildingButtonPrefab, BuildingButtonContainer);
			newButton.Init(world, unlockedBuildings[i], this);
			_buildingButtons.Add(newButton);
			TypeNavigator.Children.Add(newButton.BuildButton);
			// Indices of buildings not yet hovered since research are passed straight to the arrow
			// logic to light the left and right highlights.
			if (!world.Research.IsHovered(unlockedBuildings[i]))
			{
				newlyResearchedBuildingIndex.Add(_buildingButtons.Count - 1);
			}
		}

		TypeNavigator.Init();
		TypeNavigator.SelectChild(_lastSelectedPosition,true);
		UpdateArrowButtonVisibility();
		UpdateArrowButtonLogic(newlyResearchedBuildingIndex);
	}

	private void UpdateArrowButtonLogic(List<int> indeciesNewlyResearched = null)
	{
		int selectedBuilding = TypeNavigator.GetSelectedIndex();

		// Pages forward on a right press, or when navigation moves the selection forward onto the
		// first slot of a later page. Example: with ten buttons and the selection moving from 6 to
		// 7, 7 % 7 is 0 and 6 < 7, so the page start goes from 0 to 7.
		if ((RightButton.Pressed()) || selectedBuilding >= NumberOfBuildingButtons && selectedBuilding % NumberOfBuildingButtons == 0 && _lastSelectedPosition < selectedBuilding) {
			_currentPositions[_currentCategory] = _currentPositions[_currentCategory] + NumberOfBuildingButtons;
		} else if (LeftButton.Pressed() || (selectedBuilding >= 0 && selectedBuilding % NumberOfBuildingButtons == NumberOfBuildingButtons-1 && _lastSelectedPosition > selectedBuilding) && _currentPositions[_currentCategory] > 0) {
			_currentPositions[_currentCategory] = _currentPositions[_currentCategory] - NumberOfBuildingButtons;
		} 

		if (indeciesNewlyResearched == null)
		{
			indeciesNewlyResearched = new List<int>();
			for (var i = 0; i < _buildingButtons.Count; i++)
			{
				if (_buildingButtons[i].NewResearchedBackground.IsActive())
				{
					indeciesNewlyResearched.Add(i);
				}
			}
		}
	
		// The right highlight lights when a newly researched building lies past the visible page,
		// and the left one when it lies before it.
		RightResearchHighlight.gameObject.SetActive(indeciesNewlyResearched.Any(i => i >= _currentPositions[_currentCategory] + NumberOfBuildingButtons));
		LeftResearchHighlight.gameObject.SetActive(indeciesNewlyResearched.Any(i => i < _currentPositions[_currentCategory]));

		_lastSelectedPosition = selectedBuilding;
		// Slides the row left by one button width per hidden button. With a width of 100 and a
		// page start of 7, the x position becomes -700.
		BuildingButtonContainer.anchoredPosition3D = new Vector3(-_currentPositions[_currentCategory] * _buildingButtonWidth, BuildingButtonContainer.anchoredPosition3D.y, BuildingButtonContainer.anchoredPosition3D.z);
		UpdateArrowButtonVisibility();
	}

	private void UpdateArrowButtonVisibility()
	{
		if (_buildingButtons.Count <= NumberOfBuildingButtons)
		{
			LeftButton.interactable = false;
			RightButton.interactable = false;
		}
		else
		{
			LeftButton.interactable = _currentPositions[_currentCategory] > 0;
			// Example: ten buttons with a page start of 7 leave 3, which is not more than 7, so
			// the right arrow is disabled.
			RightButton.interactable = _buildingButtons.Count - _currentPositions[_currentCategory] > NumberOfBuildingButtons;
		}
	}
	
	private void ChangeCategory(BuildingCategoryButton category) {
			SelectedCategory = category;
	}
	
	public override bool IsShown()
	{
		return !Animator.GetBool("isHidden");
	}

	internal bool _pinned;
	
	internal bool GetPinned()
	{
		// The pin applies only with keyboard and mouse. With a gamepad the panel behaves as
		// unpinned.
		return _pinned && UISystem.GetCurrentInputDeviceType() == InputDeviceType.KeyboardMouse;
	}
	
	private float _deactivateUsingUiTime;

	public override void Show(World world, bool show)
	{
		var i = !show;

		Animator.SetBool("isHidden", i);

		if (i)
		{
			if (world.StateManager.GetCurrentMode() == InteractionMode.UI)
			{
				world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
			}

			// Detects if this is during initialization
			if (_deactivateUsingUiTime > 0)
			{
				AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.BuildingMenuCloseSound, transform.position);
			}
			
			// Starts the 0.2 second window after which UpdateUi releases IsUsingUI. A value above
			// 0 afterwards also marks initialization as done.
			_deactivateUsingUiTime = Time.unscaledTime + 0.2f;
		}
		else
		{
			int c = -1;
			int d = -1;
			while (c < 0 && ++d < _categoryButtons.Count)
			{
				if (_categoryButtons[d].Category == SelectedCategory.Category)
				{
					c = d;
				}
			}

			// Focus goes to the selected category's index among the buttons, or to 0 if none
			// matches.
			CategoryNavigator.SelectChild(c < 0 ? 0 : c, true);

			// Only a gamepad takes UI focus and switches to UI mode; keyboard and mouse keep the
			// current mode.
			world.Input.IsUsingUI = UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad;
			if (world.Input.IsUsingUI)
			{
				world.StateManager.ChangeInteractionMode(world, InteractionMode.UI);
			}
			AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.BuildingMenuOpenSound, transform.position);
		}

		CategoryNavigator.enabled = show;
		TypeNavigator.enabled = show;
	}

	public void HoverBuilding(World world, OccupantSettings buildingSettings, Vector2 buttonPosition, bool isHover)
	{
		if (isHover) 
		{
			// The tooltip is re-initialized only when a different building becomes hovered, and
			// only for buttons to the right of the container's origin. It takes the button's x and
			// keeps its own y.
			if (buildingSettings != _hoveredBuilding && buttonPosition.x > BuildingButtonContainer.transform.position.x) {
				_hoveredBuilding = buildingSettings;
				BuildingToolTip.gameObject.SetActive(true);
				BuildingToolTip.Init(world, buildingSettings, new Vector2(buttonPosition.x, BuildingToolTip.transform.position.y));	
			}
		} 
		else if (buildingSettings == _hoveredBuilding) 
		{
			_hoveredBuilding = null;
			BuildingToolTip.gameObject.SetActive(false);
		}
	}
}
