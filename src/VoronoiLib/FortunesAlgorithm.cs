// VoronoiLib (outside library, only partly vendored): a small replacement written from the game's calls.
// Computes each site's Voronoi cell inside the bounds by clipping the bounds with the bisectors to the other sites,
// nearest grid rings first, until the remaining sites lie too far away to cut the cell.
using System;
using System.Collections.Generic;
using VoronoiLib.Structures;

namespace VoronoiLib
{
    public static class FortunesAlgorithm
    {
        public static LinkedList<VEdge> Run(ref List<FortuneSite> sites, int minX, int minY, int maxX, int maxY)
        {
            var edges = new LinkedList<VEdge>();
            var points = new Dictionary<(int, int), VPoint>();
            var index = new Dictionary<FortuneSite, int>();
            var grid = new Dictionary<(int, int), List<FortuneSite>>();
            int minCell = int.MaxValue, maxCell = int.MinValue;
            for (int i = 0; i < sites.Count; i++)
            {
                index[sites[i]] = i;
                (int, int) cell = Cell(sites[i].X, sites[i].Y);
                if (!grid.TryGetValue(cell, out List<FortuneSite> bucket))
                    grid[cell] = bucket = new List<FortuneSite>();
                bucket.Add(sites[i]);
                minCell = Math.Min(minCell, Math.Min(cell.Item1, cell.Item2));
                maxCell = Math.Max(maxCell, Math.Max(cell.Item1, cell.Item2));
            }

            for (int i = 0; i < sites.Count; i++)
            {
                FortuneSite site = sites[i];
                // Polygon in counter-clockwise order; each corner remembers the site whose bisector leads to the next corner (null = bounds)
                var polygon = new List<(float X, float Y, FortuneSite Other)>
                {
                    (minX, minY, null), (maxX, minY, null), (maxX, maxY, null), (minX, maxY, null)
                };

                (int cx, int cy) = Cell(site.X, site.Y);
                // A site in ring r lies at least (r - 1) cells away; beyond twice the cell's radius it cannot cut the cell
                for (int r = 0; r <= maxCell - minCell && (r - 1) * CellSize < 2f * Radius(polygon, site); r++)
                {
                    for (int x = cx - r; x <= cx + r; x++)
                    {
                        for (int y = cy - r; y <= cy + r; y += (x == cx - r || x == cx + r || r == 0) ? 1 : 2 * r)
                        {
                            if (!grid.TryGetValue((x, y), out List<FortuneSite> bucket))
                                continue;
                            foreach (FortuneSite other in bucket)
                            {
                                if (other != site)
                                    polygon = Clip(polygon, site, other);
                            }
                        }
                    }
                }

                for (int c = 0; c < polygon.Count; c++)
                {
                    FortuneSite other = polygon[c].Other;
                    var next = polygon[(c + 1) % polygon.Count];
                    if (other == null || index[other] < i || (polygon[c].X == next.X && polygon[c].Y == next.Y))
                        continue;

                    // The site lies left of Start -> End, since the polygon runs counter-clockwise
                    var edge = new VEdge(Point(points, polygon[c].X, polygon[c].Y), Point(points, next.X, next.Y), site, other);
                    edges.AddLast(edge);
                    site.Cell.Add(edge);
                    other.Cell.Add(edge);
                    site.Neighbors.Add(other);
                    other.Neighbors.Add(site);
                }
            }

            return edges;
        }

        static List<(float X, float Y, FortuneSite Other)> Clip(List<(float X, float Y, FortuneSite Other)> polygon, FortuneSite site, FortuneSite other)
        {
            // Keep the half plane closer to site: dot(p - mid, other - site) <= 0
            float nx = other.X - site.X, ny = other.Y - site.Y;
            float mx = (other.X + site.X) / 2f, my = (other.Y + site.Y) / 2f;
            var result = new List<(float X, float Y, FortuneSite Other)>();

            for (int c = 0; c < polygon.Count; c++)
            {
                var a = polygon[c];
                var b = polygon[(c + 1) % polygon.Count];
                float da = (a.X - mx) * nx + (a.Y - my) * ny;
                float db = (b.X - mx) * nx + (b.Y - my) * ny;

                if (da <= 0)
                    // A corner on the bisector, whose next corner is removed, now leads along the bisector
                    result.Add(da == 0 && db > 0 ? (a.X, a.Y, other) : a);
                if ((da < 0 && db > 0) || (da > 0 && db < 0))
                {
                    float t = da / (da - db);
                    // Entering the removed side: the new corner leads along the bisector; leaving it: along the old edge
                    result.Add((a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t, da < 0 ? other : a.Other));
                }
            }

            return result;
        }

        const float CellSize = 1f;

        static (int, int) Cell(float x, float y)
        {
            return ((int)MathF.Floor(x / CellSize), (int)MathF.Floor(y / CellSize));
        }

        // The distance from the site to the cell's farthest corner
        static float Radius(List<(float X, float Y, FortuneSite Other)> polygon, FortuneSite site)
        {
            float radius = 0f;
            foreach (var corner in polygon)
                radius = MathF.Max(radius, MathF.Sqrt((corner.X - site.X) * (corner.X - site.X) + (corner.Y - site.Y) * (corner.Y - site.Y)));
            return radius;
        }

        static VPoint Point(Dictionary<(int, int), VPoint> points, float x, float y)
        {
            var key = ((int)MathF.Round(x * 1000f), (int)MathF.Round(y * 1000f));
            if (!points.TryGetValue(key, out VPoint point))
                points[key] = point = new VPoint(x, y);
            return point;
        }
    }
}
