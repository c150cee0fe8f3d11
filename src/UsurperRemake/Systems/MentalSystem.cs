namespace UsurperRemake.Systems;

/// <summary>
/// Peace of mind (Character.Mental, 0 to 100). Company and rest restore it, each kind of
/// comfort once a day (MentalDailySource); at 0 the character collapses.
/// </summary>
public static class MentalSystem
{
    public const int Max = 100;

    public static MentalBand GetBand(Character c) => c.Mental switch
    {
        >= 75 => MentalBand.Stable,
        >= 50 => MentalBand.Strained,
        >= 25 => MentalBand.Shaken,
        > 0 => MentalBand.Breaking,
        _ => MentalBand.Broken,
    };

    public static bool CollapseDue(Character c) => c != null && c.IsAlive && c.Mental <= 0;

    /// <summary>Adds (or takes) peace of mind within 0-100; returns the new value.</summary>
    public static int Change(Character c, int amount)
    {
        c.Mental = Math.Clamp(c.Mental + amount, 0, Max);
        return c.Mental;
    }

    /// <summary>The highest peace of mind the character can reach.</summary>
    public static int GetCap(Character c) => Max;

    /// <summary>Drinks one willow draught, a quarter of the way back to calm; returns the new value.</summary>
    public static int DrinkWillowDraught(Character c)
    {
        c.WillowDraughts--;
        return Change(c, Max / 4);
    }

    /// <summary>A comfort that counts once a day; returns the new value.</summary>
    private static int Daily(Character c, MentalDailySource source, int amount)
    {
        if (amount <= 0 || c.MentalSourcesToday.HasFlag(source)) return c.Mental;
        c.MentalSourcesToday |= source;
        return Change(c, amount);
    }

    /// <summary>A rest at the inn's tables: the more company, the better, up to +10.</summary>
    public static int ApplyInnTable(Character c, IEnumerable<NPC> company) => Daily(c, MentalDailySource.InnTable, 5 + Math.Min(5, company.Count()));

    /// <summary>Talking with someone who likes you.</summary>
    public static int ApplyFriendTalk(Character c, NPC npc)
        => Daily(c, MentalDailySource.FriendTalk, RelationshipSystem.GetRelationshipStatus(c, npc) > 0 ? 5 : 0);
}
