/*
 * For a living worker, this shows the employer building, any carried resource, and the remaining
 * charges when the employer has limited charges. The employer button and the Navigator are active
 * only when an employer exists. The charges box is set up again when the charged resource changes.
 * Otherwise only its amount text is updated.
 */
using MSLib.Linq;
using System.Linq;
using TMPro;
using UnityEngine;
using Assets.Scripts.Settings;

public class WorkerWorkplaceSection : DetailDisplaySectionWorker
{
	public GameObject WorkPlaceParent;
	public BuildingDisplayButton WorkplaceButton;
	public GameObject CarryResourceParent;
	public ResourceBox CarryingResource;
	public GameObject ChargesParent;
	public ResourceBox ChargesDisplay;

	public override void Init(World world, Worker worker)
	{
		base.Init(world, worker);
		WorkplaceButton.Init(world);
		Enable();
	}

	public override bool ShouldBeVisible(World world, Worker worker)
	{
		if(worker.IsDead)
		{
			return false;
		}
		return true;
	}
	public override unsafe void UpdateUi(World world, Worker worker)
	{
		var hasEmployer = WorldUtil.GetFieldOccupant(world, worker.Employer, out var employer);
		WorkPlaceParent.gameObject.SetActive(hasEmployer);
		WorkplaceButton.SelectBuildingButton.SetActive(hasEmployer);
		if (hasEmployer)
		{
			WorkplaceButton.UpdateUi(world, worker.Employer);
		}
		Navigator.gameObject.SetActive(hasEmployer);
		// The carried resource box is initialised again on every update while the amount is above
		// zero.
		if (worker.CarryAmount>0)
		{
			CarryResourceParent.SetActive(true);
			CarryingResource.InitCarryResource(world, worker.CarryingResource);
			CarryingResource.UpdateUiWorker(world, worker);
		}
		else
		{
			CarryResourceParent.SetActive(false);
		}
		if(hasEmployer&&FieldOccupantUtil.HasLimitedCharges(employer))
		{
			ChargesParent.SetActive(true);
			var type = worker.ChargedResource;
			// When no charged resource is set, the displayed type comes from the employer's
			// WorkerRecharge setting: either its single resource, or the first resource in the
			// settings that belongs to its group.
			if (type == default(ResourceID))
			{
				type = worker.ChargedResource;
				if (type== default(ResourceID) )
				{
					var recharge = employer.Settings.Building.WorkerRecharge;
					if (recharge.Type == ResourceType.Resource)
					{
						type = recharge.Resource.ResourceID;
					}
					else if (recharge.Type == ResourceType.ResourceGroup)
					{
						type = Game.Settings.Resources.FirstOrDefault(r => r.IsInGroup(recharge.ResourceGroup.ID)).ResourceID;
					}
				}

				ChargesDisplay.InitCustomAmount(world, type, worker.RemainingCharges);
			}
			else if (worker.ChargedResource != ChargesDisplay.ResourceId)
			{
				ChargesDisplay.InitCustomAmount(world, worker.ChargedResource, worker.RemainingCharges);
			}
			else
			{
				ChargesDisplay.UpdateAmount(worker.RemainingCharges.ToString());
			}
			// The amount is highlighted at 1 or 0 remaining charges.
			ChargesDisplay.UpdateCustomAmount(worker.RemainingCharges<=1);
		}
		else
		{
			ChargesParent.SetActive(false);
        }

	}
}
