namespace UsurperRemake.Systems;

/// <summary>Betrayals the player has suffered, told once they are somewhere safe to hear it.</summary>
public class BetrayalSystem
{
    public static BetrayalSystem Instance { get; } = new();

    /// <summary>Shows the pending betrayal notices, but never in the dungeon or in prison.</summary>
    public async Task ShowPendingAtSafePoint(Character player, TerminalEmulator terminal, bool inDungeon, bool inPrison)
    {
        if (inDungeon || inPrison || player.PendingBetrayals.Count == 0) return;
        terminal.WriteLine("");
        foreach (var notice in player.PendingBetrayals)
            terminal.WriteLine("  " + notice, "bright_red");
        player.PendingBetrayals.Clear();
        await terminal.PressAnyKey();
    }
}
