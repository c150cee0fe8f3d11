/*
 * Names the option sets for the god and faith systems: faith meetings and sides, favor sources,
 * god acts, domains, favor tiers, statuses, the seven old gods, and item sacrifice results. Values
 * run from 0 in declaration order.
 */
namespace UsurperRemake.Systems;

public enum FaithMeetingKind
{
    None,
    Shared,
    Opposed,
}

public enum FaithSide
{
    Neutral,
    Good,
    Evil,
}

public enum FavorSource
{
    Prayer,
    GoldSacrifice,
    ItemSacrifice,
    Deed,
    ImmortalBlessing,
}

public enum GodAct
{
    UndeadSlain,
    StrongerFoeBeaten,
    AllyHealed,
    Marriage,
    FriendMade,
    BountyCollected,
    ArrestOrdered,
    Theft,
    StealthKill,
    HerbGathered,
    SettlementWork,
    DeathWitnessed,
    SpellLearned,
    LibraryRead,
    WildernessExplored,
    PvpWin,
    StreetBrawl,
    DrugUse,
    Fled,
    Murder,
    Imprisoned,
    Confession,
    Desecration,
    UndeadRaised,
    NoCastWeek,
}

public enum GodChangeBy
{
    Player,
    Other,
}

public enum GodDomain
{
    None,
    Light,
    War,
    Love,
    Law,
    Shadow,
    Earth,
    Death,
    Magic,
    Nature,
    Chaos,
}

/// <summary>
/// Follower is 0 and Chosen is 3, so tier comparisons follow declaration order.
/// </summary>
public enum GodFavorTier
{
    Follower,
    Devout,
    Zealot,
    Chosen,
}

public enum GodStatus
{
    Unknown,
    Imprisoned,
    Dormant,
    Dying,
    Corrupted,
    Neutral,
    Awakened,
    Hostile,
    Allied,
    Saved,
    Defeated,
    Consumed,
}

/// <summary>
/// Seven members numbered 0 to 6 with no None entry, so default(OldGodType) is Maelketh.
/// </summary>
public enum OldGodType
{
    Maelketh,
    Veloura,
    Thorgrim,
    Noctura,
    Aurelion,
    Terravok,
    Manwe,
}

public enum ItemSacrificeOutcome
{
    Done,
    NoItem,
    Refused,
}
