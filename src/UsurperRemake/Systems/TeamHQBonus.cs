namespace UsurperRemake.Systems;

/// <summary>
/// Bonuses a team's headquarters gives its members. No team in this program owns a
/// headquarters with upgrades, so the amounts pass through unchanged.
/// </summary>
public static class TeamHQBonus
{
    public static long ApplyPotionHeal(Character c, long heal) => heal;
    public static long ApplyXP(Character c, long xp) => xp;
}
