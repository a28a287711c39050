/*
 * Debug overlay that starts inactive. Once activated, it shows the animal's heartbeat and trust on
 * each update. DisplayQuake shows a reaction text for 15 real-time seconds and then clears it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DebugInfoUi : UIComponent
{
	public Text HeartbeatDisplay;
	public Text TrustDisplay;
	public Text ReactionDisplay;
	public Text QuakeDisplay;

	public override void Init(World world)
	{
		gameObject.SetActive(false);
	}
	
	public override void UpdateUi(World world)
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		var na = Game.Settings.AnimalStatSettings;
		HeartbeatDisplay.text = "Heartbeat: " + world.Animal.Stats[na.HeartbeatStat.ID].ToString("F2") + " bpm";
		// Trust is stored as a fraction, so 0.735 shows as 73.50%.
		TrustDisplay.text = "Trust: " + (world.Animal.Stats[na.TrustStat.ID] * 100).ToString("F2") + "%";
	}

	public void DisplayQuake(AnimalQuakeType type)
	{
		string text = "";
		switch (type)
		{
			case AnimalQuakeType.Sneeze:
				text = I2.Loc.LocalizationManager.GetTermTranslation("Onbu/Reactions/Sneeze", true, 0, true, false, null, "English", true);
				break;
			case AnimalQuakeType.ShakeLowTrust:
				text = I2.Loc.LocalizationManager.GetTermTranslation("Onbu/Reactions/ShakeLowTrust", true, 0, true, false, null, "English", true);
				break;
			case AnimalQuakeType.ShakeBiome:
				text = "The ground shakes beneath Onbu's feet";
				break;
			// None leaves an empty text, which still starts the clearing timer.
			case AnimalQuakeType.None:
				break;
			default:
				// Any other enum value throws before the display changes.
				throw new ArgumentOutOfRangeException(nameof(type), type, null);
		}
		StartCoroutine(DisplayTimed(QuakeDisplay, text, 15));
	}
	private IEnumerator DisplayTimed(Text display, string text, float time)
	{
		display.text = text;
		// Real-time wait, so changes to the time scale do not stretch the 15 seconds.
		yield return new WaitForSecondsRealtime(time);
		display.text = "";
	}
}
