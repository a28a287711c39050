/*
 * Asset that gathers Input System action references for gameplay and UI input: clicks, zoom, view
 * switching, bar selection, opening windows, game speed, building and tool actions, strategy and
 * world cursors, animal interactions and focus shortcuts. It holds only data; other code reads
 * these references to look up the actual actions. Two lists group actions for special handling.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

[CreateAssetMenu(menuName = "ScriptableObjects/GameActionSettings")]
public class GameActionSettings : ScriptableObject
{
    /// <summary>
    /// Each InputActionReference points at an action inside an Input System actions asset, so
    /// renaming or moving that action there can break the link.
    /// </summary>
    public InputActionReference LeftClickAction;
    public InputActionReference RightClickAction;
    public InputActionReference MiddleClickAction;
    public InputActionReference ResetAction;
    public InputActionReference ZoomAction;
    
    public InputActionReference SwitchViewAction;
    public InputActionReference WorldViewAction;
    public InputActionReference AnimalViewAction;
    public InputActionReference StrategyViewAction;

    public InputActionReference SelectTopBarAction;
    public InputActionReference SelectResourceBarAction;
    public InputActionReference SelectSettingsAction;
    public InputActionReference SelectAnimalStateAction;
    
    public InputActionReference OpenReseachTreeAction;
    public InputActionReference OpenTutorialWindowAction;
    public InputActionReference OpenLatestEventAction;
    public InputActionReference OpenGlossaryAction;
    public InputActionReference OpenUserReport;
    public InputActionReference OpenRingMenu;
    
    public InputActionReference PauseAction;
    public InputActionReference ResetSpeedAction;
    public InputActionReference FasterAction;
    public InputActionReference MaxSpeedAction;
    public InputActionReference HideHUDAction;

    public InputActionReference OpenBuildingMenuAction;
    public InputActionReference SelectBuildingCategoryAction;
    public InputActionReference SelectBuildingAction;

    public InputActionReference NegateToolAction;
    public InputActionReference HarvestToolAction;
    public InputActionReference PriorityToolAction;
    public InputActionReference DeconstructionToolAction;
    
    public InputActionReference StrategyCursorAction;
    public InputActionReference StrategyCursorInteractionAction;

    public InputActionReference LimitedZoomAction;
    
    public InputActionReference FocusOnDetailsAction;
    public InputActionReference FocusOnIdleWorker;

    public InputActionReference FocusOnIdleEmployedWorker;
    
    public InputActionReference SelectAnimalInteractionAction;
    public InputActionReference SelectAnimalCategoryAction;
    public InputActionReference PetAnimalAction;

    public InputActionReference WorldCursorAction;
    public InputActionReference WorldCursorInteractionAction;
    public InputActionReference SelectWorldMenuInteractionAction;
    public InputActionReference SelectWorldCategoryAction;
    public InputActionReference FocusOnScavengingDetailsAction;



    /// <summary>
    /// A plain list of references, which lets code check whether a given action belongs to this
    /// group.
    /// </summary>
    public List<InputActionReference> ActionsThatSwitchPrimaryMouseButtons;
    public List<RemapSetting> RemappableKeyboardActions;
}

/// <summary>
/// Serializable wrapper around one action reference, used as the element type of
/// RemappableKeyboardActions.
/// </summary>
[System.Serializable]
public class RemapSetting
{
    public InputActionReference Action;
}
