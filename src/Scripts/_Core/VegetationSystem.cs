/*
 * Spawns vegetation occupants on a timer for each vegetation setting. Init gives each setting its
 * first due time, and Update, when called, handles each setting whose time has come. A due setting
 * whose conditions hold picks one occupant and tries a bounded number of random cells in its
 * animal region. It places the occupant on the first cell that is free and, unless ground checks
 * are off, whose texture colour matches an allowed ground type. The next due time is set again
 * whether or not anything spawned.
 */
using MSLib.Linq;

public static class VegetationSystem
{
    /// <summary>
    /// NextVegetationSpawns is indexed in step with Game.Settings.Vegetations, so Init must run
    /// before Update and again if the settings array changes length.
    /// </summary>
    public static void Init(World world)
    {
        var settings = Game.Settings.Vegetations;
        var time = world.Time.Time;
        world.NextVegetationSpawns = new double[settings.Length];
        for (int i = 0; i < settings.Length; i++)
        {
            world.NextVegetationSpawns[i] = time + settings[i].SpawnCooldown.Random();
        }
    }

    /// <summary>
    /// Settings are handled independently, and at most one occupant per setting is placed per call.
    /// </summary>
    public static void Update(World world)
    {
        var settings = Game.Settings.Vegetations;
        var time = world.Time.Time;
        for (int i = 0; i < settings.Length; i++)
        {
            if (time >= world.NextVegetationSpawns[i])
            {
                if (ConditionHelper.AreValid(settings[i].SpawnConditions, world))
                {
                    var occupant = settings[i].Occupants.RandomElement();
                    var region = settings[i].Region;
                    var gridpositions = world.AnimalRegions[(int)region].Positions;
                    // j runs from 0 to 30 inclusive, giving 31 tries. If all fail, nothing spawns
                    // this cycle and the next attempt waits a full cooldown.
                    for (int j = 0; j <= 30; j++) // do not loop forever... only a limited number of tries
                    {
                        var gridpos = gridpositions.RandomElement();
                        if (settings[i].GroundSetting.SpawnOnEverything)
                        {
                            if (WorldUtil.IsGridRegionFreeAndNoPlot(world, gridpos, occupant.Size, region, false))
                            {
                                WorldUtil.CreateFieldOccupant(world, occupant, gridpos, FieldOccupantState.Complete, true, 0);
                                break;
                            }
                        }
                        else
                        {
                            // Check if the gridpos has the correct color
                            var color = WorldUtil.GetFieldColour(world, gridpos);
                            bool goodcolor = false;
                            foreach (var field in settings[i].GroundSetting.GroundTypes)
                            {
                                // A colour distance under 0.1 from any listed ground type counts
                                // as a match.
                                if (Utilities.ColorUtil.Distance(field.TextureColor, color) < 0.1)
                                {
                                    goodcolor = true;
                                }
                            }
                            if (goodcolor && WorldUtil.IsGridRegionFreeAndNoPlot(world, gridpos, occupant.Size, region, false))
                            {
                                WorldUtil.CreateFieldOccupant(world, occupant, gridpos, FieldOccupantState.Complete, true, 0);
                                break;
                            }
                        }
                    }
                }

                // Rescheduled from the current time rather than the old due time, so a late update
                // does not cause catch-up spawns. Failed conditions reschedule too, e.g. a
                // cooldown draw of 15 at time 100 makes the setting due again at 115.
                world.NextVegetationSpawns[i] = time + settings[i].SpawnCooldown.Random();
            }
        }
    }
}
