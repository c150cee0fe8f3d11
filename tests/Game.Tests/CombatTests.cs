/*
 * Drives CombatEngine fights and Inn and Temple scenes with scripted input, then checks the
 * resulting player state. The inputs are single menu letters such as "A" to attack, "F" to flee
 * and "P" for a potion. Each test starts from a fresh game whose purse holds 100 gold, as the gold
 * sums below show.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class CombatTests
{
    /// <summary>
    /// A weak foe whose Gold (7) and Experience (12) show up in the victory totals. The HP can be
    /// raised so that one blow cannot end the fight.
    /// </summary>
    private static Monster Rat(long hp = 5) => new() { Name = "Rat", Level = 1, HP = hp, MaxHP = hp, Strength = 1, Gold = 7, Experience = 12 };

    [Fact]
    public async Task AWonFightPaysExperienceAndGold()
    {
        var player = TestSupport.NewGame();
        var (terminal, output) = TestSupport.Scripted("A");
        var result = await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { Rat() });
        Assert.True(result.Victory);
        // 12 experience from the rat, and 100 starting gold plus its 7.
        Assert.Equal((12, 107), (player.Experience, player.Gold));
        Assert.Contains(Loc.Get("combat.victory"), output.ToString());
    }

    [Fact]
    public async Task FleeingEndsTheFightWithoutSpoils()
    {
        var player = TestSupport.NewGame();
        var (terminal, _) = TestSupport.Scripted("F");
        // At 500 HP the rat survives a round, so the fight ends only by fleeing, and no spoils are
        // paid.
        var result = await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { Rat(500) });
        Assert.Equal(CombatOutcome.PlayerEscaped, result.Outcome);
        Assert.Equal((0, 100), (player.Experience, player.Gold));
    }

    [Fact]
    public async Task AnEliteFrenziesBelowHalfHealthAndItsVenomPoisons()
    {
        var player = TestSupport.NewGame();
        // HP 40 of MaxHP 100 is below half, so the Frenzied affix fires on the first round;
        // Strength is expected to rise from 8 to 10.
        var elite = new Monster { Name = "Brute", Level = 2, HP = 40, MaxHP = 100, Strength = 8, IsElite = true,
            EliteAffixes = { EliteAffixes.Frenzied, EliteAffixes.Venomous } };
        var (terminal, output) = TestSupport.Scripted("A", "F");
        await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { elite });
        Assert.Equal(10, elite.Strength);
        Assert.True(player.HasStatus(StatusEffect.Poisoned));
        Assert.Contains(Loc.Get("combat.elite_frenzy", "Brute"), output.ToString());
    }

    [Fact]
    public async Task APotionHealsInTheFight()
    {
        var player = TestSupport.NewGame();
        // A single potion, used with "P", must be spent and must lift HP from 5 to above 20.
        player.Healing = 1;
        player.HP = 5;
        var (terminal, _) = TestSupport.Scripted("P", "F");
        await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { Rat(500) });
        Assert.Equal(0, player.Healing);
        Assert.True(player.HP > 20);
    }

    [Fact]
    public async Task LosingToSethAbleWakesThePlayerAtTheTemple()
    {
        var player = TestSupport.NewGame();
        // F, confirm, then attack until beaten; the knock-out notice, the Temple wake-up notice
        var lines = new[] { "F", "Y" }.Concat(Enumerable.Repeat("A", 30)).ToArray();
        await TestSupport.Play(player, GameLocation.TheInn, lines);
        Assert.Equal(GameLocation.Temple, (GameLocation)player.Location);
        Assert.Equal(player.MaxHP / 4, player.HP);
    }

    [Fact]
    public async Task SethAbleFightsTwiceADayAtMost()
    {
        var player = TestSupport.NewGame();
        // two fights fled, then a third challenge is turned away
        var output = await TestSupport.Play(player, GameLocation.TheInn, "F", "Y", "F", "", "F", "Y", "F", "", "F", "");
        Assert.Contains(Loc.Get("inn.seth_enough_today"), output);
    }

    [Fact]
    public async Task AMurderEndsInPrisonAndTheSentenceIsServed()
    {
        // The magistrate condemns half of all murderers to death; play until one is spared.
        for (int attempt = 0; attempt < 40; attempt++)
        {
            var player = TestSupport.NewGame();
            // Strength 500 lets the single "A" kill the patron in one blow.
            player.BaseStrength = 500;
            player.RecalculateStats();
            // talk, first patron, attack and confirm, one blow, surrender to the guards, then the verdict
            var output = await TestSupport.Play(player, GameLocation.TheInn, "T", "1", "6", "Y", "A", "S", "");
            if (GameEngine.Instance.IsPermadeath) continue;
            // half of the purse, the victim's 160 gold included, is confiscated
            Assert.Equal((GameLocation.Prison, 2, 130L), ((GameLocation)player.Location, player.DaysInPrison, player.Gold));
            Assert.True(NPCSpawnSystem.Instance.ActiveNPCs.First(n => n.CurrentLocation == "The Inn").IsDead);

            // a night, the morning; a night, the release, the morning on Main Street; quit
            await TestSupport.Play(player, GameLocation.Prison, "W", "", "W", "", "", "Q");
            Assert.Equal((0, GameLocation.MainStreet), (player.DaysInPrison, (GameLocation)player.Location));
            return;
        }
        Assert.Fail("never spared");
    }

    [Fact]
    public async Task ChangingGodAtTheTempleShowsAndChargesTheCost()
    {
        var player = TestSupport.NewGame();
        GodRegistry.SetWorshippedGod(player, "Aurelion");
        player.GodFavor = 30;
        // worship, Veloura (2), confirm
        var output = await TestSupport.Play(player, GameLocation.Temple, "W", "2", "Y", "");
        // The 30 favor held with Aurelion is what the switch screen shows as the cost; the favor
        // then drops to 0.
        Assert.Contains(Loc.Get("temple.switch_cost", "Aurelion", 30), output);
        Assert.Equal(("Veloura", 0, "Aurelion", 2), (player.WorshippedGod, player.GodFavor, player.AngeredGodName, player.DivineWrathLevel));
        Assert.Equal("Veloura", player.BetrayedForGodName);
    }
}
