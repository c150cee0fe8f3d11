namespace UsurperRemake.Systems;

/// <summary>A companion's base fighting values.</summary>
public sealed record CompanionStats(int Attack, int Defense, int Speed, int MagicPower, int HealingPower, int HP);
