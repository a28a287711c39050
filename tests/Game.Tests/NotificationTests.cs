/*
 * Checks that notifications reach both the world's list and the on-screen log. One test uses a new
 * day, and the other fills the log past its capacity.
 */
using System.Linq;
using Xunit;

// Notifications: posted into the world's list and the log panel on screen.
public class NotificationTests
{
    [Fact]
    public void NewDayPostsANotificationWithTheDayNumberInTheLog()
    {
        World world = GameHost.NewGamePastTheIntro();
        Assert.DoesNotContain("begins.", Commands.RenderScreen());

        // Day 1 starts at 600 s; the game starts at 150 s
        GameHost.Run("console UnlockTimeScale", "action General/MaxSpeed");
        // The run is bounded by 300. Two more frames let the log panel show the entry.
        Village.RunUntil(() => world.Time.Days >= 1, 300);
        GameHost.Run("frames 2");

        NotificationData newDay = world.Notifications.NotificationEntries.Single(n => n.Setting == Game.Settings.Notifications.NewDay);
        // The day number is passed to the localised text as the "Day" parameter.
        Assert.Equal("1", newDay.LocaParams["Day"]);
        Assert.Contains("Day 1 begins.", Commands.RenderScreen());
    }

    [Fact]
    public void NotificationLogKeepsTheNewestEntriesUpToItsMaximum()
    {
        World world = GameHost.NewGamePastTheIntro();
        NotificationLogPanel log = Game.SceneReferences.UIRoot.LogPanel;
        NotificationData oldest = world.Notifications.NotificationEntries.First();

        // MaxCount new entries push out the oldest one. Both the world's list and the panel's
        // children stay capped at MaxCount.
        for (int i = 0; i < log.MaxCount; i++)
        {
            GameHost.Run("console AddNotification NotificationResearched");
        }

        Assert.Equal(log.MaxCount, log.EntryContainer.childCount);
        Assert.DoesNotContain(oldest, world.Notifications.NotificationEntries);
        Assert.Equal(log.MaxCount, world.Notifications.NotificationEntries.Count);
    }
}
