namespace UsurperRemake.Systems;

// Placeholders until the issue named in each message.
public class OldGodBossSystem
{
    public static OldGodBossSystem Instance { get; } = new();
    public bool CanEncounterBoss(Character player, OldGodType god) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    public Task<BossEncounterResult> CompleteSaveQuest(Character player, OldGodType god, TerminalEmulator terminal) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    public Task<BossEncounterResult> StartBossEncounter(Character player, OldGodType god, TerminalEmulator terminal, List<Character> teammates) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}

public class MoralParadoxSystem
{
    public static MoralParadoxSystem Instance { get; } = new();
    public bool IsParadoxAvailable(string id, Character player) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    public Task PresentParadox(string id, Character player, TerminalEmulator terminal) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}

public class EndingsSystem
{
    public static EndingsSystem Instance { get; } = new();
    public EndingType DetermineEnding(Character player) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    public Task TriggerEnding(Character player, EndingType ending, TerminalEmulator terminal) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}

public class PuzzleSystem
{
    public static PuzzleSystem Instance { get; } = new();
    public PuzzleType GetRandomPuzzleType(int floor) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    public PuzzleInstance GeneratePuzzle(PuzzleType type, int difficulty, DungeonTheme theme) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
    public void MarkPuzzleSolved(int floor, string title) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}

public record DiscoveryDefinition(string Id, bool OneTime);

public static class DiscoveryCatalog
{
    public static DiscoveryDefinition? ById(string id) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}

public class DiscoverySystem
{
    public static DiscoverySystem Instance { get; } = new();
    public Task<FeatureOutcome> RunDiscovery(DiscoveryDefinition def, Character player, int floor, TerminalEmulator terminal, List<Character> party) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}

public class FeatureInteractionSystem
{
    public static FeatureInteractionSystem Instance { get; } = new();
    public Task<FeatureOutcome> InteractWithFeature(RoomFeature feature, Character player, int floor, DungeonTheme theme, TerminalEmulator terminal, List<Character> party) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}
