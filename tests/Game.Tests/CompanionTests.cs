/*
 * Checks recruiting companions at the Inn, choosing the active party, gifts, saving and reloading,
 * and companions joining in combat. All of it goes through the shared CompanionSystem instance.
 */
using UsurperRemake.Locations;
using UsurperRemake.Systems;
using Xunit;

namespace Game.Tests;

public class CompanionTests
{
    /// <summary>A level-8 player with gold, Aldric already at their side (so his bandit scene stays away).</summary>
    private static Player ReadyToRecruit()
    {
        var player = TestSupport.NewGame();
        player.Level = 8;
        player.Gold = 1000;
        // Level 8, 1000 gold and these achievements are set before recruiting so the Inn strangers
        // will offer to join.
        player.Achievements.UnionWith(new[] { "level_5", "wealthy" });
        // Blocks on the async recruit because the helper is synchronous; the scripted terminal has
        // no input lines.
        CompanionSystem.Instance.RecruitCompanion(CompanionId.Aldric, player, TestSupport.Scripted().Terminal).Wait();
        return player;
    }

    [Fact]
    public async Task StrangersAtTheInnJoinAndThePartyCanBeChosen()
    {
        var player = ReadyToRecruit();
        // approach: Vex (2 of Mira, Vex), yes; approach again: the one left, Mira, yes;
        // party: choose only Mira (2 of Aldric, Mira, Vex); back
        await TestSupport.Play(player, GameLocation.TheInn, "A", "2", "Y", "", "A", "Y", "", "P", "S", "2", "0");
        var companions = CompanionSystem.Instance;
        Assert.True(companions.GetCompanion(CompanionId.Vex)!.IsRecruited && companions.GetCompanion(CompanionId.Mira)!.IsRecruited);
        Assert.Equal(new[] { CompanionId.Mira }, companions.GetAllCompanions().Where(c => c.IsActive).Select(c => c.Id));
    }

    [Fact]
    public async Task AGiftRaisesLoyalty()
    {
        var player = ReadyToRecruit();
        // party, talk to Aldric, gift, the simple trinket, then back out
        await TestSupport.Play(player, GameLocation.TheInn, "P", "1", "G", "1", "", "0");
        // A gift that leaves 950 gold has cost 50.
        Assert.Equal(53, CompanionSystem.Instance.GetCompanion(CompanionId.Aldric)!.LoyaltyLevel);
        Assert.Equal(950, player.Gold);
    }

    [Fact]
    public async Task ACompanionSurvivesSaveAndContinue()
    {
        var player = ReadyToRecruit();
        await CompanionSystem.Instance.RecruitCompanion(CompanionId.Mira, player, TestSupport.Scripted().Terminal);
        CompanionSystem.Instance.ModifyLoyalty(CompanionId.Mira, 7, "test");
        await SaveSystem.Instance.SaveGame(player);

        // Restoring an empty save wipes the companion state, so the assert after it proves that
        // the later load, not leftover memory, brings Mira back.
        SaveSystem.Restore(new SaveGameData());
        Assert.False(CompanionSystem.Instance.GetCompanion(CompanionId.Mira)!.IsRecruited);
        await SaveSystem.Instance.LoadGame(player.Name1);
        var mira = CompanionSystem.Instance.GetCompanion(CompanionId.Mira)!;
        // Mira's loyalty of 57 after the +7 shows she started at 50. She is also active, not just
        // recruited.
        Assert.Equal((true, true, 57), (mira.IsRecruited, mira.IsActive, mira.LoyaltyLevel));
    }

    [Fact]
    public async Task ActiveCompanionsFightBesideThePlayer()
    {
        var player = ReadyToRecruit();
        var (terminal, output) = TestSupport.Scripted("A", "A", "A");
        var rat = new Monster { Name = "Rat", Level = 1, HP = 30, MaxHP = 30, Strength = 1 };
        await new CombatEngine(terminal).PlayerVsMonsters(player, new List<Monster> { rat });
        // Aldric, recruited in ReadyToRecruit, is active by default, so he strikes without any
        // party setup.
        Assert.Contains("Aldric hits Rat", output.ToString());
    }
}
