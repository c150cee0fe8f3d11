namespace UsurperRemake.Systems;

/// <summary>How much townspeople fear a dark character, by its darkness.</summary>
public enum DreadTier
{
    None,
    Unsettling,
    Feared,
    Dreaded,
}
