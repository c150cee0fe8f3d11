namespace UsurperRemake.Systems;

/// <summary>
/// Now and then, on entering a floor, something rare crosses the party's path: a lost
/// traveller's cache of gold or a wandering sage who shares what they know.
/// </summary>
public static class RareEncounters
{
    /// <summary>Chance in percent of a rare encounter on entering a floor.</summary>
    public const int Chance = 3;

    internal static Random Random { get; set; } = new();

    /// <summary>True when an encounter happened.</summary>
    public static async Task<bool> TryRareEncounter(TerminalEmulator terminal, Character player, DungeonTheme theme, int floor)
    {
        if (Random.Next(100) >= Chance) return false;
        terminal.WriteLine("");
        if (Random.Next(2) == 0)
        {
            long gold = floor * 50L;
            player.Gold += gold;
            terminal.WriteLine(Loc.Get("dungeon.rare_cache", gold), "bright_yellow");
        }
        else
        {
            long experience = floor * 25L;
            player.Experience += experience;
            terminal.WriteLine(Loc.Get("dungeon.rare_sage", experience), "bright_cyan");
        }
        await Pacing.Wait(1500);
        return true;
    }
}
