using System.Text.RegularExpressions;

namespace UsurperRemake.UI;

/// <summary>Text layout for the terminal: word wrapping and wrapped rows.</summary>
public static class UIHelper
{
    private static readonly Regex Escape = new("\x1b\\[[0-9;]*[A-Za-z]");

    /// <summary>Length as shown, without escape sequences.</summary>
    public static int VisibleLength(string text) => Escape.Replace(text ?? "", "").Length;

    /// <summary>Breaks text into lines of at most width characters; lines after the first are indented.</summary>
    public static List<string> WordWrap(string text, int width, int indent)
    {
        var lines = new List<string>();
        foreach (var paragraph in (text ?? "").Split('\n'))
        {
            var line = "";
            foreach (var word in paragraph.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                int room = width - (lines.Count > 0 ? indent : 0);
                if (line.Length > 0 && line.Length + 1 + word.Length > room)
                {
                    lines.Add((lines.Count > 0 ? new string(' ', indent) : "") + line);
                    line = word;
                }
                else line = line.Length == 0 ? word : line + " " + word;
            }
            lines.Add((lines.Count > 0 ? new string(' ', indent) : "") + line);
        }
        return lines;
    }

    /// <summary>The lines of text that fit after a prefix on the first row (and under it after).</summary>
    public static List<string> WrapAfterPrefix(string prefix, string text, int width) => WordWrap(text, width - prefix.Length, 0);

    /// <summary>Rows of a message wrapped to width.</summary>
    public static List<string> MessageRows(string text, int width) => WordWrap(text, width, 0);

    /// <summary>Writes text wrapped to width, each row after the prefix.</summary>
    public static void WriteWrapped(TerminalEmulator terminal, string text, string prefix = "", int width = 79)
    {
        foreach (var line in WordWrap(text, width - prefix.Length, 0))
            terminal.WriteLine(prefix + line);
    }

    /// <summary>Writes a message as wrapped rows in the current colour.</summary>
    public static void WriteRow(TerminalEmulator terminal, string text) => WriteWrapped(terminal, text);
}
