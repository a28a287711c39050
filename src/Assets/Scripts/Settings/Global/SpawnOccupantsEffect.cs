/*
 * Event effect data listing occupants with Delay and Duration (default 10). When enabled, Validate
 * requires a non-empty Occupants array.
 */
using System;

[Serializable]
public class SpawnOccupantsEffect
{
    public bool Enabled;
    public OccupantSpawnSetting[] Occupants;
    public float Delay;
    public float Duration = 10;
    
    public bool Validate(OccupantSpawnSetting[] occupants, ref string message)
    {
        if (Enabled)
        {
            if(this.Occupants == null || this.Occupants.Length == 0)
            {
                message = "Occupants required";
                return false;
            }
        }
        return true;
    }
}
