/*
 * Shows a one-time morning screen with the day, HP and gold, but only for a Player whose
 * PendingAwakening flag is set.
 */
namespace UsurperRemake.Systems;

/// <summary>The morning screen after a night's sleep.</summary>
public static class AwakeningScreens
{
    public static async Task ShowPending(TerminalEmulator terminal, Character player)
    {
        // The pattern checks the type and the flag together and binds p; any other character
        // returns at once.
        if (player is not Player { PendingAwakening: true } p) return;
        // The flag is cleared before drawing, so the screen shows once per awakening.
        p.PendingAwakening = false;
        terminal.ClearScreen();
        terminal.WriteLine(Loc.Get("awakening.title", DailySystemManager.Instance.CurrentDay), "bright_yellow");
        terminal.WriteLine("");
        terminal.WriteLine("  " + Loc.Get("awakening.status", p.HP, p.MaxHP, p.Gold), "white");
        await terminal.PressAnyKey();
    }
}
