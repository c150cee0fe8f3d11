using UsurperRemake.Systems;

namespace UsurperRemake.Data;

/// <summary>The riddles the dungeon's gates ask.</summary>
public class RiddleDatabase
{
    public static RiddleDatabase Instance { get; } = new();

    public Riddle GetRandomRiddle(int difficulty, DungeonTheme? theme) => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");

    public Task<RiddleResult> PresentRiddle(Riddle riddle, Character player, TerminalEmulator terminal, Func<int, int> adjustDamage)
        => throw new NotImplementedException("The dungeon: events, puzzles, riddles, merchants, bosses and the story");
}
