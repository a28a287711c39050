// VoronoiLib (outside library, only partly vendored): a site of the diagram, carrying the game's map tile.
using System.Collections.Generic;
using UnityEngine;

namespace VoronoiLib.Structures
{
    public class FortuneSite
    {
        public float X { get; }
        public float Y { get; }
        public MapTile Tile { get; }
        public List<VEdge> Cell { get; } = new List<VEdge>();
        public List<FortuneSite> Neighbors { get; } = new List<FortuneSite>();

        public FortuneSite(float x, float y, MapTile tile)
        {
            X = x;
            Y = y;
            Tile = tile;
        }

        public Vector3 Position()
        {
            return new Vector3(X, 0, Y);
        }
    }
}
