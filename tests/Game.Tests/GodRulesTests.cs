/*
 * Checks the rules for switching gods and for weekly standing penalties. It calls GodSwitchSystem
 * and GodStandingPenalty directly on a 200-HP cleric, with no menus involved.
 */
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class GodRulesTests
{
    private static Player Worshipper(string god, int favor)
    {
        var p = Player.CreateNew("Tess", CharacterRace.Human, CharacterClass.Cleric);
        p.BaseMaxHP = p.MaxHP = p.HP = 200;
        GodRegistry.SetWorshippedGod(p, god);
        p.GodFavor = favor;
        return p;
    }

    [Fact]
    public void LeavingAnImmortalsGodSmitesButNeverKills()
    {
        // The immortal list is shared state, so the entry is removed in finally to keep it from
        // leaking into other tests.
        GodSystem.Instance.ImmortalGods.Add("Gorm");
        try
        {
            var p = Worshipper("Gorm", 50);
            // At 50 favor the preview gives a smite of 35.
            Assert.Equal(35, GodSwitchSystem.Preview(p, "Thorgrim").SmiteDamage);
            p.HP = 10;
            GodSwitchSystem.Switch(p, "Thorgrim", GodChangeBy.Player);
            // The 35-point smite would take 10 HP below zero, but the player is left at 1, and no
            // god is recorded as angered.
            Assert.Equal(1, p.HP);
            Assert.Equal("", p.AngeredGodName);
        }
        finally { GodSystem.Instance.ImmortalGods.Remove("Gorm"); }
    }

    [Fact]
    public void AnUnknownGodIsRefusedAndNothingChanges()
    {
        var p = Worshipper("Noctura", 40);
        Assert.Null(GodSwitchSystem.Switch(p, "Nobody", GodChangeBy.Player));
        // A refused switch leaves the god and the favor as they were, and the last switch day
        // stays at -1.
        Assert.Equal(("Noctura", 40, -1), (p.WorshippedGod, p.GodFavor, p.LastGodSwitchDay));
    }

    [Fact]
    public void PenaltiesCountPerWeekAndLowerStandingToZero()
    {
        // Day 13 falls in week 1 and a negative day in week 0.
        Assert.Equal((1, 0), (GodStandingPenalty.WeekOf(13), GodStandingPenalty.WeekOf(-3)));
        Assert.Equal(2, GodStandingPenalty.CurrentWeek(false, 14, DateTime.UtcNow));

        var p = Worshipper("Terravok", 0);
        GodStandingPenalty.RecordLocal(p, "terravok", 3);
        GodStandingPenalty.AddLocal(p, "TERRAVOK", 3);
        // The lower-case and upper-case names both land on the single entry "Terravok", which
        // totals 10 for week 3.
        Assert.Equal(10, GodStandingPenalty.LocalPenalties(p, 3)["Terravok"]);
        // Penalties are read for one week only, so week 4 has none.
        Assert.Empty(GodStandingPenalty.LocalPenalties(p, 4));
        Assert.Equal(3, p.WeeklyGodWeek);

        var standings = new Dictionary<string, GodStanding> { ["Terravok"] = new("Terravok", 7), ["Manwe"] = new("Manwe", 7) };
        GodStandingPenalty.Apply(standings, GodStandingPenalty.LocalPenalties(p, 3));
        // Applying the penalties lowers Terravok's standing from 7 to no less than 0. Manwe has no
        // penalty and keeps 7.
        Assert.Equal((0, 7), (standings["Terravok"].Standing, standings["Manwe"].Standing));

        GodStandingPenalty.AddLocal(p, "Manwe", 5, 2);
        // Recording for week 5 leaves only Manwe's entry, so week 3's Terravok penalty is no
        // longer listed.
        Assert.Equal(new[] { "Manwe" }, GodStandingPenalty.LocalPenalties(p, 5).Keys);
    }
}
