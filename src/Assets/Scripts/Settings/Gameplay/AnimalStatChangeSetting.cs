/*
 * Applies one configured change to an animal stat, and records health damage in the world
 * statistics.
 */
using System;
using Libraries.Animal;

[Serializable]
public class AnimalStatChangeSetting
{
    public AnimalStatSetting Stat;
    public float ValueChange;
    public bool HasLimits;
    public float MinValue;
    public float MaxValue = 1;
    
    public void Apply(World world)
    {
        // With limits, a change whose result would leave the MinValue to MaxValue range is skipped
        // entirely, not clamped. Example: stat 0.9 plus 0.2 gives 1.1, which exceeds 1, so nothing
        // changes. Results landing exactly on a bound are still applied.
        if (this.HasLimits)
        {
            float stat = AnimalSystem.GetStat(world, Stat);
            if(stat + ValueChange > MaxValue)
                return;

            if (stat + ValueChange < MinValue)
                return;
        }

        AnimalSystem.ChangeStat(world, Stat, this.ValueChange);
        // Only health decreases are recorded, as a positive amount stamped with the current world
        // time.
        if (Stat.ID == AnimalSystem.Health && this.ValueChange < 0)
        {
            world.Statistics.HealthDamageStat.Add(-ValueChange, world.Time.Time);
        }
    }
}
