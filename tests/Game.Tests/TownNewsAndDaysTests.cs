/*
 * Exercises online play, where several players share one database and its news, and the calendar
 * follows the real UTC clock through the static DailySystemManager.UtcNow. TestSupport.AsOnline
 * switches the process to a given player on a shared database, so a test moves between players by
 * calling it again. Tests that pin UtcNow set it back to DateTime.UtcNow at their end, because the
 * static setting would otherwise carry into later tests.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

/// <summary>The town's news, days and people as they go on: online news, the real clock, deaths and returns.</summary>
public class TownNewsAndDaysTests
{
    /// <summary>Online, 23:30 UTC on a day in March.</summary>
    private static readonly DateTime Night = new(2026, 3, 4, 23, 30, 0, DateTimeKind.Utc);

    [Fact]
    public async Task AMurderOnlineIsReadInTheOtherPlayersNews()
    {
        var db = TestSupport.OnlineDatabase();
        await TestSupport.AsOnline("bob", db);
        // bob's own process, online all along
        var bobsSession = new OnlineStateManager();
        // Start is given the SQL backend, so it must run after AsOnline has set the online
        // backend.
        bobsSession.Start((SqlSaveBackend)SaveSystem.Instance.Backend);

        var alice = await TestSupport.AsOnline("alice", db);
        // Strength is raised before RecalculateStats so that a single blow kills the sleeper.
        alice.BaseStrength = 300;
        alice.RecalculateStats();
        await NPCSpawnSystem.Instance.InitializeClassicNPCs();
        // Pinning the clock to Night puts the sleepers in the Inn for K to find.
        DailySystemManager.UtcNow = () => Night;
        // K, the sleeper's name, one blow, the pause after
        await TestSupport.Play(alice, GameLocation.TheInn, "K", "Pip Tumblewick", "A", "");
        var murder = Loc.Get("base.news_murder", "Pip Tumblewick");
        // The murder is written to the news exactly once.
        Assert.Single(NewsSystem.Instance.Items, n => n.Text == murder);

        await TestSupport.AsOnline("bob", db);
        // Switching to the other player does not bring the news in by itself; it arrives only when
        // that player's session reports a location change.
        Assert.DoesNotContain(NewsSystem.Instance.Items, n => n.Text == murder);
        bobsSession.UpdateLocation("Main Street");
        Assert.Single(NewsSystem.Instance.Items, n => n.Text == murder);
        DailySystemManager.UtcNow = () => DateTime.UtcNow;
    }

    [Fact]
    public async Task NewsMadeWhileAPlayerWasAwayIsReadOnceWhenTheyStart()
    {
        var db = TestSupport.OnlineDatabase();
        await TestSupport.AsOnline("alice", db);
        // News made by one player is saved with that player's game and then shown to the other
        // player on their next move.
        NewsSystem.Instance.Newsy("Alice was here.");
        await SaveSystem.Instance.SaveGame(GameEngine.Instance.CurrentPlayer!);

        var bob = await TestSupport.AsOnline("bob", db);
        OnlineStateManager.Instance.UpdateLocation("Main Street");
        Assert.Single(NewsSystem.Instance.Items, n => n.Text == "Alice was here.");
        await SaveSystem.Instance.SaveGame(bob);

        await TestSupport.AsOnline("alice", db);
        OnlineStateManager.Instance.UpdateLocation("Main Street");
        await TestSupport.AsOnline("bob", db);
        OnlineStateManager.Instance.UpdateLocation("Main Street");
        // After both players move again the item still appears once, so reading it again must not
        // add a copy.
        Assert.Single(NewsSystem.Instance.Items, n => n.Text == "Alice was here.");
    }

    [Fact]
    public async Task OnlineANightInTheCellShortensTheSentenceButKeepsTheRealDay()
    {
        var alice = await TestSupport.AsOnline("alice", TestSupport.OnlineDatabase());
        alice.DaysInPrison = 2;
        DailySystemManager.UtcNow = () => Night;
        // FollowRealClock sets the game day from the pinned UTC time, so realDay is the day the
        // real clock gives.
        DailySystemManager.Instance.FollowRealClock(alice);
        int realDay = DailySystemManager.Instance.CurrentDay;

        await TestSupport.Play(alice, GameLocation.Prison, "W");
        Assert.Equal(1, alice.DaysInPrison);
        // The sentence drops by one day while the calendar stays on the real day instead of moving
        // forward.
        Assert.Equal(realDay, DailySystemManager.Instance.CurrentDay);
        DailySystemManager.UtcNow = () => DateTime.UtcNow;
    }

    [Fact]
    public async Task OnlineTheRealDayTurnsThePrayerAndTheRealNightBringsSleepers()
    {
        var alice = await TestSupport.AsOnline("alice", TestSupport.OnlineDatabase());
        await NPCSpawnSystem.Instance.InitializeClassicNPCs();
        GodRegistry.SetWorshippedGod(alice, "Aurelion");
        // prayed on the save's day, day 1 at 8:00, long before the real one
        alice.MentalSourcesToday |= MentalDailySource.TemplePrayer;
        DailySystemManager.UtcNow = () => Night;

        var output = await TestSupport.Play(alice, GameLocation.Temple, "P", "");
        // Praying after the real clock has moved past the save's day first announces a new day,
        // and the prayer then counts again.
        Assert.Contains(Loc.Get("daily.new_day", DailySystemManager.Instance.CurrentDay), output);
        Assert.Contains(Loc.Get("temple.prayed", "Aurelion", TempleLocation.PrayerFavor), output);
        // The god-standing week worked out from the day must equal the world week for the pinned
        // real time.
        Assert.Equal(DailySystemManager.WorldWeekAt(Night), GodStandingPenalty.WeekOf(DailySystemManager.Instance.CurrentDay));

        // At the real night, K at the Inn lists the sleepers, and this classic townsperson is
        // among them.
        output = await TestSupport.Play(alice, GameLocation.TheInn, "K", "");
        Assert.Contains("Pip Tumblewick", output);
        DailySystemManager.UtcNow = () => DateTime.UtcNow;
    }

    [Fact]
    public async Task AfterSixtyDaysTheTownHasItsPeopleBackButNotTheMurdered()
    {
        var player = TestSupport.NewGame();
        player.BaseStrength = 500;
        player.RecalculateStats();
        // talk, first patron, attack and confirm, one blow, surrender to the guards, then the verdict
        await TestSupport.Play(player, GameLocation.TheInn, "T", "1", "6", "Y", "A", "S", "");
        // The first townsperson at the Inn is the one that was attacked, because the talk menu
        // numbers them in this order.
        var victim = NPCSpawnSystem.Instance.ActiveNPCs.First(n => n.CurrentLocation == "The Inn");
        Assert.True(victim.IsDead);

        // an hour of game time a world tick, as play joins them, for sixty days
        WorldSimulator.Instance.Random = new Random(15);
        for (int hour = 0; hour < 60 * 24; hour++)
            if (DailySystemManager.Instance.AdvanceGameTime(player, 60) > 0)
                await WorldSimulator.Instance.RunWorldSimulationTick();

        Assert.True(victim.IsDead);
        var town = NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n != victim).ToList();
        // The nine others are all still in the list.
        Assert.Equal(9, town.Count);
        // Anyone else still dead must have died less than ReturnDays ago, while the murdered
        // victim stays dead regardless.
        Assert.All(town, n => Assert.True(!n.IsDead || DailySystemManager.Instance.CurrentDay - n.DiedOnDay < WorldSimulator.ReturnDays));
        var news = NewsSystem.Instance.Items.Select(n => n.Text).ToList();
        // At least one townsperson has a death notice in the news and is alive now, so the dead do
        // come back.
        Assert.Contains(town, n => n.IsAlive && news.Contains(Loc.Get("world.died", n.Name2)));
    }
}
