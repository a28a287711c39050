/*
 * Configures where and when a vegetation type spawns: its region, cooldown range, ground filter,
 * stat conditions and the occupants it places. Validate requires at least one occupant.
 * ValidateGround requires ground types unless SpawnOnEverything is set.
 */
using System.Collections.Generic;
using AssetsShared;
using Assets.Scripts.GameLogic.Core.Tecs.Systems.Spawn;
using Sirenix.OdinInspector;
using UnityEngine;
using Utilities;

public class VegetationSetting : ScriptableObjectGUID {
    public AnimalRegionType Region;

    [MinMaxSlider(0, 200)]
    public Range SpawnCooldown;

    public GroundSettings GroundSetting;
    public List<AnimalStatCondition> SpawnConditions;

    [ValidateInput(nameof(Validate))]
    [Space(20f)]
    public OccupantSettings[] Occupants;

    public bool Validate(OccupantSettings[] occupants, ref string error) {
        if (Occupants == null || Occupants.Length == 0) {
            error = "required";
            return false;
        }

        return true;
    }

    [System.Serializable]
    public struct GroundSettings {
        public bool SpawnOnEverything;

        [ValidateInput(nameof(ValidateGround))]
        public FieldSettings[] GroundTypes;

        /// <summary>
        /// This constructor always turns SpawnOnEverything on, so a struct built here passes
        /// ValidateGround even with an empty array.
        /// </summary>
        public GroundSettings(FieldSettings[] groundTypes) {
            SpawnOnEverything = true;
            GroundTypes       = groundTypes;
        }
    }

    /// <summary>
    /// Example: GroundTypes empty and SpawnOnEverything false gives the error and returns false.
    /// Any non-empty array passes whatever the flag is.
    /// </summary>
    public bool ValidateGround(GroundSettings groundSetting, ref string error) {
        if (groundSetting.GroundTypes == null || groundSetting.GroundTypes.Length == 0) {
            if (groundSetting.SpawnOnEverything) {
                return true;
            }

            error = "You need to choose at least one Ground Type to spawn the vegetation on!";
            return false;
        }

        return true;
    }
}
