using Assets.Scripts.HelperStructs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Assets.Scripts.Gameplay.Plants;
using Assets.Scripts.Settings;

public class PlantTemperatureDisplay : MonoBehaviour
{
    /// <summary>
    /// Temperature images for cold/hot levels.
    /// </summary>
    [EnumArray(typeof(TemperatureType))] public Image[] TemperatureImages;

    /// <summary>
    /// Parent transform for temperature indicator.
    /// </summary>
    public Transform TemperatureIndicatorHolder;

    /// <summary>
    /// Transform for temperature indicator which is moved relative to current occupant temperature.
    /// </summary>
    public Transform TemperatureIndicator;

    /// <summary>
    /// Label for rate effected by temperature.
    /// </summary>
    public TextMeshProUGUI RateMultiplierLabel;

    /// <summary>
    /// Initializes temperature display of occupant. Call on selection change.
    /// </summary>
    /// <param name="world">Current world state.</param>
    /// <param name="occupant">Selected plant occupant.</param>
    public void Init(World world, OccupantSettings occupant)
    {
        // Disables temperature display if occupant is not a plant, has no temperature dependant functions, not temp dependant
        if (occupant.Type != OccupantType.Plant || !occupant.Plant.HasFunction(PlantFunction.LifeCycle) || !occupant.Plant.LifeCycle.TemperatureDependent)
        {
            // Both UpdateUi overloads return early while the display is inactive.
            // DisplayConditions therefore runs only after Init found a temperature-dependent plant
            // life cycle, which it indexes without further checks.
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        // Initialize temperature image colors
        for (int i = 0; i < TemperatureImages.Length; ++i)
        {            
            // Each temperature slot is coloured by the plant's condition at that temperature,
            // looked up in PlantConditionSettings. PlantConditionAtTemperature needs an entry for
            // every image.
            TemperatureImages[i].color = Game.Settings.Environment.PlantConditionSettings[(int)occupant.Plant.LifeCycle.PlantConditionAtTemperature[i]].Color;
        }

        UpdateUi(world, occupant);
    }
    
    /// <summary>
    /// Updates temperature display of currently selected 
    /// </summary>
    /// <param name="world">Current world state.</param>
    /// <param name="occupant">Selected plant occupant.</param>
    public void UpdateUi(World world, OccupantSettings occupant)
    {
        // Ignore change if ui display is inactive
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Gets current tile temperature
        var temp = BiomeSystem.GetBiomeTemperature(world);
        
        // This overload uses the biome temperature. The FieldOccupant overload uses the
        // temperature at the occupant's position, taking its size into account.
        DisplayConditions(temp, occupant);      
    }

    /// <summary>
    /// Updates temperature display of currently selected field occupant
    /// </summary>
    /// <param name="world">Current world state.</param>
    /// <param name="occupant">Selected occupant.</param>
    public void UpdateUi(World world, FieldOccupant occupant)
    {
        // Ignore change if ui display is inactive
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Gets occupant temperature taking occupant size into account
        var temp = FieldOccupantSystem.GetOccupantTemperature(world, occupant.Position, occupant.Settings.Size);
        
        DisplayConditions(temp, occupant.Settings);
    }

    /// <summary>
    /// Toggles temperature indicator to correspond to specified occupant temperature, and
    /// sets temperature display text to reflect effects of current temperature on requested occupant.
    /// </summary>
    private void DisplayConditions(TemperatureType currentTemp, OccupantSettings occupant)
    {        
        // Multiplies decomposition or growth rate of plants based on the temperature grouping conditions of the plant        
        var condition = occupant.Plant.LifeCycle.PlantConditionAtTemperature[(int)currentTemp];

        // Indicates the current temperature level by moving the icon
        // Convert occupant temp local position to local position of current temp holder
        var localTemp = TemperatureIndicator.localPosition;
        // The image's world position is converted into holder space so the indicator lines up with
        // the current temperature. Only x changes.
        var tempTransformLocalPos = TemperatureIndicatorHolder.InverseTransformPoint(TemperatureImages[(int)currentTemp].transform.position);        
        TemperatureIndicator.localPosition = new Vector3(tempTransformLocalPos.x, localTemp.y, localTemp.z);

        // Make a nice string to  display current decomposition or growth rate multiplier
        float rateMultiplier = 0f;
        string modifierType = "";
        // A deadly temperature shows the decomposition multiplier. Every other condition shows the
        // growth multiplier. For example, 0.5 is shown as "50".
        if (condition != PlantConditionType.Deadly)
        {
            rateMultiplier = Game.Settings.Environment.PlantConditionSettings[(int)condition].GrowthMultiplier;
            modifierType = I2.Loc.LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Plant/Growth");
        }
        else
        {
            rateMultiplier = Game.Settings.Environment.PlantConditionSettings[(int)condition].DecompositionMultiplier;
            modifierType = I2.Loc.LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Plant/Decomposition");
        }
        var displayText = I2.Loc.LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Plant/GrowthRate");
        displayText = displayText.SetLocalizationParams((("Rate", (rateMultiplier * 100f).ToString("F0")),
            ("GrowthType", modifierType
        )));
        
        // The right-to-left fix runs after both parameters are substituted.
        displayText = I2.Loc.LocalizationManager.FixRTL_IfNeeded(displayText);
        RateMultiplierLabel.SetLocalizedString(displayText);
    }
}
