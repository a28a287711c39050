/*
 * Event in Fortune's Voronoi sweep, with a position and comparable so events can be ordered.
 */
using System;

namespace VoronoiLib.Structures
{
    internal interface FortuneEvent : IComparable<FortuneEvent>
    {
        float X { get; }
        float Y { get; }
    }
}
