/*
 * Names the option sets for the story engine: condition and effect kinds, acts and chapters, story
 * events and flags, endings, factions, seals, lore, wave and memory fragments, triggers, scripted
 * encounters, secret bosses, dreams, the stranger's contexts, disguises and responses, and death,
 * archetype and moral types. Most number from 0 in declaration order; StoryAct and StoryFlag set
 * explicit values.
 */
namespace UsurperRemake.Systems;

/// <summary>
/// None is 0, so an unset condition reads as None; the rest follow from HasStoryFlag at 1 to
/// StrangerKnowsTruth at 37.
/// </summary>
public enum ConditionType
{
    None,
    HasStoryFlag,
    NotHasStoryFlag,
    AlignmentAbove,
    AlignmentBelow,
    LevelAbove,
    LevelBelow,
    HasClass,
    HasRace,
    GoldAbove,
    HasArtifact,
    ChapterAtLeast,
    CycleAbove,
    HasMadeChoice,
    HasCompanion,
    CompanionAlive,
    CompanionDead,
    CompanionLoyaltyAbove,
    CompanionTrustAbove,
    RomanceLevelAbove,
    HasActiveCompanion,
    HasGriefStatus,
    GriefStageIs,
    CompletedGriefCycle,
    BetrayedBy,
    ForgaveBetrayer,
    HasPendingBetrayal,
    AwakeningLevelAbove,
    HasWaveFragment,
    HasOceanInsight,
    ExperiencedMoment,
    HasMemoryFragment,
    MemoryRecoveryAbove,
    TruthRevealed,
    StrangerReceptivityAbove,
    StrangerReceptivityBelow,
    StrangerEncountersAbove,
    StrangerKnowsTruth,
}

/// <summary>
/// None is 0 as the default; the others run from SetStoryFlag at 1 to GiveStoryKey at 26.
/// </summary>
public enum EffectType
{
    None,
    SetStoryFlag,
    ClearStoryFlag,
    AddChivalry,
    AddDarkness,
    AddGold,
    AddExperience,
    Heal,
    Damage,
    GiveItem,
    RecordChoice,
    AdvanceChapter,
    UnlockArtifact,
    TriggerEvent,
    ModifyCompanionLoyalty,
    ModifyCompanionTrust,
    AdvanceRomance,
    TriggerCompanionDeath,
    AddBetrayalPoints,
    ReduceBetrayalPoints,
    TriggerBetrayal,
    GainOceanInsight,
    CollectWaveFragment,
    TriggerAwakeningMoment,
    RevealMemory,
    TriggerDream,
    GiveStoryKey,
}

/// <summary>
/// Numbered 1 to 6 so each value equals the act number in its name, e.g.
/// (int)StoryAct.Act3_TheAwakening is 3; default(StoryAct) is 0, which names no member.
/// </summary>
public enum StoryAct
{
    Act1_TheNewcomer = 1,
    Act2_RisingPower = 2,
    Act3_TheAwakening = 3,
    Act4_TheCorruption = 4,
    Act5_TheAscension = 5,
    Act6_TheFinal = 6,
}

/// <summary>
/// Fourteen chapters numbered 0 to 13 in declaration order; TheFinalConfrontation (11) and
/// FinalConfrontation (12) are separate values.
/// </summary>
public enum StoryChapter
{
    Awakening,
    FirstBlood,
    TheStranger,
    TheFirstSeal,
    FactionChoice,
    RisingPower,
    TheWhispers,
    FirstGod,
    GodWar,
    TheChoice,
    Ascension,
    TheFinalConfrontation,
    FinalConfrontation,
    Epilogue,
}

public enum StoryEventType
{
    ChapterAdvance,
    MajorChoice,
    ArtifactCollected,
    SealCollected,
    GodStateChange,
    EndingReached,
    NewCycle,
}

