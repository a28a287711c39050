// A balancing value that changes over a course (e.g. probability per waypoint), with the bounds its values are set within.
using System;

[Serializable]
public class BalancingCurve
{
    public float MinValue;
    public float MaxValue;
    public InterpolationCurve Curve = new InterpolationCurve();

    public BalancingCurve(float minValue, float maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }
}
