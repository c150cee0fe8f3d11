namespace UsurperRemake.Systems;

/// <summary>What a companion does in a fight.</summary>
public enum CombatRole
{
    Tank,
    Healer,
    Damage,
    Hybrid,
    Bard,
}
