/*
 * Names the fixed option sets for dungeon play: movement directions, discovery effects and kinds,
 * event, room and puzzle types, themes, feature interactions, treasure grades, and settlement
 * buffs and buildings. Every member takes an implicit value counted from 0 in declaration order,
 * so moving a member changes its number.
 */
namespace UsurperRemake.Systems;

public enum Direction
{
    North,
    South,
    East,
    West,
}

/// <summary>
/// Nothing sits last at 18, so a zero-initialised DiscEffectType reads as Gold, not Nothing.
/// </summary>
public enum DiscEffectType
{
    Gold,
    Xp,
    Heal,
    Damage,
    Mana,
    TempAtk,
    TempDef,
    Potion,
    ManaPotion,
    PoisonVial,
    PermStat,
    Alignment,
    Status,
    Lore,
    Ocean,
    Awakening,
    Memory,
    Loot,
    Nothing,
}

public enum DiscoveryKind
{
    Narrative,
    Choice,
    SkillTest,
    Risk,
    Trap,
}

/// <summary>
/// None is 0, so default(DungeonEventType) and an unset field both read as None.
/// </summary>
public enum DungeonEventType
{
    None,
    TreasureChest,
    Merchant,
    Shrine,
    Trap,
    NPCEncounter,
    Puzzle,
    RestSpot,
    MysteryEvent,
    Riddle,
    LoreDiscovery,
    MemoryFlash,
    SecretBoss,
    Settlement,
}

public enum DungeonTheme
{
    Catacombs,
    Sewers,
    Caverns,
    AncientRuins,
    DemonLair,
    FrozenDepths,
    VolcanicPit,
    AbyssalVoid,
}

public enum FeatureInteraction
{
    Examine,
    Open,
    Search,
    Read,
    Take,
    Use,
    Break,
    Enter,
}

public enum FeatureInteractionType
{
    Standard,
    LoreDiscovery,
    SkillChallenge,
    MoralChoice,
    ClassSpecific,
    RiskReward,
    MemoryTrigger,
    OceanInsight,
}

public enum PuzzleAction
{
    Attempt,
    Hint,
    Quit,
}

public enum PuzzleType
{
    LeverSequence,
    SymbolAlignment,
    PressurePlates,
    LightDarkness,
    NumberGrid,
    MemoryMatch,
    ItemCombination,
    EnvironmentChange,
    CoordinationPuzzle,
    ReflectionPuzzle,
}

public enum RoomType
{
    Corridor,
    Chamber,
    Hall,
    Alcove,
    Shrine,
    Crypt,
    PuzzleRoom,
    RiddleGate,
    SecretVault,
    LoreLibrary,
    BossAntechamber,
    MeditationChamber,
    TrapGauntlet,
    ArenaRoom,
    MerchantDen,
    MemoryFragment,
    Settlement,
}

/// <summary>
/// Poor is 0 and Legendary is 5, so numeric comparisons follow declaration order.
/// </summary>
public enum TreasureQuality
{
    Poor,
    Normal,
    Good,
    Rare,
    Epic,
    Legendary,
}

/// <summary>
/// None at 0 is also the default value.
/// </summary>
public enum SettlementBuffType
{
    None,
    XPBonus,
    DefenseBonus,
    DamageBonus,
    GoldBonus,
    TrapResist,
    LibraryXP,
    Militia,
}

public enum SettlementBuilding
{
    Palisade,
    Tavern,
    MarketStall,
    Shrine,
    Workshop,
    Watchtower,
    CouncilHall,
}
