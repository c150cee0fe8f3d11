/*
 * Drives the Inn through scripted key presses with TestSupport.Play, then checks the player's
 * gold, stats, buffs, HP and the game clock. Each test starts from a fresh TestSupport.NewGame
 * player. Keys are fed in the order the Inn's menus ask for them. An empty string answers a key
 * pause, which the test comments mark as "(key)".
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class InnTests
{
    [Fact]
    public async Task ADrinkCostsFiveGoldAndGivesTheAleBuff()
    {
        var player = TestSupport.NewGame();
        long strength = player.Strength;
        await TestSupport.Play(player, GameLocation.TheInn, "D", "");
        // With the five-gold price, the expected 95 means a new game starts with 100 gold.
        Assert.Equal(95, player.Gold);
        // The ale raises Strength at once by exactly 2, measured against the value read before the
        // drink.
        Assert.Equal(strength + 2, player.Strength);
        Assert.Contains(player.Buffs, b => b.Source == InnLocation.AleBuffSource);
    }

    [Fact]
    public async Task ADrinkIsRefusedWithoutTheGold()
    {
        var player = TestSupport.NewGame();
        // Four gold is one short of the five-gold drink.
        player.Gold = 4;
        var output = await TestSupport.Play(player, GameLocation.TheInn, "D");
        Assert.Equal(4, player.Gold);
        Assert.Empty(player.Buffs);
        // The refusal text is built from the same key and the DrinkPrice argument, so the check
        // follows the message format.
        Assert.Contains(Loc.Get("inn.drink_no_gold", InnLocation.DrinkPrice), output);
    }

    [Fact]
    public async Task TheBartenderServesAndTalks()
    {
        var player = TestSupport.NewGame();
        // bartender, rumors (key), back; bartender, drink (key), back
        var output = await TestSupport.Play(player, GameLocation.TheInn, "B", "2", "", "B", "1", "");
        Assert.Contains(Loc.Get("inn.bartender_header"), output);
        Assert.Equal(95, player.Gold);
    }

    [Fact]
    public async Task TalkingToAPatronChatsAsksRumorsAndDungeonsAndWarmsThem()
    {
        var player = TestSupport.NewGame();
        // T, pick the first patron, 1 chat (key), 2 rumors (key), 3 dungeons (key), 0 farewell
        var output = await TestSupport.Play(player, GameLocation.TheInn, "T", "1", "1", "", "2", "", "3", "", "0");
        // Takes the first active NPC whose location is "The Inn", the same patron the script chose
        // with "1".
        var patron = NPCSpawnSystem.Instance.ActiveNPCs.First(n => n.CurrentLocation == "The Inn");
        Assert.Contains(Loc.Get("base.talking_to", patron.Name2), output);
        Assert.Contains(Loc.Get("base.ask_rumors_to", patron.Name2), output);
        Assert.Contains(Loc.Get("base.ask_dungeons_to", patron.Name2), output);
        // One conversation moves the relationship status to 1.
        Assert.Equal(1, RelationshipSystem.GetRelationshipStatus(player, patron));
    }

    [Fact]
    public async Task GossipRetellsTheTownsNews()
    {
        var player = TestSupport.NewGame();
        NewsSystem.Instance.Newsy("The miller's cow ran off.");
        var output = await TestSupport.Play(player, GameLocation.TheInn, "U", "");
        // The expected text begins in lower case although the news was posted capitalised, so the
        // gossip line places the item mid-sentence.
        Assert.Contains("the miller's cow ran off.", output);
    }

    [Fact]
    public async Task RestingAtATableHealsHalfOfWhatIsMissing()
    {
        var player = TestSupport.NewGame();
        // Twenty HP missing: resting restores half of that, 10, so the player ends at MaxHP - 10.
        player.HP = player.MaxHP - 20;
        await TestSupport.Play(player, GameLocation.TheInn, "E", "");
        Assert.Equal(player.MaxHP - 10, player.HP);
    }

    [Fact]
    public async Task SleepingWaitsForNightThenBringsTheMorning()
    {
        var player = TestSupport.NewGame();
        player.HP = 1;
        // The first sleep comes before nightfall and is refused, so the day counter stays at 1.
        var output = await TestSupport.Play(player, GameLocation.TheInn, "Z", "");
        Assert.Contains(Loc.Get("inn.sleep_not_late"), output);
        Assert.Equal(1, DailySystemManager.Instance.CurrentDay);

        // 21 * 60 = 1260 minutes past midnight, which is 21:00 and late enough to sleep.
        DailySystemManager.Instance.MinuteOfDay = 21 * 60;
        // The second blank answers one more pause after waking.
        await TestSupport.Play(player, GameLocation.TheInn, "Z", "", "");
        // Sleeping past midnight moves the counter to day 2, and the minute of day falls in the
        // "morning" period.
        Assert.Equal((2, "morning"), (DailySystemManager.Instance.CurrentDay, DailySystemManager.TimePeriod(DailySystemManager.Instance.MinuteOfDay)));
        // A full night restores HP from 1 to MaxHP, not just half the gap as resting does.
        Assert.Equal(player.MaxHP, player.HP);
    }

    [Fact]
    public async Task HelpListsTheQuickCommands()
    {
        var player = TestSupport.NewGame();
        var output = await TestSupport.Play(player, GameLocation.TheInn, "?", "");
        Assert.Contains(Loc.Get("base.quick_commands"), output);
        // "/stats" is matched literally, so the help screen must show the command as typed.
        Assert.Contains("/stats", output);
    }
}
