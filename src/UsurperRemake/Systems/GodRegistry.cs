namespace UsurperRemake.Systems;

/// <summary>
/// Who a character worships. The canon gods are the seven of the old pantheon (OldGodType);
/// any other god is one an immortal player became (GodSystem).
/// </summary>
public static class GodRegistry
{
    /// <summary>The canon spelling of a canon god's name, or null for any other name.</summary>
    public static string? CanonName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        return Enum.GetNames<OldGodType>().FirstOrDefault(g => g.Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The god the character worships, or null when it worships none.</summary>
    public static (string Name, bool IsCanon)? GetWorshippedGod(Character c, GodSystem? gods = null)
    {
        if (string.IsNullOrWhiteSpace(c.WorshippedGod)) return null;
        var canon = CanonName(c.WorshippedGod);
        return (canon ?? c.WorshippedGod, canon != null);
    }

    /// <summary>
    /// Makes <paramref name="god"/> the character's god; a blank name leaves all gods. Favor
    /// starts again from nothing. Refused (false) for a god that exists neither in the canon
    /// nor among the immortals. <paramref name="otherSession"/> marks a change made for this
    /// character from elsewhere; it changes nothing here.
    /// </summary>
    public static bool SetWorshippedGod(Character c, string? god, GodSystem? gods = null, bool otherSession = false)
    {
        string name = god?.Trim() ?? "";
        if (name.Length > 0)
        {
            var canon = CanonName(name);
            if (canon == null && !(gods ?? GodSystem.Instance).Exists(name)) return false;
            name = canon ?? name;
        }
        if (!name.Equals(c.WorshippedGod, StringComparison.OrdinalIgnoreCase)) c.GodFavor = 0;
        c.WorshippedGod = name;
        c.PendingBoonRecalc = true;
        return true;
    }
}
