using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

/// <summary>The dungeon's side of meeting the old gods: what follows an encounter, and where Aurelion waits.</summary>
public partial class DungeonLocation
{
    /// <summary>
    /// Tells and records how a meeting with an old god ended; one the god struck down wakes at
    /// the Temple, as after any lost fight in the dungeon.
    /// </summary>
    private async Task HandleGodEncounterResult(BossEncounterResult result, Character player, TerminalEmulator term)
    {
        await OldGodBossSystem.Instance.RecordOutcome(result, player, term);
        if (result.Outcome == BossOutcome.PlayerDefeated && player.HP <= 0 && !GameEngine.Instance.IsPermadeath)
        {
            term.WriteLine(Loc.Get("dungeon.awaken_temple"), "yellow");
            await Pacing.Wait(2000);
            await NavigateToLocation(GameLocation.Temple);
        }
    }

    /// <summary>
    /// Aurelion, once spared, leaves his chamber to wait at the Temple for the Sunforged Blade:
    /// while his save quest is open (he is awakened) his chamber on floor 85 stands empty.
    /// </summary>
    private bool AurelionAwaitsAtTemple()
        => StoryProgressionSystem.Instance.OldGodStates.TryGetValue(OldGodType.Aurelion, out var state) && state.Status == GodStatus.Awakened;
}
