/*
 * Collects the small offsets, scales and animation values for plot markers, building and worker
 * sprites and tool overlays in one asset. The initializers are only defaults for newly created
 * assets. Values saved on an existing asset take precedence, so changing a number here leaves
 * assets already made unchanged.
 */
using System;
using UnityEngine;

/// <summary>
/// this class defines all of the magical values, for sprites position
/// </summary>
[Serializable]
[CreateAssetMenu(menuName = "Settings/RenderLayerSettings")]
public class RenderLayerSettings : ScriptableObject
{
	[Header("flag rendering")]
	public float PlotSpriteYOffset = 0.02f;
	public float PlotNotPossibleYOffset = 0.04f;
	public float PlotAdditionYOffset = 0.025f;
	public float PlotSelectionYOffset = 0.025f;
	public float PlotRemovalYOffset = 0.025f;
	public float PlotRadiusSpriteYOffset = 0.005f;
	public float ZoneBlockedSpriteYOffset = 0.05f;


	[Header("Buildings")]
	public float BuildingPlacementSpriteYOffset = 0.02f;


	/// <summary>
	/// Not every value here is an offset: WorkerCarryResourceScale is a scale,
	/// WorkerEatingAnimationSpeed a speed and WorkerPathTileSize a size.
	/// </summary>
	[Header("Workers")]
	public float WorkerCarryResourceYOffset = 0.89f;
	public float WorkerCarryResourceZOffset = 0.01f;
	public float WorkerCarryResourceScale = 0.6f;
	public float WorkerEatingYOffset = 0.3f;
	public float WorkerEatingAnimationHeight = 0.05f;
	public float WorkerEatingAnimationSpeed = 0.5f;
	public float WorkerSelectionSpriteYOffset = 0.02f;
	public float WorkerPathSpriteYOffset = 0.02f;
	public float WorkerPathTileSize = 0.5f;

	[Header("Tools")]
	public float RoadDeconstructionSpriteYOffset = 0.02f;
	public float RoadToolYOffset = 0.02f;
	public float RoadToolHoverYOffset = 0.02f;
	public float SelectedBuildingSpriteYOffset = 0.015f;
	public float BuildingPriorityYOffset = 0.025f;
	public float BuildingRadiusYOffset = 0.02f;

	/// <summary>
	/// The destruction, cancel and harvest tools each follow the same pattern of base, rectangle
	/// and hover offsets.
	/// </summary>
	public float DestructionToolYOffset = 0.02f;
	public float DestructionToolRectYOffset = 0.025f;
	public float DestructionToolHoverYOffset = 0.025f;

	public float CancelToolYOffset = 0.02f;
	public float CancelToolRectYOffset = 0.025f;
	public float CancelToolHoverYOffset = 0.025f;

	public float HarvestToolYOffset = 0.02f;
	public float HarvestToolRectYOffset = 0.02f;
	public float HarvestToolHoverYOffset = 0.02f;


	/// <summary>
	/// The priority tool has separate field and star offsets, for both the normal and the hovered
	/// state, plus one for adding or removing.
	/// </summary>
	public float PriorityToolFieldYOffset = 0.02f;
	public float PriorityToolStarYOffset = 0.025f;
	public float PriorityToolHoverFieldYOffset = 0.03f;
	public float PriorityToolHoverStarYOffset = 0.03f;
	public float PriorityToolAddRemoveYOffset = 0.03f;
}
