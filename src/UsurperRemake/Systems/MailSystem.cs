namespace UsurperRemake.Systems;

/// <summary>Letters for the player: those from a spouse arrive wherever the player is.</summary>
public static class MailSystem
{
    public static async Task ShowPendingSpouseLetters(TerminalEmulator terminal, Character player)
    {
        if (player.PendingSpouseLetters.Count == 0) return;
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get("mail.spouse_letter", player.SpouseName), "bright_magenta");
        foreach (var letter in player.PendingSpouseLetters)
            terminal.WriteLine("    \"" + letter + "\"", "magenta");
        player.PendingSpouseLetters.Clear();
        await terminal.PressAnyKey();
    }
}
