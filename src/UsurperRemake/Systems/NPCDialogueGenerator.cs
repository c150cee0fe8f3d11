using UsurperRemake.UI;

namespace UsurperRemake.Systems;

/// <summary>How spoken lines are laid out.</summary>
public static class NPCDialogueGenerator
{
    /// <summary>A spoken line in quotes, wrapped and indented.</summary>
    public static IEnumerable<string> QuotedRows(string text)
    {
        var rows = UIHelper.WordWrap("\"" + text + "\"", 74, 1);
        return rows.Select(r => "  " + r);
    }
}
