namespace UsurperRemake.Systems;

/// <summary>One-time hints for new players.</summary>
public class HintSystem
{
    public static HintSystem Instance { get; } = new();

    public static List<string> WordWrap(string text, int width) => UsurperRemake.UI.UIHelper.WordWrap(text, width, 0);

    /// <summary>Shows a hint the first time it applies; false when it was shown before.</summary>
    public bool TryShowHint(string id, TerminalEmulator terminal, Character player)
    {
        if (!player.HintsShown.Add("hint_" + id)) return false;
        terminal.WriteLine("  " + Loc.Get($"hint.{id}"), "bright_cyan");
        return true;
    }
}
