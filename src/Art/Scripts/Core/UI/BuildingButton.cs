/*
 * One entry in the build panel for a single building. Init shows its name and icon, plus a "new"
 * background until research reports the building hovered. UpdateUI is called every frame by the
 * parent. It reports hover or focus so the parent can show the tooltip, clears the new marker on
 * first hover, flags missing resources, and starts placement when pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class BuildingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public TextMeshProUGUI BuildingName;
	public Image BuildingIcon;
	public ExposedButton BuildButton;
	public Image MissingResourcesBackground;
	public Image NewResearchedBackground;

	private OccupantSettings _buildingSettings;
	private bool _isHover;
	private bool _hoverAfterResearch;
	private BuildingDisplay _parentDisplay;

	public void Init(World world, OccupantSettings occupantSettings, BuildingDisplay parent)
	{
		_buildingSettings = occupantSettings;
		_parentDisplay = parent;
		HelperMethods.SetLocalizedString(BuildingName, _buildingSettings.Name.ToString());
		BuildingIcon.sprite = _buildingSettings.Icon;
		_isHover = false;
		_hoverAfterResearch = world.Research.IsHovered(occupantSettings);
		NewResearchedBackground.gameObject.SetActive(!_hoverAfterResearch);
	}

	public void UpdateUI(World world)
	{
		// A button selected through the event system counts as hovered, so focus alone can drive
		// the tooltip and clear the new marker.
		bool selected = EventSystem.current.currentSelectedGameObject == BuildButton.gameObject;
		HelperMethods.SetLocalizedString(BuildingName, _buildingSettings.Name.ToString());
		_parentDisplay.HoverBuilding(world, _buildingSettings, gameObject.transform.position, _isHover || selected);
		if (!_hoverAfterResearch && (_isHover || selected))
		{
			world.Research.SetHoveredStatus(_buildingSettings, true);
			NewResearchedBackground.gameObject.SetActive(false);
			_hoverAfterResearch = true;
		}

		ResourceID[] missingResourceIDs = WorldUtil.GetMissingResourceIDs(world, _buildingSettings.Building.ConstructionCost);
		bool canAffordBuilding = missingResourceIDs.Length == 0;
		MissingResourcesBackground.gameObject.SetActive(!canAffordBuilding);

		if (BuildButton.Pressed())
		{
			world.Input.Reset();

			world.Input.SelectedBuildableOccupant = _buildingSettings;
			// Roads use their own placement mode and every other building uses PlaceBuilding. The
			// panel then closes unless it is pinned.
			world.StateManager.ChangeInteractionMode(world, world.Input.SelectedBuildableOccupant.Building.HasFunction(BuildingFunction.Road) ? InteractionMode.PlaceRoad : InteractionMode.PlaceBuilding);
			if (!Game.SceneReferences.UIRoot.BuildingDisplay.GetPinned())
			{
				UISystem.ShowBuildingPanel(world, false);
			}
		}
	}
	
	/// <summary>
	/// Pointer hover is only stored here and is read on the next UpdateUI.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		_isHover = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_isHover = false;
	}
}
