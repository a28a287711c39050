/*
 * Shows the temperature, humidity and toxicity of the current biome, each as a localized label
 * plus a tinted image, and picks a sitting or standing animal icon. UpdateUiInternal reads the
 * values from BiomeSystem and indexes the colour tables in Game.Settings.Environment by each
 * enum's integer value. It runs in Init and then on every UpdateUi while the display is shown.
 * Toxicity means ground poison while the animal rests or sleeps and air poison otherwise. The
 * tooltip lists both and stamps when it was built, which ToxicityToolTipShown compares against.
 */
using I2.Loc;
using Tooltips;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Assets.Scripts.Gameplay.Events;

public class BiomeDetailsDisplay : CloseableUIComponent
{
    public TextMeshProUGUI TemperatureLabel;
    public Image TemperatureDisplay;
    [Space]
    public TextMeshProUGUI HumidityLabel;
    public Image HumidityDisplay;
    [Space]
    public TextMeshProUGUI ToxicityLabel;
    public Image ToxicityDisplay;
    public UITooltip ToxicityTooltip;
    [Space]
    public Sprite AnimalStandingSprite;
    public Sprite AnimalSittingSprite;
    public Image AnimalStateDisplay;
    [Space]
    [Range(0f, 1f)]
    public float ColorDisplayOpacity;
    
    
    
    
    private bool _isOnGround;
    private PoisonType _poisonAir;
    private PoisonType _poisonGround;
    private double _lastToxicityToolTipTime;
    

    public override void Show(bool show)
    {
        this.gameObject.SetActive(show);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
            return;
        
        UpdateUiInternal(world);
    }

    private void UpdateUiInternal(World world)
    {
        var biome = BiomeSystem.GetCurrentBiome(world);

        //Tempreature
        var temperature = BiomeSystem.GetBiomeTemperature(world);
        this.TemperatureLabel.SetLocalizedString(temperature.ToLocalizedString());
        // The enum value cast to int is the index, so each colour table needs an entry for every
        // enum value.
        SetColor(TemperatureDisplay, Game.Settings.Environment.TemperatureColors[(int)temperature]);

        //Humidity
        var humidity = BiomeSystem.GetBiomeHumidity(world);
        this.HumidityLabel.SetLocalizedString(humidity.ToLocalizedString());
        SetColor(this.HumidityDisplay, Game.Settings.Environment.HumidityColors[(int)humidity]);
        
        //Toxicity
        _isOnGround = world.Animal.MovementState == AnimalMovementState.Resting || world.Animal.MovementState == AnimalMovementState.Sleeping;
        _poisonAir = BiomeSystem.GetPoisonType(world, biome.PoisonAmountAir);
        _poisonGround = BiomeSystem.GetPoisonType(world, biome.PoisonAmountGround);
        var poison = _isOnGround ? _poisonGround : _poisonAir;
        this.ToxicityLabel.SetLocalizedString(poison.ToLocalizedString());
        SetColor(this.ToxicityDisplay, Game.Settings.Environment.PoisonColors[(int)poison]);

        //Animal State
        this.AnimalStateDisplay.sprite = _isOnGround ? AnimalSittingSprite : AnimalStandingSprite;
    }
    
    public override void Init(World world)
    {
        UpdateUiInternal(world);

        // The tooltip is optional. Its callback reads the poison fields stored by the latest
        // update.
        if (this.ToxicityTooltip != null)
        {
            this.ToxicityTooltip.TooltipRequested = ShowToolTip;
        }
    }
    
    
    
    private void ShowToolTip(UITooltip toolTip)
    {
        // The term key gets a Ground or Air suffix to match the animal's current state.
        string message = $"MainScene/TopBar/BiomeDetails/Toxicity" + (_isOnGround ? "Ground" : "Air");
        string colorGround = ColorUtility.ToHtmlStringRGB(Game.Settings.Environment.PoisonColors[(int)_poisonGround]);
        string colorAir = ColorUtility.ToHtmlStringRGB(Game.Settings.Environment.PoisonColors[(int)_poisonAir]);

        string txt = LocalizationManager.GetTranslation(message, false);
        // Replaces the ToxicityGround and ToxicityAir parameters in the translation with each
        // poison's localized name, wrapped in its table colour.
        LocalizationManager.ApplyLocalizationParams(ref txt, "ToxicityGround", $"<color=#{colorGround}> {_poisonGround.ToLocalizedString(false)}</color> ");
        LocalizationManager.ApplyLocalizationParams(ref txt, "ToxicityAir", $"<color=#{colorAir}> {_poisonAir.ToLocalizedString(false)}</color> ");
        txt = LocalizationManager.FixRTL_IfNeeded(txt);
        toolTip.SetTooltip(txt);
        // Stamped from the global game data rather than from a passed-in world.
        _lastToxicityToolTipTime = Game.Data.World.Time.Time;
    }
    
    public bool ToxicityToolTipShown(World world)
    {
        // True for less than 1.0 of world time after the last tooltip build: built at 10.0, a
        // query at 10.6 is true and one at 11.0 is false.
        return world.Time.Time - _lastToxicityToolTipTime < 1.0;
    }

    private void SetColor(Image display, Color color)
    {
        // Keeps the table colour's hue and replaces its alpha with ColorDisplayOpacity.
        display.color = new Color(color.r, color.g, color.b, ColorDisplayOpacity);
    }
}
