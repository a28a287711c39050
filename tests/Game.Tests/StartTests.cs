using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void NewGameFromTheStartScreenRunsAWorldWhoseVillagersWork()
    {
        World world = GameHost.NewGame("Pioneers");
        Assert.Equal("Pioneers", Game.CurrentSaveFile.Name);
        var before = world.Workers.Values.ToDictionary(w => w, w => w.Position);

        EngineLoop.RunFrames(300);

        Assert.Contains(world.Workers.Values, w => w.Position != before[w]);
        Assert.Contains("Day 0", Commands.RenderScreen());
    }
}
