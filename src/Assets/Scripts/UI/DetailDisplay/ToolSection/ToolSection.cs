/*
 * For complete buildings whose settings allow a tool and have tool use switched on, this shows the
 * tool resource, a usage checkbox and the productivity gain. Init seeds the checkbox from the
 * occupant's stored tool-usage flag. UpdateUi sends any checkbox change to FieldOccupantSystem. It
 * then colors the tool name by state: used and in stock, used but out of stock, or not used. The
 * efficiency text is shown only when the tool is both used and in stock.
 */
using I2.Loc;
using Pathfinding;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class ToolSection : DetailDisplaySectionOccupant
{
	public ResourceBox ToolDisplay;
	public Toggle Checkbox;
	public Color UsedColor;
	public Color NotUsedColor;
	public Color MissingResourceColor;
	public TextMeshProUGUI EfficiencyDisplay;

	private bool _usesTool;

	public override unsafe void Init(World world, FieldOccupant occupant)
	{
		ToolDisplay.InitCustomAmount(world, occupant.Settings.Building.Tool.Tool.ResourceID, 0);
		var efficiency = "MainScene/DetailDisplay/Tools/Efficiency".ToLocalized();
		var gain = occupant.Settings.Building.Tool.ToolProductivityGain;
		// The gain is a fraction: 0.25 becomes "25" in the localized template.
		efficiency = efficiency.Localize("Amount", (gain * 100).ToString("F0"));
		EfficiencyDisplay.text = efficiency;
		Checkbox.isOn = occupant.Cold->ToolUsageEnabled;
	}

	public override unsafe void UpdateUi(World world, FieldOccupant occupant)
	{
		var newValue = Checkbox.isOn;
		var currentValue = occupant.Cold->ToolUsageEnabled;
		// The toggle is sent only when the checkbox differs from the stored flag, not on every
		// frame.
		if(newValue != currentValue)
        {
			FieldOccupantSystem.ToggleToolUsage(world, occupant, newValue);
        }

		// Counts as in stock when the tool's slot at this building holds any amount above zero.
		var hasResource = ResourceSystem.GetResourceSlot(world, occupant.Position, occupant.Settings.Building.Tool.Tool.ResourceID)->Amount > 0;
		bool usesTool = FieldOccupantUtil.UsesTool(occupant);
		ToolDisplay.NameLabel.color = usesTool ? (hasResource ? UsedColor : MissingResourceColor) : NotUsedColor;
		EfficiencyDisplay.gameObject.SetActive(usesTool && hasResource);
	}

	public override bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		// _usesTool is a cached field that is only written here.
		_usesTool = occupant.Settings.Building.CanUseTool()&&occupant.Settings.Building.Tool.UseTool;
		if (occupant.Settings.Type == OccupantType.Building && occupant.State == FieldOccupantState.Complete&&_usesTool)
		{
			return true;
		}
		return false;
	}
}
