/*
 * Sprites and tint colours for the player's interaction tools and overlays. These cover selection,
 * building radius, worker selection and movement, placement, blocked zones, highlighting, roads
 * and animal regions. They also cover the destruction, cancel, priority, harvesting and plot
 * tools, plus ring menus for general, deconstruction, priority and harvest use. Fields ending in
 * NoAA are alternate sprites kept beside their main sprite.
 */
using UnityEngine;

[System.Serializable]
public class InteractionModeSettings : ScriptableObject
{
    public SpriteData SelectionImage;
    public SpriteData SelectionImageNoAA;
    public Color SelectionColor;

    /// <summary>
    /// Three radius colours: one for this building's radius, one for other buildings' radii, and
    /// one for radius that cannot be used.
    /// </summary>
    public SpriteData BuildingRadiusImage;
    public Color BuildingRadiusColor;
    public Color BuildingOtherRadiusColor;
    public Color BuildingRadiusUnusableColor;

    public RingMenuSetting GeneralRingMenu;

    public SpriteData WorkerSelectionImage;
    public Color WorkerSelectionColor;

    public SpriteData WorkerMovementImage;

    /// <summary>
    /// Placement and road placement each give a colour for free, occupied and blocked fields.
    /// </summary>
    public SpriteData PlacementImage;
    public Color FieldFreeColor;
    public Color FieldOccupiedColor;
    public Color FieldBlockedColor;

    public SpriteData ZoneBlockedImage;
    public Color ZoneBlockedColor;

    public Color HighlightedColor;
    public SpriteData HighlightedImage;

    public SpriteData RoadPlacementImage;
    public Color RoadFieldFreeColor;
    public Color RoadFieldOccupiedColor;
    public Color RoadFieldBlockedColor;

    public SpriteData AnimalRegionImage;
    public Color AnimalRegionColor;

    /// <summary>
    /// The destruction and cancel tools pair each state image with a matching colour;
    /// ReverseDestructionToolColor has no image of its own.
    /// </summary>
    public SpriteData DestructionToolDefaultImage;
    public SpriteData DestructionToolActiveImage;
    public SpriteData DestructionToolPassiveImage;

    public Color DestructionToolDefaultColor;
    public Color DestructionToolActiveColor;
    public Color DestructionToolPassiveColor;
    public Color ReverseDestructionToolColor;

    public RingMenuSetting DeconstructionRingMenu;

    public SpriteData CancelToolDefaultImage;
    public SpriteData CancelToolActiveImage;

    public Color CancelToolDefaultColor;
    public Color CancelToolActiveColor;
    public Color CancelToolPossibleColor;

    public SpriteData PriorityToolDefaultImage;
    public SpriteData PriorityToolHighImage;
    public SpriteData PriorityToolMiddleImage;
    public SpriteData PriorityToolLowImage;
    public SpriteData PriorityFieldImage;
    public SpriteData PriorityFieldImageNoAA;

    /// <summary>
    /// The three star colours match the high, middle and low priority images; the add and remove
    /// colours tint changes to priority.
    /// </summary>
    public Color PriorityStarHighColor;
    public Color PriorityStarMiddleColor;
    public Color PriorityStarLowColor;
    public Color PriorityToolDefaultColor;
    public Color AddPriorityColor;
    public Color RemovePriorityColor;

    public RingMenuSetting PriorityRingMenu;

    public SpriteData HarvestingToolDefaultImage;
    public SpriteData HarvestingToolHarvestImage;
    public SpriteData HarvestingToolHarvestImageNoAA;

    public Color HarvestingToolDefaultColor;
    public Color HarvestingToolHarvestColor;
    public Color HarvestingToolRemoveHarvestColor;

    public RingMenuSetting HarvestRingMenu;

    public SpriteData PlotImage;
    public SpriteData PlotImageNoAA;
    public SpriteData PlotSelectionImage;
    public SpriteData PlotSelectionImageNoAA;

    public Color AddPlotColor;
    public Color RemovePlotColor;
    public Color PlotSelectionRectangleColor;
    public Color PlotColor;
    public Color NotPossibleToPlotColor;
    public Color PlotOccupiedColor;
}
