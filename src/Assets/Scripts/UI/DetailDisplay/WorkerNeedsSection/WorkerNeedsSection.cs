/*
 * Shows status bars for the first three need types of a living worker. The section appears only
 * once the world's last total worker count reaches the population of the first need level. A need
 * without a current fulfillment setting has its bar hidden. Each other need shows the worker's
 * status against its threshold.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utilities;

public class WorkerNeedsSection : DetailDisplaySectionWorker
{
	[EnumArray(typeof(NeedType))] public NeedDisplay[] NeedUiElements;

	public Color WarningColor;
	public Color DefaultColor;

	public override void Init(World world, Worker worker)
	{
		base.Init(world, worker);
		// The loop covers a fixed three entries, matched to NeedType values 0 to 2.
		for (int index = 0; index < 3; index++)
		{
			NeedUiElements[index].Init();
		}

		UpdateUi(world, worker);
	}

	public override bool ShouldBeVisible(World world, Worker worker)
	{
		if(worker.IsDead)
		{
			return false;
		}
		var needLevels = Game.Settings.UpkeepSettings.NeedLevels;
		if (needLevels is null || needLevels.Length == 0)
		{
			return false;
		}

		// Example: with a first need level at population 10, the section appears at 10 workers but
		// not at 9.
		return world.LastTotalWorkerCount >= needLevels[0].Population;

	}

	public override void UpdateUi(World world, Worker worker)
	{
		var fulfillments = WorldUtil.GetCurrentNeedDictionary(world);
		for (var iterator = 0; iterator < 3; ++iterator)
		{
			NeedType needType = (NeedType)iterator;
			NeedFulfillmentSetting fulfillment = null;

			if (fulfillments.ContainsKey(needType))
			{
				fulfillment = fulfillments[needType];
			}

			if (fulfillment == null)
			{
				NeedUiElements[iterator].gameObject.SetActive(false);
				continue;
			}

			var status = WorkerSystem.GetNeedStatus(world, worker, needType);
			NeedUiElements[iterator].gameObject.SetActive(true);
			// The shown value is clamped to the threshold, so a status of 7 against a threshold of
			// 5 displays as 5 of 5.
			NeedUiElements[iterator].SetStatus(Mathf.Clamp(status, 0, fulfillment.ThresholdToFulfill), fulfillment.ThresholdToFulfill);
			// The label uses the default color once the status reaches the threshold, and the
			// warning color below it.
			NeedUiElements[iterator].StatusLabel.color = status >= fulfillment.ThresholdToFulfill ? DefaultColor : WarningColor;
		}
	}
}
