namespace UsurperRemake.Systems;

/// <summary>
/// The gods beyond the canon pantheon: those raised by immortal players. A character may
/// worship one of these as well as a canon god (GodRegistry).
/// </summary>
public class GodSystem
{
    public static GodSystem Instance { get; } = new();

    /// <summary>Names of the gods players have become.</summary>
    public List<string> ImmortalGods { get; set; } = new();

    public bool Exists(string name) => ImmortalGods.Any(g => g.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
}
