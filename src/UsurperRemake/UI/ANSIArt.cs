namespace UsurperRemake.UI;

/// <summary>Block art drawn on the terminal. The art itself is missing from this program.</summary>
public static class ANSIArt
{
    public static void DisplayArt(TerminalEmulator terminal, string[] art)
    {
        foreach (var row in art) terminal.WriteRawAnsi(row + "\x1b[0m\r\n");
    }

    /// <summary>Draws the art a row at a time, pausing the given milliseconds between rows.</summary>
    public static async Task DisplayArtAnimated(TerminalEmulator terminal, string[] art, int rowDelayMs)
    {
        foreach (var row in art)
        {
            terminal.WriteRawAnsi(row + "\x1b[0m\r\n");
            await UsurperRemake.Pacing.Wait(rowDelayMs);
        }
    }

    /// <summary>A treasure chest; blank, as the art is missing.</summary>
    public static readonly string[] Treasure = Array.Empty<string>();
}
