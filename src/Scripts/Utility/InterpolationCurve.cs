// A curve set in the settings as points (x, y), evaluated by linear interpolation between them and held flat past the ends.
using System;
using UnityEngine;

[Serializable]
public class InterpolationCurve
{
    // Sorted by x
    public Vector2[] Points;

    public float Evaluate(float x)
    {
        if (Points == null || Points.Length == 0)
        {
            return 0;
        }
        if (x <= Points[0].x)
        {
            return Points[0].y;
        }
        for (int i = 1; i < Points.Length; i++)
        {
            if (x <= Points[i].x)
            {
                Vector2 from = Points[i - 1];
                Vector2 to = Points[i];
                return Mathf.Lerp(from.y, to.y, (x - from.x) / (to.x - from.x));
            }
        }
        return Points[Points.Length - 1].y;
    }
}
