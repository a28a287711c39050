/*
 * A category tab of the build panel. Init sets its tooltip and, on the first call only, caches the
 * category's buildings sorted by OrderInCategory; later calls reuse that array.
 * GetUnlockedBuildings filters the cache by research and keeps the same order. Both it and
 * UpdateUI need Init to have run first.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BuildingCategoryButton : MonoBehaviour
{
	public BuildingCategory Category;
	public ExposedButton Button;
	public Image NewlyResearchedBackground;
	private OccupantSettings[] _categoryBuildings;

	public void Init()
	{
		Button.Toggle(false);

		var tooltip = Button.GetTooltip();
		if (tooltip != null)
		{
			tooltip.TooltipRequested = t => { tooltip.SetTooltip(HelperMethods.ToLocalizedString(Category, true)); };
		}

		if (_categoryBuildings != null)
		{
			return;
		}

		_categoryBuildings =
			GetOccupantSettingsSorted(Game.Settings.OccupantSettings.Where(o =>
				o.Type == OccupantType.Building && o.Building.BuildCategory == Category)).ToArray();
	}

	private IEnumerable<OccupantSettings> GetOccupantSettingsSorted(IEnumerable<OccupantSettings> buildings)
	{
		return buildings.OrderBy(a => a.Building.OrderInCategory);
	}

	public OccupantSettings[] GetUnlockedBuildings(World world)
	{
		OccupantSettings[] unlockedBuildings = _categoryBuildings.Where(b => world.Research.IsUnlocked(b)).ToArray();
		return unlockedBuildings;
	}

	public void UpdateUI(World world, BuildingCategory selectedCategory)
	{
		Button.Toggle(selectedCategory == Category);
		// Counts every cached building of the category, unlocked or not, that research has not
		// marked hovered. A single one is enough to show the marker.
		bool showUnlockIcon = _categoryBuildings.Count(b => !world.Research.IsHovered(b)) > 0;
		NewlyResearchedBackground.gameObject.SetActive(showUnlockIcon);
	}
}
