namespace UsurperRemake.Systems;

/// <summary>
/// A named find a room feature may hold. Its text is under discovery.{Id}: .name, .desc and
/// .outcome; a kind that asks first (Choice, SkillTest, Risk) has .ask, and every kind but
/// Narrative has .fail. Effects come on success (or a yes to a Choice), Failure on a failed
/// check (or a no to a Choice). Stat is the stat a SkillTest or Trap tests and a PermStat
/// raises; Difficulty makes a test harder, and for a Risk is its chance in 100 of going well.
/// MinFloor is the shallowest floor the find suits.
/// </summary>
public record DiscoveryDefinition(string Id, bool OneTime, DiscoveryKind Kind, int MinFloor,
    (DiscEffectType Type, int Amount)[] Effects, (DiscEffectType Type, int Amount)[]? Failure = null,
    StatKind Stat = StatKind.Strength, int Difficulty = 0);

/// <summary>
/// The dungeon's named discoveries. A feature gets one through its DiscoveryId, picked from the
/// entries whose MinFloor the floor has reached. Only finds the player cannot lose by saying no
/// are one-time, since a one-time find is spent whatever happens.
/// </summary>
public static class DiscoveryCatalog
{
    public static IReadOnlyList<DiscoveryDefinition> All { get; } = new DiscoveryDefinition[]
    {
        new("wayfarer_cache", true, DiscoveryKind.Narrative, 1, new[] { (DiscEffectType.Gold, 20), (DiscEffectType.Potion, 1) }),
        new("faded_mural", true, DiscoveryKind.Narrative, 1, new[] { (DiscEffectType.Lore, 0), (DiscEffectType.Xp, 10) }),
        new("rusted_portcullis", false, DiscoveryKind.SkillTest, 2, new[] { (DiscEffectType.Gold, 25), (DiscEffectType.Xp, 5) },
            new[] { (DiscEffectType.Damage, 10) }, StatKind.Strength),
        new("whispering_well", false, DiscoveryKind.Risk, 3, new[] { (DiscEffectType.Heal, 100), (DiscEffectType.Mana, 50) },
            new[] { (DiscEffectType.Status, 5) }, Difficulty: 60),
        new("bound_spirit", true, DiscoveryKind.Choice, 5, new[] { (DiscEffectType.Alignment, 30), (DiscEffectType.Xp, 15) }),
        new("alchemist_bench", false, DiscoveryKind.Risk, 6, new[] { (DiscEffectType.Potion, 2), (DiscEffectType.ManaPotion, 1) },
            new[] { (DiscEffectType.Damage, 10), (DiscEffectType.Status, 4) }, Difficulty: 55),
        new("trapped_reliquary", false, DiscoveryKind.Trap, 8, new[] { (DiscEffectType.Gold, 40), (DiscEffectType.Loot, 1) },
            new[] { (DiscEffectType.Damage, 15), (DiscEffectType.Status, 5) }, StatKind.Dexterity, 10),
        new("scholars_journal", true, DiscoveryKind.Narrative, 10, new[] { (DiscEffectType.Lore, 2), (DiscEffectType.Xp, 25) }),
        new("champions_tomb", false, DiscoveryKind.Risk, 12, new[] { (DiscEffectType.Loot, 1), (DiscEffectType.Gold, 30) },
            new[] { (DiscEffectType.Damage, 25) }, Difficulty: 50),
        new("tidal_pool", true, DiscoveryKind.Narrative, 15, new[] { (DiscEffectType.Ocean, 1), (DiscEffectType.Mana, 100) }),
        new("shattered_mirror", true, DiscoveryKind.Choice, 20, new[] { (DiscEffectType.Memory, 1), (DiscEffectType.Xp, 20) }),
        new("runic_anvil", false, DiscoveryKind.SkillTest, 25, new[] { (DiscEffectType.TempAtk, 5), (DiscEffectType.TempDef, 5) },
            new[] { (DiscEffectType.Damage, 10) }, StatKind.Intelligence, 10),
        new("cartographers_table", true, DiscoveryKind.Narrative, 30, new[] { (DiscEffectType.Lore, 3), (DiscEffectType.Xp, 30) }),
        // Turning from the altar is a small good deed of its own.
        new("blood_altar", true, DiscoveryKind.Choice, 40, new[] { (DiscEffectType.Alignment, -50), (DiscEffectType.PermStat, 2) },
            new[] { (DiscEffectType.Alignment, 10) }, StatKind.Strength),
    };

    public static DiscoveryDefinition? ById(string id) => All.FirstOrDefault(d => d.Id == id);
}
