// VoronoiLib (outside library, only partly vendored): a corner of the diagram, shared by the edges that meet there.
using UnityEngine;

namespace VoronoiLib.Structures
{
    public class VPoint
    {
        public float X { get; }
        public float Y { get; }
        public bool IsOnBiomeBorder;

        public VPoint(float x, float y)
        {
            X = x;
            Y = y;
        }

        public Vector3 ToVector3()
        {
            return new Vector3(X, 0, Y);
        }
    }
}
