using System.Collections.Generic;
using System.Linq;
using VoronoiLib;
using VoronoiLib.Structures;
using Xunit;

public class WorldMapTests
{
    [Fact]
    public void VoronoiSitesOfAGridOfTilesNeighbourTheirAdjacentTiles()
    {
        // Sites laid out as WorldMapSystem.RebuildMap lays them: a 3x3 grid of tiles
        var tiles = new MapTile[3, 3];
        var sites = new List<FortuneSite>();
        for (int x = 0; x < 3; x++)
        for (int y = 0; y < 3; y++)
        {
            tiles[x, y] = new MapTile { X = x, Y = y };
            tiles[x, y].VoronoiSite = new FortuneSite(x * 2 + 1, y * 2 + 1, tiles[x, y]);
            sites.Add(tiles[x, y].VoronoiSite);
        }

        LinkedList<VEdge> edges = FortunesAlgorithm.Run(ref sites, 0, 0, 6, 6);

        Assert.Equal(12, edges.Count);
        Assert.Equal(new[] { (0f, 1f), (1f, 0f), (1f, 2f), (2f, 1f) },
            tiles[1, 1].GetNeighbours().Select(t => (t.X, t.Y)).OrderBy(p => p));
        Assert.Equal(2, tiles[0, 0].GetNeighbours().Count());
        Assert.All(tiles[1, 1].VoronoiSite.Cell, e => Assert.Equal(2f, (e.End.ToVector3() - e.Start.ToVector3()).magnitude, 3));
    }
}
