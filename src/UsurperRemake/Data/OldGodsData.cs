/*
 * Holds a fixed table of seven old gods, each built from its type, two numbers and its artifact,
 * and hands them out as a new list or by lookup.
 */
using UsurperRemake.Systems;

namespace UsurperRemake.Data;

/// <summary>The seven old gods of the dungeon.</summary>
public static class OldGodsData
{
    private static readonly OldGodData[] Gods =
    {
        new(OldGodType.Maelketh, 25, 30, ArtifactType.CrownOfWar), new(OldGodType.Veloura, 40, 45, ArtifactType.SoulweaversLoom),
        new(OldGodType.Thorgrim, 55, 60, ArtifactType.ScalesOfLaw), new(OldGodType.Noctura, 70, 75, ArtifactType.ShadowCrown),
        new(OldGodType.Aurelion, 85, 90, ArtifactType.SunforgedBlade), new(OldGodType.Terravok, 95, 98, ArtifactType.WorldstoneHeart),
        new(OldGodType.Manwe, 100, 100, ArtifactType.VoidKey),
    };

    public static List<OldGodData> GetAllOldGods() => Gods.ToList();

    /// <summary>
    /// First throws when the type has no entry in the table.
    /// </summary>
    public static OldGodData Get(OldGodType type) => Gods.First(g => g.Type == type);
}
