/*
 * Holds the player's current interaction state: hover and selected entities, the drag selection
 * corners, mouse flags, the paint brush, priority choices and the building or worker chosen for
 * placement.
 */
using UnityEngine;

[System.Serializable]
public class WoldInput
{
    public InteractionMode State;
    public bool CanShowPauseMenu;
    
    public bool IsOverUI;           /* Hover is currently above an UI, should not interact with the world field block */
    public bool IsUsingUI;
    public EntityID HoverEntity;
    public EntityID SelectedEntity;

    public byte SelectedFieldType;
    public GridPosition PaintBrushSize;

    public Vector2 MouseDownPosition;
    public Vector2 MouseClickDirection;
    public bool MouseDown = false;
    public bool MouseClick = false;
    public bool IsHovering;

    public GridPosition Hover;
    public bool HasStartSelection;
    public GridPosition StartSelection;
    public GridPosition EndSelection;

    public bool SelectionInProgress;
    public bool NegationActive;

    public byte SelectedPriority;
    public byte PositivePriority;

    public OccupantSettings SelectedBuildableOccupant;
    public WorkerSetting SelectedWorkerToPlace;
    public int WorkerAmountToPlace;
    public float NothingSelectedTime;

    /// <summary>
    /// Collapses the selection rectangle onto the hovered cell and clears hover, selection, the
    /// building choice and the mouse flags. State, the priorities and the worker placement choices
    /// are left unchanged.
    /// </summary>
    public void Reset()
    {
        StartSelection = Hover;
        EndSelection = Hover;
        HoverEntity = EntityID.None;
        SelectedEntity = EntityID.None;
        SelectedBuildableOccupant = null;
        MouseClickDirection = Vector2.zero;
        HasStartSelection = false;
        NegationActive = false;
        MouseClick = false;
        MouseDown = false;
    }

    public bool IsNothingSelected()
    {
        // Entities other than field occupants and workers count as nothing selected. The result is
        // true only when, in addition, no buildable is chosen and State is Standard.
        if ((SelectedEntity == EntityID.None || (SelectedEntity.Type != EntityType.FieldOccupant && SelectedEntity.Type != EntityType.Worker)) &&
            SelectedBuildableOccupant == null)
        {
            return State == InteractionMode.Standard;
        }
        return false;
    }
}
