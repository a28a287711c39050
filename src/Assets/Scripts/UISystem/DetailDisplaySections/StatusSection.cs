/*
 * Status bar for a selected building, collectable plant or resource stack, with enable/disable,
 * three priority levels, deconstruct, collect, cancel and rebuild buttons, and warning icons. Each
 * frame, UpdateUi first acts on button presses through FieldOccupantSystem and
 * occupant.SetPriority, playing a matching sound. It then recomputes which buttons are visible and
 * usable from the occupant's type, state and cold data. ShouldBeVisible stores the occupant that
 * the disable-button tooltip later reads, so it must run before that tooltip is requested.
 */
using System.Collections.Generic;
using I2.Loc;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Assets.Scripts.Settings;

public partial class StatusSection : DetailDisplaySectionOccupant
{
    public ExposedButton DisableButton;

    public ExposedButton PriorityHighButton;
    public ExposedButton PriorityMiddleButton;
    public ExposedButton PriorityLowButton;

    public ExposedButton DeconstructButton;
    public ExposedButton CollectButton;
    public ExposedButton CancelButton;
    public ExposedButton RebuildButton;

    public Transform StatusIconsList;
    public StatusIcon StatusIconPrefab;

    public TranslationTerm DisabledTerm;
    public TranslationTerm EnabledTerm;

    private Dictionary<ErrorMessage, StatusIcon> _statusIcons;

    public GameObject WarningsBackground;

    private bool _isBuilding;
    private bool _isPlant;

    /// <summary>
    /// Navigator child count, captured on the first Init where it is still zero; a captured count
    /// of zero is taken again on the next Init.
    /// </summary>
    private int fixedInteractionCount;
    private FieldOccupant _occupant;

    public override void Init(World world, FieldOccupant occupant)
    {
        base.Init(world, occupant);

        _isBuilding = occupant.Settings.Type == OccupantType.Building;
        _isPlant = occupant.Settings.Type == OccupantType.Plant;

        if (fixedInteractionCount == 0)
        {
            fixedInteractionCount = Navigator.Children.Count;
        }

        // UpdateUi runs once during Init so the buttons show the right state before the first
        // frame.
        UpdateUi(world, occupant);

        DisableButton.Toggle(occupant.Disabled);

        TogglePriorityButtons(occupant);

        var tooltip = DisableButton.GetTooltip();
        if (tooltip)
        {
            // The tooltip text is built on request and reads _occupant as set by ShouldBeVisible.
            tooltip.TooltipRequested = SetDisableToolTipString;
        }
    }

    private unsafe void TogglePriorityButtons(FieldOccupant occupant)
    {
        // Priority values are 3 for high, 2 for middle and 1 for low; 0 leaves all three buttons
        // untoggled.
        PriorityHighButton.Toggle(occupant.Cold->Priority == 3);
        PriorityMiddleButton.Toggle(occupant.Cold->Priority == 2);
        PriorityLowButton.Toggle(occupant.Cold->Priority == 1);
    }

    private void SetDisableToolTipString(UITooltip tooltip)
    {
        // Shows EnabledTerm while the occupant is disabled and DisabledTerm while it is enabled.
        tooltip.SetTooltip(_occupant.Disabled ? EnabledTerm.ToString() : DisabledTerm.ToString());
    }
    
    public override bool ShouldBeVisible(World world, FieldOccupant occupant)
    {
        // Visible for buildings, for plants whose settings have the Collectable function, and for
        // resource stacks.
        if (occupant.Settings.Type != OccupantType.Building
            && (occupant.Settings.Type != OccupantType.Plant || !occupant.Settings.Plant.HasFunction(PlantFunction.Collectable))
            && occupant.Settings.Type != OccupantType.ResourceStack)
        {
            return false;
        }

        _occupant = occupant;
        return true;
    }

