/*
 * Each UpdateUi checks both buttons and adds the pressed one's step to the occupant's stored
 * temperature, clamped to the building's range, then redraws the label. Init sets the buttons up
 * with -1 and +1.
 */
using TMPro;
using UnityEngine;

// Sets how much a climate control building warms or cools the ground in its radius, within its TemperatureControlRange.
public class ClimateControlSection : DetailDisplaySectionOccupant
{
    public ClimateControlButton DecreaseButton;
    public ClimateControlButton IncreaseButton;
    public TextMeshProUGUI TemperatureLabel;

    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);
        DecreaseButton.Init(-1);
        IncreaseButton.Init(1);
    }

    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        var range = occupant.Settings.Building.ClimateControl.TemperatureControlRange;
        // Button presses are read here rather than in a callback. Both buttons are checked in
        // turn, so a press of each in one update cancels out. Example: at 5 with range (-5, 5),
        // Increase gives 6, which is clamped to 5.
        foreach (var button in new[] { DecreaseButton, IncreaseButton })
        {
            if (button.Button.Pressed())
            {
                occupant.Cold->ClimateControlTemperature = (sbyte)Mathf.Clamp(
                    occupant.Cold->ClimateControlTemperature + button.ValueChange, range.x, range.y);
            }
        }

        var temperature = "MainScene/DetailDisplay/ClimateControl/Temperature".ToLocalized();
        // The format puts a sign on non-zero values: 3 shows as "+3", -2 as "-2" and 0 as "0".
        temperature = temperature.Localize("Value", occupant.Cold->ClimateControlTemperature.ToString("+0;-0;0"));
        TemperatureLabel.SetLocalizedString(temperature);
    }

    /// <summary>
    /// Visible only for finished buildings with the climate control function.
    /// </summary>
    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        if (occupant.Settings.Type != OccupantType.Building)
        {
            return false;
        }

        if (occupant.State != FieldOccupantState.Complete)
        {
            return false;
        }

        if (!occupant.HasFunction(BuildingFunction.ClimateControl))
        {
            return false;
        }

        return true;
    }
}
