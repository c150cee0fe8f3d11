namespace UsurperRemake.UI;

/// <summary>Block art drawn on the terminal. The art itself is missing from this program.</summary>
public static class ANSIArt
{
    public static void DisplayArt(TerminalEmulator terminal, string[] art)
    {
        foreach (var row in art) terminal.WriteRawAnsi(row + "\x1b[0m\r\n");
    }
}