    private List<ErrorMessage> current = new ();
    public override unsafe void UpdateUi(World world, FieldOccupant occupant)
    {
        var audio = Game.Settings.AudioSettings;
        var position = occupant.Position.ToWorldPosition;

        DisableButton.Toggle(occupant.Disabled);
        DisableButton.interactable = true;

        // Interactable is reset to true each frame, then cleared while a scavenging or animal
        // mission is running; when both functions exist, the animal mission check decides.
        if (occupant.HasFunction(BuildingFunction.Scavenging))
        {
            DisableButton.interactable = occupant.Cold->Work.Type != WorkType.Scavenging;
        }

        if (occupant.HasFunction(BuildingFunction.AnimalMissionGiver))
        {
            DisableButton.interactable = occupant.Cold->Work.Type != WorkType.AnimalMission;
        }

        if (DisableButton.Pressed())
        {
            // The toggle is flipped locally first, and the occupant is enabled exactly when the
            // button ends up untoggled.
            DisableButton.Toggle(!DisableButton.IsToggled());
            FieldOccupantSystem.EnableOccupant(world, occupant, !DisableButton.IsToggled());
        }

        if (DeconstructButton.Pressed())
        {
            FieldOccupantSystem.DestroyBuilding(world, occupant);
            AudioSystem.PlaySoundEffect(audio.BuildingDeconstructionSound, position);
        }

        if (CollectButton.Pressed())
        {
            FieldOccupantSystem.MarkForCollection(world, occupant, true);
            AudioSystem.PlaySoundEffect(audio.HarvestSelectSound, position);
        }

        // For buildings, cancel stops construction and returns to Standard mode; for plants, it
        // removes the collection mark.
        if (CancelButton.Pressed())
        {
            if (_isBuilding)
            {
                FieldOccupantSystem.CancelConstruction(world, occupant);
                world.StateManager.ChangeInteractionMode(world, InteractionMode.Standard);
            }
            else
            {
                FieldOccupantSystem.MarkForCollection(world, occupant, false);
            }

            AudioSystem.PlaySoundEffect(audio.CancelSound, position);
        }

        if (RebuildButton.Pressed() && _isBuilding)
        {
            FieldOccupantSystem.ApplyState(world, occupant, FieldOccupantState.Construction);
            AudioSystem.PlaySoundEffect(audio.BuildingPlacementSound, position);
        }

        // Only one priority press is handled per frame. Pressing the level already set clears the
        // priority to 0. For example, with priority 2, pressing Middle gives 0 and plays the none
        // sound.
        if (PriorityHighButton.Pressed())
        {
            if (occupant.Cold->Priority != 3)
            {
                occupant.SetPriority(world, 3);
                AudioSystem.PlaySoundEffect(audio.PriorityHighestSound, position);
            }
            else
            {
                occupant.SetPriority(world, 0);
                AudioSystem.PlaySoundEffect(audio.PriorityNoneSound, position);
            }
        }
        else if (PriorityMiddleButton.Pressed())
        {
            if (occupant.Cold->Priority != 2)
            {
                occupant.SetPriority(world, 2);
                AudioSystem.PlaySoundEffect(audio.PriorityHigherSound, position);
            }
            else
            {
                occupant.SetPriority(world, 0);
                AudioSystem.PlaySoundEffect(audio.PriorityNoneSound, position);
            }
        }
        else if (PriorityLowButton.Pressed())
        {
            if (occupant.Cold->Priority != 1)
            {
                occupant.SetPriority(world, 1);
                AudioSystem.PlaySoundEffect(audio.PriorityHighSound, position);
            }
            else
            {
                occupant.SetPriority(world, 0);
                AudioSystem.PlaySoundEffect(audio.PriorityNoneSound, position);
            }
        }

        // The toggles are refreshed after any change so they match the new priority.
        TogglePriorityButtons(occupant);

        DisableButton.SetActive(FieldOccupantUtil.CanBeDisabled(occupant));

        DeconstructButton.SetActive(_isBuilding && (occupant.State == FieldOccupantState.Complete || occupant.State == FieldOccupantState.Damaged));
        // Deconstruction is blocked while the building is scavenging or on an animal mission.
        DeconstructButton.interactable = occupant.Cold->Work.Type != WorkType.Scavenging
            && occupant.Cold->Work.Type != WorkType.AnimalMission;

        CollectButton.SetActive(_isPlant && !occupant.Cold->MarkedForCollection);
        // Collect stays visible but unusable once a collection job has been taken.
        CollectButton.interactable = !occupant.Cold->CollectionJobTaken;
        
        PriorityHighButton.SetActive(FieldOccupantUtil.UsesPriority(occupant));
        PriorityMiddleButton.SetActive(FieldOccupantUtil.UsesPriority(occupant));
        PriorityLowButton.SetActive(FieldOccupantUtil.UsesPriority(occupant));

        // last because it might have been deactivated with the collect button
        CancelButton.SetActive(
            _isPlant && occupant.Cold->MarkedForCollection
            || _isBuilding &&
            (occupant.State == FieldOccupantState.Deconstruction || occupant.State == FieldOccupantState.Construction
                                                                 || occupant.State == FieldOccupantState.MaterialGather || occupant.State == FieldOccupantState.CleanConstructionSite));

        // Rebuild is offered only for damaged buildings and, when pressed, puts them back into
        // Construction.
        RebuildButton.SetActive(_isBuilding && occupant.State == FieldOccupantState.Damaged);

        WarningsBackground.SetActive(_isBuilding);

        UpdateErrorIcons(world, occupant);
    }
}
