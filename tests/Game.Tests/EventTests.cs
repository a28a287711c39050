using System.Linq;
using Xunit;

// Events: global events scheduled into the running world and processed by GlobalEventSystem.
public class EventTests
{
    [Fact]
    public void ScheduledEventGrantsItsKnowledgeOnceAndEnds()
    {
        World world = GameHost.NewGamePastTheIntro();
        GlobalEventSetting supplies = Game.Settings.EventSettings.Single(e => e.name == "FoundSupplies");
        // Taken before scheduling, so the difference below is what the event alone granted.
        int before = world.Research.KnowledgeAmount;

        GlobalEventData data = GlobalEventSystem.ScheduleEvent(world, supplies);
        GameHost.Run("frames 30");

        // The event grants an amount in this range. It must equal the amount recorded on the
        // event's data, so it was granted exactly once; a second grant would double the
        // difference.
        Assert.InRange(world.Research.KnowledgeAmount - before, 5, 15);
        Assert.Equal(data.Data.ReceivedKnowledgeAmount, world.Research.KnowledgeAmount - before);
        // Once granted, the event leaves the active list.
        Assert.DoesNotContain(data, world.GlobalEvents.ActiveEvents);
    }

    [Fact]
    public void UnansweredDecisionTakesTheDefaultAnswerWhenItsTimeRunsOut()
    {
        World world = GameHost.NewGamePastTheIntro();
        ScavengingMission wreck = Game.Settings.ScavengingMissions.Single(m => m.name == "ScavengeWreck");
        // The default answer (Search) finds supplies for sure: its collapse outcome gets no chance
        wreck.Outcome.Decision.Answers[0].Outcomes[1].Chance = 0;
        int before = world.Research.KnowledgeAmount;

        GlobalEventData decision = GlobalEventSystem.ScheduleEvent(world, wreck, FieldOccupantID.None);
        GameHost.Run("frames 30");
        // 30 frames are far short of the decision's time, so it is still open and unanswered.
        Assert.False(decision.DecisionMade);
        Assert.Contains(decision, world.GlobalEvents.ActiveEvents);

        // DecisionDuration 60 s, at the unlocked top speed
        GameHost.Run("console UnlockTimeScale", "action General/MaxSpeed");
        Village.RunUntil(() => world.Research.KnowledgeAmount > before, 60);

        // Only the default answer, taken on timeout, could have granted the knowledge.
        Assert.True(decision.DecisionMade);
        Assert.DoesNotContain(decision, world.GlobalEvents.ActiveEvents);
        Assert.InRange(world.Research.KnowledgeAmount - before, 5, 15);
    }

    [Fact]
    public void ExpiringStatusEffectSchedulesItsFollowUpEvent()
    {
        World world = GameHost.NewGamePastTheIntro();
        StatusEffectSetting fog = Game.Settings.StatusEffectSettings.Single(s => s.name == "PoisonFog");
        fog.Time.TriggerEventAfter = true;
        fog.Time.Event = Game.Settings.EventSettings.Single(e => e.name == "FoundSupplies");
        int before = world.Research.KnowledgeAmount;

        GameHost.Run("console AddStatusEffect PoisonFog", "console UnlockTimeScale", "action General/MaxSpeed");
        // Until it ends (a poison cloud the Onbu walks into on the map starts it anew), then the event's frames
        Village.RunUntil(() => world.StatusEffects.GetStatusEffect(fog) == null, 600);
        GameHost.Run("frames 30");

        Assert.InRange(world.Research.KnowledgeAmount - before, 5, 15);
    }
}
