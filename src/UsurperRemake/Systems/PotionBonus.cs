using UsurperRemake.Systems;

namespace UsurperRemake.Systems;

/// <summary>
/// Shared healing math for potions.
///
/// ScaledPotionsEnabled: when on, each potion's heal is raised to a flat
/// floor of max(baseline, 20% of MaxHP). When off, the flat ScaledFloor term
/// is omitted and the heal is the flat level-only amount.
/// </summary>
public static class PotionBonus
{
    /// <summary>
    /// Random heal for a standard level potion. rollMaxExclusive lets a caller
    /// substitute its own roll shape (rng.Next is exclusive of the max:
    /// rollMaxExclusive=30 ⇒ rand(10,29); 31 ⇒ rand(10,30)):
    ///   30 + level*5 + rand(10,29)     ⇒ BaseHeal(c,r)
    ///   30 + level*5 + rand(10,30)     ⇒ BaseHeal(c,r, 31)
    /// receiver is the character this potion is actually healing; it defaults
    /// to the quaffing character.
    /// </summary>
    public static long BaseHeal(Character c, Random rng, int rollMaxExclusive = 30, Character? receiver = null)
    {
        // rollMaxExclusive below 10 makes rng.Next throw, and exactly 10 always rolls 10.
        long baseHeal = 30 + c.Level * 5 + rng.Next(10, rollMaxExclusive);
        if (!GameConfig.ScaledPotionsEnabled)
            return baseHeal;
        // The level term uses the quaffer, but the floor uses the receiver's MaxHP. For example, a
        // level 10 quaffer rolls 90-109, while a receiver with 1000 MaxHP gets a floor of 200, so
        // 200 wins.
        return Math.Max(baseHeal, ScaledFloor(receiver ?? c));
    }

    /// <summary>
    /// Expected (average) base heal for a standard level potion — no roll:
    /// 30 + level*5 + 20.
    /// </summary>
    public static long AverageHeal(Character c, Character? receiver = null)
    {
        // 50 folds the fixed 30 and a roll of 20 into one constant.
        long baseHeal = 50 + c.Level * 5;
        if (!GameConfig.ScaledPotionsEnabled)
            return baseHeal;
        return Math.Max(baseHeal, ScaledFloor(receiver ?? c));
    }

    /// <summary>Flat floor term: 20% of MaxHP, rounded to nearest.</summary>
    private static long ScaledFloor(Character c) => (long)Math.Round(c.MaxHP * 0.2);

    /// <summary>
    /// Apply the owner's potion-heal multipliers: the Alchemist class 50%
    /// boost, then the Team HQ bonus, then the god boon's heal adjustment
    /// against the given monsters.
    /// </summary>
    public static long ApplyOwnerBonuses(Character owner, long heal, IEnumerable<Monster>? monsters = null)
    {
        // Math.Round uses banker's rounding, so 45 gives 67.5 and becomes 68. The HQ and boon
        // steps receive this boosted amount.
        if (owner.Class == CharacterClass.Alchemist)
            heal = (long)Math.Round(heal * 1.5);
        // Team HQ bonus, applied after the class bonus.
        heal = TeamHQBonus.ApplyPotionHeal(owner, heal);
        heal = GodBoonSystem.HealAgainstUndead(owner, heal, monsters);
        return heal;
    }
}
