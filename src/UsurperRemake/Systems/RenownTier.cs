namespace UsurperRemake.Systems;

/// <summary>How much townspeople admire a good character, by its chivalry.</summary>
public enum RenownTier
{
    None,
    Known,
    Respected,
    Celebrated,
}
