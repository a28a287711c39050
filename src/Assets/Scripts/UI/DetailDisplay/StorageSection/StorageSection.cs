/*
 * Builds one storage box per resource that the storage building at the occupant's position has not
 * disabled, ordered by each resource's sort order, and refreshes those boxes on every UI update.
 * Init removes the previous boxes before creating new ones, so opening the panel again rebuilds
 * the grid instead of adding to it. The section is shown only for storage buildings that are
 * either complete or were damaged, and only while the building is not disabled.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Utilities;
using Assets.Scripts.Gameplay.Scanner;

public class StorageSection : DetailDisplaySectionOccupant
{
	public TextMeshProUGUI Title;


	public StorageResourceBox StorageResourcePrefab;
	public Transform Grid;

	public override unsafe void Init(World world, FieldOccupant occupant)
	{
		base.Init(world, occupant);
		Clear();

		// ToArray gives a separate array, so sorting it does not reorder the global resource
		// settings.
		ResourceSetting[] array = Game.Settings.Resources.ToArray();
		Array.Sort(array, (ResourceSetting i, ResourceSetting o) => i.SortOrder.CompareTo(o.SortOrder));
		for (int i = 0; i < array.Length; i++)
		{
			// A slot whose priority is Disabled gets no box. All other priorities get one.
			if (world.ResourceSlot(array[i].ResourceID, occupant.Position)->Priority != Priority.Disabled)
			{
				StorageResourceBox storageResourceBox = Instantiate(StorageResourcePrefab, Grid);
				storageResourceBox.Init(world, array[i].ResourceID, occupant.Position);
			}
		}
	}

	private void Clear()
	{
		// Passing true also collects inactive boxes, so hidden boxes are destroyed as well.
		StorageResourceBox[] componentsInChildren = Grid.GetComponentsInChildren<StorageResourceBox>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Destroy(componentsInChildren[i].gameObject);
		}
	}
	public override unsafe bool ShouldBeVisible(World world, FieldOccupant occupant)
	{
		if(occupant.Settings.Type == OccupantType.Building)
		{
			// A damaged building qualifies even when its state is not Complete.
			if (occupant.State == FieldOccupantState.Complete || occupant.Cold->WasDamaged)
			{
				if(occupant.HasFunction(BuildingFunction.Storage))
				{
					if (occupant.Disabled)
					{
						return false;
					}
					return true;
				}
			}
		}
		return false;

	}

	public override void UpdateUi(World world, FieldOccupant occupant)
	{
		HelperMethods.SetLocalizedString(Title, "MainScene/DetailDisplay/Inventory".ToLocalized());

		// Searches the section itself rather than only Grid, and includes inactive boxes.
		foreach (var box in GetComponentsInChildren<StorageResourceBox>(true))
		{
			box.UpdateUi(world, occupant);
		}
	}
}
