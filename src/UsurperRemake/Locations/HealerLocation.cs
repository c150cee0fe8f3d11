namespace UsurperRemake.Locations;

/// <summary>The healer: an establishment the King can close by decree. Its menu grid lays out every location menu.</summary>
public class HealerLocation
{
    /// <summary>
    /// Lays menu cells out in columns: each cell gets the padding that lines the next column
    /// up. A row that would pass maxWidth is broken into rows of one cell.
    /// </summary>
    internal static List<List<(string key, string label, int pad)>> MenuGridRows(List<List<(string key, string label)>> rows, int maxWidth)
    {
        static int Width((string key, string label) c) => c.key.Length + c.label.Length + 4;
        int columns = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
        var widths = Enumerable.Range(0, columns)
            .Select(i => rows.Where(r => r.Count > i).Max(r => Width(r[i])) + 1).ToList();
        var table = new List<List<(string key, string label, int pad)>>();
        foreach (var row in rows)
        {
            if (row.Select((c, i) => widths[i]).Sum() > maxWidth)
                table.AddRange(row.Select(c => new List<(string, string, int)> { (c.key, c.label, 0) }));
            else
                table.Add(row.Select((c, i) => (c.key, c.label, i == row.Count - 1 ? 0 : widths[i] - Width(c))).ToList());
        }
        return table;
    }
}
