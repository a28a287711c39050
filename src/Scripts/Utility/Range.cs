// A float range set in the settings, e.g. an interval or a volume. Global, so that it wins over System.Range.
using System;

[Serializable]
public struct Range
{
    public float Min;
    public float Max;

    public float Random()
    {
        return UnityEngine.Random.Range(Min, Max);
    }

    // The value at t (0 = Min, 1 = Max)
    public float Lerp(float t)
    {
        return UnityEngine.Mathf.Lerp(Min, Max, t);
    }
}
