using UsurperRemake.Systems;

namespace UsurperRemake.Locations;

// Placeholders until the issue named in each message.
public partial class DungeonLocation
{
    private Task RandomDungeonEvent(DungeonRoom room) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task RestSpotEncounter() => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task MysteryEventEncounter() => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task LoreLibraryEncounter() => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task MemoryFragmentEncounter() => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task SecretBossEncounter(DungeonRoom room) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task SettlementEncounter(DungeonRoom room) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task BeggarEncounter() => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task TryDiscoverSeal(Character player, DungeonRoom room) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task<bool> TryRecruitCompanionInDungeon(CompanionId id, Character player) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private Task HandleGodEncounterResult(BossEncounterResult result, Character player, TerminalEmulator term) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    private bool AurelionAwaitsAtTemple() => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}
