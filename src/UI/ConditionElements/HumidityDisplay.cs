using Assets.Scripts.HelperStructs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class HumidityDisplay : MonoBehaviour
{
    /// <summary>
    /// Humidity images for dryness/humidity levels.
    /// </summary>
    [EnumArray(typeof(HumidityType))] public Image[] HumidityImages;

    /// <summary>
    /// Parent transform for humidity indicator.
    /// </summary>
    public Transform HumidityIndicatorHolder;

    /// <summary>
    /// Transform for humidity indicator which is moved relative to current occupant humidity.
    /// </summary>
    public Transform HumidityIndicator;

    /// <summary>
    /// Label for rate effected by humidity.
    /// </summary>
    public TextMeshProUGUI RateMultiplierLabel;

    /// <summary>
    /// Initializes humidity display of occupant. Call on selection change.
    /// </summary>
    /// <param name="world">Current world state.</param>
    /// <param name="occupant">Selected field occupant.</param>
    public void Init(World world, FieldOccupant occupant)
    {
        // Initialize humidity image colors
        for (int i = 0; i < HumidityImages.Length; ++i)
        {
            // HumidityColors is indexed by the same position as the images, so it needs at least
            // as many entries as HumidityImages.
            HumidityImages[i].color = Game.Settings.Environment.HumidityColors[i];
        }

        UpdateUi(world, occupant);
    }

    /// <summary>
    /// Updates humidity display of currently selected occupant.
    /// </summary>
    /// <param name="world">Current world state.</param>
    /// <param name="occupant">Selected field occupant.</param>
    public void UpdateUi(World world, FieldOccupant occupant)
    {
        // Ignore change if ui display is inactive
        if (!gameObject.activeInHierarchy)
        {
            // While hidden, the indicator and label are not touched. A call after the display is
            // activated brings them up to date.
            return;
        }

        // Gets current tile humidity
        var humidity = BiomeSystem.GetBiomeHumidity(world);

        DisplayConditions(humidity, occupant);
    }

    /// <summary>
    /// Toggles humidity indicator to correspond to the current humidity, and
    /// sets humidity display text to reflect production multiplier if applicable.
    /// </summary>
    private unsafe void DisplayConditions(HumidityType currentHumidity, FieldOccupant occupant)
    {
        // Indicates the current humidity level by moving the icon
        // Convert current humidity image position to local position of the humidity holder
        var localHumidity = HumidityIndicator.localPosition;
        // The image's world position is converted into holder space so the indicator sits under
        // the image for this humidity. Only x is taken; y and z keep their current values.
        var humidityTransformLocalPos = HumidityIndicatorHolder.InverseTransformPoint(HumidityImages[(int)currentHumidity].transform.position);        
        HumidityIndicator.localPosition = new Vector3(humidityTransformLocalPos.x, localHumidity.y, localHumidity.z);

        // Only production buildings get a rate label. For anything else the label keeps its
        // previous text.
        if (occupant.Type != OccupantType.Building || !occupant.HasFunction(BuildingFunction.Production))
        {
            return;
        }

        // Make a nice string to  display current production rate multiplier
        var currentProduct = occupant.Cold->Production_ProductionIndex;
        // The multiplier depends on both the active product and the humidity. A value of 1.25 is
        // shown as "125".
        var rateMultiplier = occupant.Settings.Building.Production.Products[currentProduct].WorkSpeedMultiplierHumidity[(int)currentHumidity];
        var displayText = I2.Loc.LocalizationManager.GetTermTranslation("MainScene/DetailDisplay/Humidity/ProductionSpeed");
        displayText = displayText.SetLocalizationParams((("Speed", (rateMultiplier * 100f).ToString("F0")
        )));

        // The right-to-left fix is applied after parameters are substituted, so it also covers the
        // inserted number.
        displayText = I2.Loc.LocalizationManager.FixRTL_IfNeeded(displayText);
        RateMultiplierLabel.text = displayText;
    }
}
