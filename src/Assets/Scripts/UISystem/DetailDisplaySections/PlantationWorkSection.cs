/*
 * Two toggle buttons decide whether a finished plantation building harvests, plants, or does both.
 * Init copies both flags from the occupant's cold data. On a press, UpdateUi flips one flag, turns
 * the other back on if both would be off, and pushes both flags to FieldOccupantSystem. It then
 * redraws the button toggles and label colours.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlantationWorkSection : DetailDisplaySectionOccupant
{
    public ExposedButton AllowHarvestButton;
    public ExposedButton AllowPlantButton;
    public TMPro.TextMeshProUGUI PlantText;
    public TMPro.TextMeshProUGUI HarvestText;
    public Color ActivatedColor;
    public Color DeactivatedColor;

    /// <summary>
    /// These initial true values are replaced in Init by CollectionEnabled and PlantationEnabled.
    /// </summary>
    private bool _shallHarvest = true;
    private bool _shallPlant = true;

    public override unsafe void Init(World world, FieldOccupant occupant)
    {
        _shallHarvest = occupant.Cold->CollectionEnabled;
        _shallPlant = occupant.Cold->PlantationEnabled;
    }

    public override void UpdateUi(World world, FieldOccupant occupant)
    {
        if (AllowHarvestButton.Pressed())
        {
            _shallHarvest = !_shallHarvest;
            // Example: harvest on and plant off; pressing harvest turns harvest off, so planting
            // is switched back on.
            if (!_shallPlant && !_shallHarvest)
            {
                _shallPlant = true;
            }
            ToggleButtons(world, occupant);
        }

        if (AllowPlantButton.Pressed())
        {
            _shallPlant = !_shallPlant;
            if (!_shallPlant && !_shallHarvest)
            {
                _shallHarvest = true;
            }
            ToggleButtons(world, occupant);
        }

        AllowHarvestButton.Toggle(_shallHarvest);
        AllowPlantButton.Toggle(_shallPlant);

        // A hovered button shows its label in the activated colour whatever its state; otherwise
        // the colour follows its flag.
        if (AllowHarvestButton.IsHover())
        {
            HarvestText.color = ActivatedColor;
        }
        else
        {
            HarvestText.color = _shallHarvest ? ActivatedColor : DeactivatedColor;
        }

        if (AllowPlantButton.IsHover())
        {
            PlantText.color = ActivatedColor;
        }
        else
        {
            PlantText.color = _shallPlant ? ActivatedColor : DeactivatedColor;
        }
    }

    /// <summary>
    /// Sends both flags on every press, including the one that did not change.
    /// </summary>
    private void ToggleButtons(World world, FieldOccupant occupant)
    {
        FieldOccupantSystem.ToggleCollection(world, occupant, _shallHarvest);
        FieldOccupantSystem.TogglePlantation(world, occupant, _shallPlant);
    }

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

        if (!occupant.Settings.Building.HasFunction(BuildingFunction.Plantation))
        {
            return false;
        }

        if (!occupant.Settings.Building.HasFunction(BuildingFunction.Collection))
        {
            return false;
        }

        return true;
    }
}
