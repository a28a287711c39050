/*
 * Holds the inputs for building a ground map: a texture of blocked ground, the fill style, whether
 * areas are smoothed, how many passes to run, and the ground types to place. It also has a slot
 * for the generated texture. ValidateGroundTypes checks a list of ground types and reports the
 * first problem through a ref string.
 */
using System.Collections.Generic;
using UnityEngine;

public class GroundLevelGeneratorSettings : ScriptableObject
{
    public enum FillType
    {
        Organic,
        HardEdges
    };

    public Texture2D GroundBlocked;
    public FillType MapFillType = FillType.Organic;
    public bool SmoothAreas;
    [Range(1, 5)]
    public int NumberOfPasses;
    public List<GroundType> UsedGrounds = new List<GroundType>();
    public Texture2D GeneratedGround;

    void Generate()
    {
    }

    /// <summary>
    /// Stops at the first failing ground and writes error only then. An empty list returns true and
    /// leaves error unchanged. Colour, seed count and percentage range are checked for each ground
    /// before the sum over all grounds.
    /// </summary>
    public bool ValidateGroundTypes(List<GroundType> grounds, ref string error)
    {
        int percentage;
        foreach (GroundType g in grounds)
        {
            if(g.Settings.TextureColor == Color.black || g.Settings.TextureColor == Color.white)
            {
                error = "The ground Colour should not be white or black"; return false;
            }
            if(g.StartSeedlings <= 0)
            {
                error = "Number of Seeds needs to be at least 1"; return false;
            }
            percentage = 0;
            if (g.PercentageOfGround < 0 || g.PercentageOfGround > 100)
            {
                error = "The percentage of the ground usage should be between 0 and 100, 100 means no influence on the map"; return false;
            }
            foreach (GroundType ground in grounds)
            {
                percentage += ground.PercentageOfGround;
            }
            // Two sums pass: exactly 100, or every ground at 100. With three grounds, 50+30+20 =
            // 100 passes, and 100+100+100 = 300 = 3*100 passes, but 50+50+50 = 150 fails.
            if (percentage != 100 && percentage != grounds.Count * 100)
            {
                if (percentage != grounds.Count * 100)
                {
                    error = "The sum of percentages must be 100 or all Grounds need the value 100"; return false;
                }
                else
                {
                    error = "The sum of percentages must be 100"; return false;
                }
            }
        }
        return true;
    }

    [System.Serializable]
    public struct GroundType
    {
        public FieldSettings Settings;
        public int StartSeedlings;
        public int PercentageOfGround;
        public GroundType(FieldSettings settings, int startSeeds, int percentageOfGround)
        {
            Settings = settings;
            StartSeedlings = startSeeds;
            PercentageOfGround = percentageOfGround;
        }
    }
}
