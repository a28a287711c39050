/*
 * Maps a stat's current value to a status level, then to an icon, colour and blink factor, and
 * also reports a critical flag. Each lookup turns current (or 1 - current when inverted) into a
 * whole percentage, rounded up. It then scans Values from the last index down and stops at the
 * first threshold that is at least that percentage. With Values [100, 50, 25], a current of 0.3
 * gives 30, and the scan settles on index 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimalStatRangeColorAndIconSetting : ScriptableObjectGUID {

    public AnimalStatSetting State;

    public List<int> Values;

    public List<Sprite> Icons;

    public List<float> BlinkerFactor;

    public List<Color> Colors;

    public Vector2Int CriticalRange;

    /// <summary>
    /// At least one colour is required, because GetColor falls back to Colors[0].
    /// </summary>
    private bool CheckMinInput(ref string message) {
        if (Colors == null || Colors.Count == 0) {
            message = "One color is needed, else provide one for every range";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Icons and Values must have equal counts, since GetIcon indexes Icons by the level found in
    /// Values. Each value must lie in 0–100.
    /// </summary>
    private bool CheckInputs(ref string message) {
        if (Icons.Count != Values.Count) {
            message = "Lists need to be the same lenght";
            return false;
        }

        for (int i = 0; i < Values.Count; i++) {
            if (Values[i] > 100) {
                message = "Value cannot be bigger than 100%";
                return false;
            }
            if (Values[i] < 0) {
                message = "Value cannot be smaller than 0%";
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Per-level factors apply only when BlinkerFactor has one entry per value. Otherwise, or when
    /// no level matches, the first entry is returned.
    /// </summary>
    internal float GetBlinkerFactor(float current, bool inverted) {
        // CeilToInt rounds up, so 0.301 becomes 31, and 0.25 inverted becomes 75.
        int valueInPercent = Mathf.CeilToInt((inverted ? 1 - current : current) * 100);

        if (BlinkerFactor.Count == Values.Count) {
            int statusLevel = -1;
            for (int i = Values.Count - 1; statusLevel < 0 && i >= 0; i--) {
                if (valueInPercent <= Values[i]) {
                    statusLevel = i;
                }
            }

            if (statusLevel >= 0) {
                return BlinkerFactor[statusLevel];
            }
        }
        return BlinkerFactor[0];

    }

    public Color GetColor(float current, bool inverted) {
        int valueInPercent = Mathf.CeilToInt((inverted ? 1 - current : current) * 100);

        if (Colors.Count == Values.Count) {
            int statusLevel = -1;
            for (int i = Values.Count - 1; statusLevel < 0 && i >= 0; i--) {
                if (valueInPercent <= Values[i]) {
                    statusLevel = i;
                }
            }

            if (statusLevel >= 0) {
                return Colors[statusLevel];
            }
        }

        return Colors[0];
    }

    /// <summary>
    /// Both ends of CriticalRange are excluded. With (0, 20), the percentages 1 through 19 are
    /// critical, but 0 and 20 are not.
    /// </summary>
    internal bool IsCritical(float current, bool inverted) {
        int valueInPercent = Mathf.CeilToInt((inverted ? 1 - current : current) * 100);

        if (valueInPercent > CriticalRange.x && valueInPercent < CriticalRange.y) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Unlike colour and blink, there is no count check here. If no threshold is at least the
    /// percentage, a warning is logged and null is returned.
    /// </summary>
    public Sprite GetIcon(float current, bool inverted) {
        int valueInPercent = Mathf.CeilToInt((inverted ? 1 - current : current) * 100);

        int statusLevel = -1;
        for (int i = Values.Count - 1; statusLevel < 0 && i >= 0; i--) {
            if (valueInPercent <= Values[i]) {
                statusLevel = i;
            }
        }

        if (statusLevel >= 0) {
            return Icons[statusLevel];
        }

        Debug.LogWarning("Animal stat range image not found");

        return null;
    }
}
