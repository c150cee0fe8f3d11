namespace UsurperRemake.Systems;

/// <summary>How characters feel about each other: -100 (enemies) to 100 (devoted), 0 for strangers.</summary>
public static class RelationshipSystem
{
    public static int GetRelationshipStatus(Character from, Character to)
        => from.Relationships.TryGetValue(to.Name2, out int value) ? value : 0;

    /// <summary>
    /// Moves how <paramref name="from"/> feels about <paramref name="to"/> by amount in the given
    /// direction (1 warmer, -1 colder). <paramref name="overrideLimits"/> lets a bond jump the
    /// usual cap of 50 from a single source; <paramref name="silent"/> writes nothing to the log.
    /// </summary>
    public static void UpdateRelationship(Character from, Character to, int direction, int amount,
        bool overrideLimits = false, bool silent = false)
    {
        int step = Math.Sign(direction) * Math.Abs(amount);
        if (!overrideLimits) step = Math.Clamp(step, -50, 50);
        from.Relationships[to.Name2] = Math.Clamp(GetRelationshipStatus(from, to) + step, -100, 100);
        // A townsperson remembers how the player treated them.
        if (from is NPC npc && to is Player)
            npc.Brain.Memory.Remember(new MemoryEvent
            {
                Type = MemoryType.Interaction, Timestamp = DateTime.Now, InvolvedCharacter = to.Name2, Location = npc.CurrentLocation,
                Description = Loc.Get(step >= 0 ? "memory.treated_well" : "memory.treated_badly", to.DisplayName),
                EmotionalImpact = Math.Clamp(step / 50f, -1f, 1f), Importance = Math.Min(1f, Math.Abs(step) / 50f),
            });
        if (!silent) DebugLogger.Instance.LogInfo("RELATION", $"{from.DisplayName} -> {to.DisplayName}: {from.Relationships[to.Name2]}");
    }

    /// <summary>The NPC is married to, or the lover of, the named character.</summary>
    public static bool IsMarriedOrLover(NPC npc, string name)
        => name.Equals(npc.SpouseName, StringComparison.OrdinalIgnoreCase) || npc.Lovers.Contains(name, StringComparer.OrdinalIgnoreCase);
}
