/*
 * Shows a living worker's residence as a building button together with its housing quality. When
 * the residence cannot be found, or lacks the housing function, the building image is hidden and
 * the quality shows "0".
 */
using TMPro;
using UnityEngine;

public class WorkerHousingSection : DetailDisplaySectionWorker
{
	public BuildingDisplayButton BuildingButton;
	public Transform QualityParent;
	public Transform BuildingImage;
	public TextMeshProUGUI QualityTotal;

	public override void Init(World world, Worker worker)
	{
		base.Init(world, worker);
		BuildingButton.Init(world);
	}

	public override bool ShouldBeVisible(World world, Worker worker)
	{
		return !worker.IsDead;
	}

	public override unsafe void UpdateUi(World world, Worker worker)
	{
		BuildingButton.UpdateUi(world, worker.Residence);
		// Both conditions must hold: the residence exists and has BuildingFunction.Housing.
		if (WorldUtil.GetFieldOccupant(world, worker.Residence, out var residence) && residence.HasFunction(BuildingFunction.Housing))
		{
			BuildingImage.gameObject.SetActive(true);
			int quality = residence.Cold->Housing.CalculatedQuality;
			QualityTotal.text = quality.ToString();
			return;
		}

		BuildingImage.gameObject.SetActive(false);
		QualityTotal.text = "0";
	}
}
