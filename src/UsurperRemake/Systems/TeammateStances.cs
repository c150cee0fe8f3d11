namespace UsurperRemake.Systems;

/// <summary>How each follower fights (balanced, aggressive, cautious), as the player has ordered, kept with the player.</summary>
public static class TeammateStances
{
    /// <summary>Companions, townspeople and mercenaries take orders; pets and other players do not.</summary>
    public static bool TakesOrders(Character c) => !c.IsPet && !c.IsGroupedPlayer && !c.IsEcho;

    public static string KeyFor(Character c) => c.CompanionId?.ToString() ?? (string.IsNullOrEmpty(c.ID) ? c.DisplayName : c.ID);

    public static TeammateStance Get(Character player, Character ally) => player.TeammateStances.GetValueOrDefault(KeyFor(ally));

    public static void Set(Character player, string key, TeammateStance stance) => player.TeammateStances[key] = stance;

    public static string NameKey(TeammateStance stance) => $"stance.{stance.ToString().ToLowerInvariant()}";
}
