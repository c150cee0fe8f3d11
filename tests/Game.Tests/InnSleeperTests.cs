using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

/// <summary>The Inn's rooms online: sleeping there, and attacks on those asleep.</summary>
public class InnSleeperTests
{
    /// <summary>Strong enough to win any fight at the Inn with one blow.</summary>
    private static void MakeStrong(Player player)
    {
        player.BaseStrength = 300;
        player.BaseMaxHP = 1000;
        player.RecalculateStats();
        player.HP = player.MaxHP;
    }

    [Fact]
    public async Task AliceSleepsGuardedAndBobKillsTheGuardAndHerAndSheWakesToReadIt()
    {
        var db = TestSupport.OnlineDatabase();
        var alice = await TestSupport.AsOnline("alice", db);
        alice.Gold = 500;
        // N, yes, hire guard 1 (a rookie), no more, the pause before play ends
        await TestSupport.Play(alice, GameLocation.TheInn, "N", "Y", "1", "", "");
        var backend = (SqlSaveBackend)SaveSystem.Instance.Backend;
        var sleeper = Assert.Single(await backend.GetSleepingPlayers());
        Assert.Equal(("alice", "inn", false), (sleeper.Username, sleeper.SleepLocation, sleeper.IsDead));
        Assert.Contains("rookie", sleeper.GuardsJson);
        // level 1: the room 75, the rookie 100 x 1.1
        Assert.Equal(500 - 75 - 110, (await backend.ReadGameData("alice"))!.Player!.Gold);

        var bob = await TestSupport.AsOnline("bob", db);
        MakeStrong(bob);
        // K, her name, a blow for the guard, a blow for her, the pause after
        var output = await TestSupport.Play(bob, GameLocation.TheInn, "K", "alice", "A", "A", "");
        Assert.Contains(Loc.Get("inn.atk_cut_down_guard", Loc.Get("inn.guard_rookie")), output);
        Assert.Equal(100 + 157, bob.Gold);
        sleeper = Assert.Single(await backend.GetSleepingPlayers());
        Assert.True(sleeper.IsDead);
        Assert.Equal("[]", sleeper.GuardsJson);
        Assert.Equal(315 - 157, (await backend.ReadGameData("alice"))!.Player!.Gold);

        alice = await TestSupport.AsOnline("alice", db);
        var (terminal, woke) = TestSupport.Scripted("");
        await InnLocation.WakeFromRoom(terminal, alice);
        Assert.Contains(Loc.Get("inn.wake_attacked", "bob", 157, 0), woke.ToString());
        Assert.Equal((158, GameLocation.Temple), (alice.Gold, (GameLocation)alice.Location));
        Assert.Empty(await backend.GetSleepingPlayers());
    }

    [Fact]
    public async Task ATownspersonAsleepAtTheInnAtNightIsMurdered()
    {
        var bob = await TestSupport.AsOnline("bob", TestSupport.OnlineDatabase());
        MakeStrong(bob);
        await NPCSpawnSystem.Instance.InitializeClassicNPCs();
        Assert.Empty(WorldSimulator.GetSleepingNPCsAt("inn"));
        DailySystemManager.Instance.MinuteOfDay = 23 * 60;
        // online the hour is the real clock's: 23:00
        DailySystemManager.UtcNow = () => DateTime.UtcNow.Date.AddHours(23);
        Assert.Contains("Pip Tumblewick", WorldSimulator.GetSleepingNPCsAt("inn"));

        var output = await TestSupport.Play(bob, GameLocation.TheInn, "K", "Pip Tumblewick", "A", "");
        var pip = NPCSpawnSystem.Instance.GetNPCByName("Pip Tumblewick")!;
        Assert.True(pip.IsDead);
        Assert.Equal((100 + 3 * 40, 1), (bob.Gold, bob.MurderWeight));
        Assert.Contains(Loc.Get("base.news_murder", "Pip Tumblewick"), NewsSystem.Instance.Items.Select(n => n.Text));
        Assert.DoesNotContain("Pip Tumblewick", WorldSimulator.GetSleepingNPCsAt("inn"));
    }
}
