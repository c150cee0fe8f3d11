using UsurperRemake.UI;

namespace UsurperRemake.Systems;

/// <summary>How spoken lines are laid out.</summary>
public static class NPCDialogueGenerator
{
    /// <summary>A spoken line in quotes, wrapped and indented.</summary>
    public static IEnumerable<string> QuotedRows(string text)
        => UIHelper.WordWrap("\"" + text + "\"", 74, 1).Select(r => "  " + r);
}