/// <summary>
/// Each flag is one bit, from MetStranger at 1 (bit 0) to Ezra_Died at 2097152 (bit 21), so many
/// flags fit in one int and combine with |; MetStranger | HeardWhispers is 3, and one flag is
/// cleared with &amp;= ~flag. None is 0 and sets no bit.
/// </summary>
[Flags]
public enum StoryFlag
{
    None = 0,
    MetStranger = 1,
    HeardWhispers = 2,
    JoinedChurch = 4,
    JoinedGang = 8,
    BecameKing = 16,
    FirstRomance = 32,
    WitnessedDeath = 64,
    ReadyForAscension = 128,
    KnowsNocturaTruth = 256,
    AllSealsCollected = 512,
    AllArtifactsCollected = 1024,
    SavedVeloura = 2048,
    SavedAurelion = 4096,
    AwakenedTerravok = 8192,
    AlliedNoctura = 16384,
    DefeatedMaelketh = 32768,
    DefeatedThorgrim = 65536,
    TrueEndingAvailable = 131072,
    EncounteredNoctura = 262144,
    DefeatedNoctura = 524288,
    Marcus_Healed = 1048576,
    Ezra_Died = 2097152,
}

public enum EndingPath
{
    Usurper,
    Savior,
    Defiant,
}

public enum EndingType
{
    Usurper,
    Savior,
    Defiant,
    TrueEnding,
    Secret,
}

public enum Faction
{
    TheCrown,
    TheShadows,
    TheFaith,
}

public enum SealType
{
    Creation,
    FirstWar,
    Corruption,
    Imprisonment,
    Prophecy,
    Regret,
    Truth,
}

public enum LoreFragmentType
{
    OceanOrigin,
    FirstSeparation,
    TheForgetting,
    ManwesChoice,
    TheSevenDrops,
    TheCorruption,
    TheCycle,
    TheReturn,
    TheTruth,
}

/// <summary>
/// Members 0 to 8 line up by position with LoreFragmentType (Origin with OceanOrigin, then the same
/// names), so an int cast between the two keeps the match; TheChoice at 9 has no counterpart there.
/// </summary>
public enum WaveFragment
{
    Origin,
    FirstSeparation,
    TheForgetting,
    ManwesChoice,
    TheSevenDrops,
    TheCorruption,
    TheCycle,
    TheReturn,
    TheTruth,
    TheChoice,
}

/// <summary>
/// Ten fragments, Emptiness at 0 through TheFullTruth at 9.
/// </summary>
public enum MemoryFragment
{
    Emptiness,
    TheFirstThought,
    CreatingLight,
    TheSeven,
    WatchingThem,
    TheDecision,
    TheForgetting,
    ThePurpose,
    TheReturn,
    TheFullTruth,
}

/// <summary>
/// The DungeonFloor entries are plain members 2 to 5; their values do not equal the floor numbers
/// in their names.
/// </summary>
public enum TriggerType
{
    FirstRest,
    Dream,
    DungeonFloor10,
    DungeonFloor25,
    DungeonFloor50,
    DungeonFloor75,
    OldGodEncounter,
    CompanionDeath,
    AllSealsCollected,
    TrueEndingPath,
    FinalRevelation,
    SecretBossDefeated,
}

public enum ScriptedEncounterType
{
    AfterFirstDeath,
    AfterCompanionDeath,
    AfterFirstOldGod,
    TheMidgameLesson,
    TheRevelation,
    PreFloor70,
}

public enum SecretBossType
{
    TheFirstWave,
    TheForgottenEighth,
    EchoOfSelf,
    TheOceanSpeaks,
}

public enum DreamSequence
{
    Drowning,
    TheMirror,
    TheGarden,
    TheWar,
    TheDormitory,
    TheOcean,
}

public enum StrangerContextEvent
{
    PlayerDied,
    CompanionDied,
    OldGodDefeated,
    OldGodSaved,
    SealCollected,
    WaveFragmentCollected,
    GriefStageChanged,
}

public enum StrangerDisguise
{
    HoodedTraveler,
    OldBeggar,
    TavernPatron,
    MysteriousMerchant,
    WoundedKnight,
    DreamVisitor,
    TempleSupplicant,
    ShadowInMirror,
    TrueForm,
}

public enum StrangerResponseType
{
    Accepted,
    Reflective,
    Engaged,
    Challenged,
    Silent,
    Dismissed,
    Hostile,
}

public enum DeathType
{
    Combat,
    Sacrifice,
    ChoiceBased,
    MoralTrigger,
    QuestRelated,
    Inevitable,
    TimeBased,
}

public enum JungianArchetype
{
    Hero,
    Caregiver,
    Explorer,
    Rebel,
    Sage,
    Magician,
    Ruler,
    Creator,
    Innocent,
    Lover,
    Jester,
    Everyman,
}

public enum MoralType
{
    Utilitarian,
    Deontological,
    Virtue,
    Nihilist,
}
