using System.Linq;
using UnityEngine;
using Xunit;

public class WorldMapTests
{
    [Fact]
    public void TheWorldMapOfANewGameLinksEveryTileToItsNearNeighbours()
    {
        World world = GameHost.NewGame();
        // A new world's map moves its origin on the map thread first; a rebuild meanwhile would race it
        SaveLoadTests.SettleWorldMap();
        WorldMapSystem.RebuildMap(world);

        var tiles = world.WorldMap.MapSections.SelectMany(column => column).SelectMany(section => section.Tiles).ToList();
        Assert.NotEmpty(tiles);
        Assert.All(tiles, tile =>
        {
            var neighbours = tile.GetNeighbours().ToList();
            Assert.NotEmpty(neighbours);
            // Links must be mutual, so any tile n lists must list this tile back.
            Assert.All(neighbours, n => Assert.Contains(tile, n.GetNeighbours()));
            // Near means under 3 units between Voronoi sites; a link to a far tile fails the test.
            Assert.All(neighbours, n => Assert.True(Vector3.Distance(tile.VoronoiSite.Position(), n.VoronoiSite.Position()) < 3f));
        });
    }
}
