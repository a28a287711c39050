/*
 * Data asset for a biome location: text, a map model, and the scavenging missions that can spawn
 * there, each with its probability per waypoint.
 */
using System.Collections.Generic;
using MSLib.Linq;
using UnityEngine;

public class BiomeLocationSetting : ScriptableObjectGUID {

	public TranslationTerm Name;
	public TranslationTerm Description;

	[System.Serializable]
	public class ScavengingMissionSpawn {
		public ScavengingMission Mission;
		/// <summary>
		/// Delegates to the entry's WaypointProbability, which is created by default.
		/// </summary>
		public float GetProbability(int wayPoint) {
			return Probability.GetProbability(wayPoint);
		}
		public WaypointProbability Probability = new WaypointProbability();

		public bool Validate (ref string message) {
			if (Mission == null ) {
				message = "Mission required";
				return false;
			}
			return true;
		}
	}

	[Space]
	public List<ScavengingMissionSpawn> Missions;

	public WorldMapModelSetting MapModel;

	public bool Validate(ref string message) {
		// Fails on a null or empty list, or on a null entry. It does not call each spawn's own
		// Validate.
		if (Missions == null || Missions.Count==0 || Missions.Any(m => m == null) ) {
			message = "Mission required";
			return false;
		}
		return true;
	}
}
