namespace UsurperRemake.Systems;

/// <summary>
/// The god of the week: the god with the highest standing, where standing is the number of
/// followers (the character and the given NPCs) less the week's disfavor.
/// </summary>
public static class WeeklyGodSystem
{
    /// <summary>Picks the week's god as this character sees the world, and stamps the week.</summary>
    public static void LocalPick(Character c, int week, GodSystem? gods = null, IEnumerable<NPC>? npcs = null)
    {
        var names = Enum.GetNames<OldGodType>().Concat((gods ?? GodSystem.Instance).ImmortalGods);
        var followers = (npcs ?? Enumerable.Empty<NPC>()).Cast<Character>().Append(c).ToList();
        var standings = new Dictionary<string, GodStanding>(StringComparer.OrdinalIgnoreCase);
        foreach (var god in names)
            standings[god] = new GodStanding(god, followers.Count(f => god.Equals(f.WorshippedGod, StringComparison.OrdinalIgnoreCase)));
        GodStandingPenalty.Apply(standings, GodStandingPenalty.LocalPenalties(c, week));
        c.WeeklyGodName = standings.Values.OrderByDescending(s => s.Standing).ThenBy(s => s.God).First().God;
        c.WeeklyGodWeek = week;
    }
}
