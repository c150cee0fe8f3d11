/*
 * Asks for a one-line report and appends it to a text file in the user data folder, with the time,
 * the character's name, level and location. Blank input cancels without writing anything.
 */
namespace UsurperRemake.Systems;

/// <summary>Bug reports from players, appended to bug_reports.txt in the data folder.</summary>
public static class BugReportSystem
{
    public const string FileName = "bug_reports.txt";

    public static async Task ReportBug(TerminalEmulator terminal, Character player)
    {
        terminal.WriteLine("");
        string text = (await terminal.GetInput(Loc.Get("bug.prompt"))).Trim();
        if (text.Length == 0)
        {
            terminal.WriteLine(Loc.Get("ui.cancelled"), "gray");
            return;
        }
        // Each report is one line, with fields joined by " | " and the player's text last.
        await File.AppendAllTextAsync(Path.Combine(UserDataPaths.Get(), FileName),
            $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} | {player.DisplayName} | level {player.Level} | {player.CurrentLocation} | {text}{Environment.NewLine}");
        terminal.WriteLine(Loc.Get("bug.thanks"), "bright_green");
        await Pacing.Wait(1000);
    }
}
