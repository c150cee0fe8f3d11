namespace UsurperRemake.Systems;

/// <summary>Boons the gods grant their followers.</summary>
public static class GodBoonSystem
{
    /// <summary>Extra healing, in percent, for a follower of the god of light facing the undead.</summary>
    public const int UndeadHealBonusPercent = 25;

    /// <summary>Recomputes the stats once a change of god or boon has asked for it, or a passing effect has run out.</summary>
    public static void ApplyPendingBoonRecalc(Character c)
    {
        if (!c.PendingBoonRecalc && !c.Buffs.Any(b => b.ExpiresAtTurn <= c.TurnCount)) return;
        c.PendingBoonRecalc = false;
        c.RecalculateStats();
    }

    /// <summary>Aurelion's followers heal more while a living undead stands against them.</summary>
    public static long HealAgainstUndead(Character c, long heal, IEnumerable<Monster>? monsters = null)
    {
        if (GodRegistry.CanonName(c.WorshippedGod) != nameof(OldGodType.Aurelion)) return heal;
        if (monsters == null || !monsters.Any(m => m.IsUndead && m.IsAlive)) return heal;
        return heal + heal * UndeadHealBonusPercent / 100;
    }
}
