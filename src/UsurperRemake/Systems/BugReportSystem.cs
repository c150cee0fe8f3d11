namespace UsurperRemake.Systems;

/// <summary>Bug reports from players.</summary>
public static class BugReportSystem
{
    public static Task ReportBug(TerminalEmulator terminal, Character player) => throw new NotImplementedException("Player screens and the global commands");
}
