/*
 * Tooltip that shows a building's description and construction cost. Init fills it for one
 * building and moves it to the given position. UpdateUI then refreshes which cost entries are
 * missing while the tooltip is active.
 */
using TMPro;
using UnityEngine;

public class BuildingButtonTooltip : MonoBehaviour
{
	public TextMeshProUGUI BuildingDescription;
	public ResourceGrid BuildingCostGrid;
	public TextMeshProUGUI CostLabel;
	public TextMeshProUGUI MissingResourcesLabel;
	private OccupantSettings _buildingSettings;

	public void Init(World world, OccupantSettings occupantSettings, Vector2 position)
	{
		_buildingSettings = occupantSettings;
		HelperMethods.SetLocalizedString(BuildingDescription, _buildingSettings.Description.ToString());
		BuildingCostGrid.InitFromCost(world, _buildingSettings.Building.ConstructionCost);
		CostLabel.gameObject.SetActive(_buildingSettings.Building.ConstructionCost.Length != 0);
		gameObject.transform.position = position;
	}

	public void UpdateUI(World world)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		
		// Skips until Init has run at least once.
		if (_buildingSettings == null)
		{
			return;
		}
		// Missing entries are passed to the grid to mark them, and any missing entry shows the
		// missing-resources label.
		ResourceID[] missingResourceIDs = WorldUtil.GetMissingResourceIDs(world, _buildingSettings.Building.ConstructionCost);
		BuildingCostGrid.UpdateUiResourceAmount(world, missingResourceIDs);
		bool canAffordBuilding = missingResourceIDs.Length == 0;
		MissingResourcesLabel.gameObject.SetActive(!canAffordBuilding);
	}
}
