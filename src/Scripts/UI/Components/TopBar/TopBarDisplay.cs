/*
 * Drives the top bar. Init binds the biome and research detail panels and clears any status-effect
 * icons. UpdateUi refreshes the date and time labels, then applies at most one speed change from
 * the buttons or hotkeys and highlights the matching speed button. It shows research details while
 * the research button is hovered, toggles the tech tree when it is pressed, and rebuilds the
 * status-effect icons only when the active effects change.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// The top bar: date and time of day, game speed, biome details, research details and the active status effects.
public class TopBarDisplay : UIComponent
{
    public TextMeshProUGUI DateLabel;
    public TextMeshProUGUI TimeOfDayLabel;

    public ExposedButton PauseButton;
    public ExposedButton NormalSpeedButton;
    public ExposedButton FasterButton;
    public ExposedButton MaxSpeedButton;

    public BiomeDetailsDisplay BiomeDetails;

    public ExposedButton ResearchButton;
    public ResearchDetailsDisplay ResearchDetails;

    public Transform StatusEffectParent;
    public StatusEffectUi StatusEffectPrefab;

    private readonly List<StatusEffectUi> _statusEffects = new List<StatusEffectUi>();

    public override void Init(World world)
    {
        BiomeDetails.Init(world);
        BiomeDetails.Show(true);
        ResearchDetails.Init(world);

        // Removes any icons already under the parent, so the children match _statusEffects, which
        // is emptied next.
        foreach (Transform child in StatusEffectParent)
        {
            Destroy(child.gameObject);
        }
        _statusEffects.Clear();
    }

    public override void UpdateUi(World world)
    {
        DateLabel.text = TimeSystem.GetDateString(world.Time.Time);
        TimeOfDayLabel.text = TimeSystem.GetTimeOfDayString(world.Time.Time);

        UpdateSpeed(world);

        BiomeDetails.UpdateUi(world);

        // Research details are shown only while the research button is hovered.
        ResearchDetails.Show(ResearchButton.IsHover());
        ResearchDetails.UpdateUi(world);
        if (ResearchButton.Pressed())
        {
            // Toggles the tech tree: it opens when hidden and closes when shown.
            UISystem.ShowTechTree(world, !Game.SceneReferences.UIRoot.ResearchWindow.IsShown());
        }

        UpdateStatusEffects(world);
    }

    private void UpdateSpeed(World world)
    {
        var actions = Game.Settings.GameActionSettings;
        var speed = world.Time.SelectedTimeScale;

        // The else-if chain applies only one action per call, with pause checked first. If pause
        // is pressed in the same frame as the faster hotkey, only the pause takes effect.
        if (PauseButton.Pressed())
        {
            TimeSystem.Pause(world, !world.Time.IsPaused, true);
        }
        else if (NormalSpeedButton.Pressed() || actions.ResetSpeedAction.action.triggered)
        {
            SetSpeed(world, 1);
        }
        else if (FasterButton.Pressed() || actions.FasterAction.action.triggered)
        {
            // While paused, Faster resumes at the current speed without raising it. Paused at 2,
            // it resumes at 2; running at 2, it goes to 3.
            SetSpeed(world, world.Time.IsPaused ? speed : speed + 1);
        }
        else if (MaxSpeedButton.Pressed() || actions.MaxSpeedAction.action.triggered)
        {
            SetSpeed(world, TimeSystem.GetMaxSpeed());
        }

        // The highlights reflect the state after this call's action. Pause is lit when paused;
        // otherwise scale 1 lights Normal, scales between 1 and max light Faster, and scales at or
        // above max light Max.
        var paused = world.Time.IsPaused;
        PauseButton.Toggle(paused);
        NormalSpeedButton.Toggle(!paused && world.Time.SelectedTimeScale == 1);
        FasterButton.Toggle(!paused && world.Time.SelectedTimeScale > 1 && world.Time.SelectedTimeScale < TimeSystem.GetMaxSpeed());
        MaxSpeedButton.Toggle(!paused && world.Time.SelectedTimeScale >= TimeSystem.GetMaxSpeed());
    }

    /// <summary>
    /// Every speed choice also unpauses, so pressing a speed button resumes the game.
    /// </summary>
    private static void SetSpeed(World world, int scale)
    {
        TimeSystem.SetTimeScale(world, scale);
        if (world.Time.IsPaused)
        {
            TimeSystem.Pause(world, false, true);
        }
    }

    /// <summary>
    /// Compares effects by reference, position by position. Icons are rebuilt only if the count
    /// differs or a position differs, so an unchanged list creates no objects, and a reordered list
    /// is fully rebuilt.
    /// </summary>
    private void UpdateStatusEffects(World world)
    {
        var effects = world.StatusEffects.ActiveEffects;
        var changed = effects.Count != _statusEffects.Count;
        for (int i = 0; !changed && i < effects.Count; i++)
        {
            changed = _statusEffects[i].Effect != effects[i];
        }

        if (!changed)
        {
            return;
        }

        foreach (var ui in _statusEffects)
        {
            Destroy(ui.gameObject);
        }
        _statusEffects.Clear();

        foreach (var effect in effects)
        {
            // Creates one icon per effect, in list order, under StatusEffectParent.
            var ui = Instantiate(StatusEffectPrefab, StatusEffectParent);
            ui.Init(effect);
            _statusEffects.Add(ui);
        }
    }
}
