using UsurperRemake.BBS;

namespace UsurperRemake.Systems;

/// <summary>
/// Weekly disfavor a rule-breaking player takes with the gods they defied. Breaking a pledge
/// with a god lowers that god's weekly standing.
/// </summary>
public static class GodStandingPenalty
{
    /// <summary>Disfavor points a single break costs with the god involved.</summary>
    public const int PointsPerBreak = 5;

    /// <summary>The week containing <paramref name="day"/>.</summary>
    public static int WeekOf(int day) => Math.Max(0, day) / 7;

    /// <summary>The current world week: the UTC world week when online, otherwise the local game week.</summary>
    public static int CurrentWeek()
    {
        // Offline, the week is the game day divided by 7, so day 13 is week 1 and negative days
        // are week 0.
        return CurrentWeek(DoorMode.IsOnlineMode, DailySystemManager.Instance.CurrentDay, DateTime.UtcNow);
    }

    /// <summary>Pure resolver for the current-world-week decision. Takes the three inputs
    /// directly rather than calling out to <c>DoorMode</c> / <c>DailySystemManager</c>.</summary>
    public static int CurrentWeek(bool online, int gameDay, DateTime utcNow)
        => online ? DailySystemManager.WorldWeekAt(utcNow) : WeekOf(gameDay);

    /// <summary>
    /// Deduct each broken god's disfavor from the standings, flooring at 0, matching the god by
    /// its canonical name. A null standings map yields a new empty map.
    /// </summary>
    public static Dictionary<string, GodStanding> Apply(
        Dictionary<string, GodStanding>? standings,
        IReadOnlyDictionary<string, int>? penalties)
    {
        // A newly created map ignores case; a passed-in map keeps its own comparer.
        standings ??= new Dictionary<string, GodStanding>(StringComparer.OrdinalIgnoreCase);
        if (penalties == null || penalties.Count == 0) return standings;

        foreach (var (god, pts) in penalties)
        {
            if (pts <= 0 || string.IsNullOrWhiteSpace(god)) continue;
            // The canonical name makes different spellings hit one entry; an unknown god falls
            // back to the trimmed input.
            var canon = GodRegistry.CanonName(god) ?? god.Trim();
            // Gods missing from the standings are skipped, so penalties never create entries.
            if (standings.TryGetValue(canon, out var gs))
                standings[canon] = gs with { Standing = Math.Max(0, gs.Standing - pts) };
        }
        return standings;
    }

    /// <summary>
    /// The broken god→points map for the player's given week. Penalties from another week are
    /// not returned. Returns an empty map — never null.
    /// </summary>
    public static IReadOnlyDictionary<string, int> LocalPenalties(Character c, int week)
    {
        // A map stamped for another week counts as empty. Returning a copy keeps a caller's edits
        // off the character.
        if (c?.GodStandingPenalties == null || c.GodStandingPenaltyWeek != week)
            return new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        return new Dictionary<string, int>(c.GodStandingPenalties, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Add <paramref name="points"/> of disfavor with <paramref name="god"/> against the player's week, writing it
    /// into <c>Character.GodStandingPenalties</c>. A map from another week is replaced by a fresh one stamped for
    /// <paramref name="week"/>. Case-insensitively collapses onto an existing entry for the same god rather than
    /// adding a duplicate.
    /// </summary>
    public static void AddLocal(Character? c, string? god, int week, int points = PointsPerBreak)
    {
        if (c == null || string.IsNullOrWhiteSpace(god) || points <= 0) return;
        // Points from an earlier week are dropped, not carried forward.
        if (c.GodStandingPenaltyWeek != week || c.GodStandingPenalties == null)
        {
            c.GodStandingPenalties = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            c.GodStandingPenaltyWeek = week;
        }
        var name = GodRegistry.CanonName(god) ?? god!.Trim();
        // A map assigned elsewhere may not ignore case, so an existing key is found by an explicit
        // case-insensitive search and its spelling is kept rather than adding a second entry.
        var key = c.GodStandingPenalties.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? name;
        // Points accumulate: two breaks in one week at 5 each give 10.
        c.GodStandingPenalties[key] = (c.GodStandingPenalties.TryGetValue(key, out var cur) ? cur : 0) + points;
    }

    /// <summary>
    /// Record disfavor with <paramref name="god"/> against the CURRENT week. Online with a SQL save backend
    /// this is added through the backend; otherwise it falls back to <see cref="RecordLocal"/>.
    /// No-op for a blank god name.
    /// </summary>
    public static void RecordDesecration(Character? c, string? god)
    {
        if (c == null || string.IsNullOrWhiteSpace(god)) return;
        var week = CurrentWeek();
        // Online with the SQL backend the points go to the shared store and the character is left
        // untouched.
        if (DoorMode.IsOnlineMode && SaveSystem.Instance?.Backend is SqlSaveBackend sql)
        {
            sql.AddGodStandingPenalty(GodRegistry.CanonName(god) ?? god.Trim(), week, PointsPerBreak);
            return;
        }
        RecordLocal(c, god, week);
    }

    /// <summary>
    /// Bring the player's local weekly god pick forward to <paramref name="week"/> if it is behind
    /// (via <see cref="WeeklyGodSystem.LocalPick"/>), then record <paramref name="god"/>'s penalty
    /// against that week locally.
    /// </summary>
    public static void RecordLocal(Character? c, string? god, int week,
        GodSystem? gods = null, IEnumerable<NPC>? npcs = null)
    {
        if (c == null || string.IsNullOrWhiteSpace(god)) return;
        // Only a pick from an earlier week is redone; a current or later one is kept.
        if (c.WeeklyGodWeek < week)
            WeeklyGodSystem.LocalPick(c, week, gods, npcs);
        AddLocal(c, god, week);
    }
}
