/*
 * Binds four status rings to animal stats and refreshes them on each UI update. Init gives each
 * ring its stat ID and picks its colour and icon setting by matching state ID. It then calls the
 * ring's own Init with an inverted flag and with delegates that get and set a per-stat
 * "notification sent" flag kept on world.Animal.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimalStatusDisplay : UIComponent
{
	public AnimalStatusRing Health;
	public AnimalStatusRing Poison;
	public AnimalStatusRing Energy;
	public AnimalStatusRing Hunger;
	public AnimalStatusRing Trust;

	public override void Init(World world)
	{
		Health.Stat = AnimalSystem.Health;
		Poison.Stat = AnimalSystem.Poison;
		Energy.Stat = AnimalSystem.Energy;
		Hunger.Stat = AnimalSystem.Hunger;

		// For some...reason definition system considers hunger and exhaustion being inverted.
		Hunger.Inverted = true;
		Energy.Inverted = true;

		// Entries are matched by state ID. If several entries share an ID the last one wins, and a
		// ring with no matching entry keeps its previous Setting.
		foreach (var soleValue in Game.Settings.IconSettings.AnimalStateRangeIcons)
		{
			short id = soleValue.State.ID;
			if (id == AnimalSystem.Poison)
			{
				Poison.Setting = soleValue;
			}
			if (id == AnimalSystem.Hunger)
			{
				Hunger.Setting = soleValue;
			}
			if (id == AnimalSystem.Energy)
			{
				Energy.Setting = soleValue;
			}
			if (id == AnimalSystem.Health)
			{
				Health.Setting = soleValue;
			}
		}
		Health.Init(world, false, (w,b) => w.Animal.NotificationDyingSent = b, w => w.Animal.NotificationDyingSent);
		Poison.Init(world, false, (w,b) => w.Animal.NotificationPoisonedSent = b, w => w.Animal.NotificationPoisonedSent);
		Energy.Init(world, true, (w,b) => w.Animal.NotificationExhaustedSent = b, w => w.Animal.NotificationExhaustedSent);
		Hunger.Init(world, true, (w,b) => w.Animal.NotificationStarvingSent = b, w => w.Animal.NotificationStarvingSent);
	}

	public override void UpdateUi(World world)
	{
		Health.UpdateUi(world);
		Poison.UpdateUi(world);
		Energy.UpdateUi(world);
		Hunger.UpdateUi(world);
	}
}
