namespace UsurperRemake.Systems;

/// <summary>The artifacts of the old gods.</summary>
public enum ArtifactType
{
    CrownOfWar,
    SoulweaversLoom,
    ScalesOfLaw,
    ShadowCrown,
    SunforgedBlade,
    WorldstoneHeart,
    VoidKey,
}
