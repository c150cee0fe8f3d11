/*
 * Enumerates day-cycle modes, world snapshot write results, gear set slots and gear set stats,
 * each numbered from 0. GearSetSlotKind starts with None at 0, so an unset slot kind reads as
 * None.
 */
namespace UsurperRemake.Systems;

public enum DailyCycleMode
{
    SessionBased,
    RealTime24Hour,
    Accelerated4Hour,
    Accelerated8Hour,
    Accelerated12Hour,
    Endless,
}

public enum WorldSnapshotWrite
{
    Inserted,
    AlreadyExists,
    NotOwner,
    Failed,
}

public enum GearSetSlotKind
{
    None,
    Weapon,
    Shield,
    Head,
    Body,
    Arms,
    Hands,
    Legs,
    Feet,
    Waist,
    Face,
    Cloak,
    Ring,
    Neck,
}

public enum GearSetStat
{
    MaxHP,
    MaxMana,
    Strength,
    Dexterity,
    Constitution,
    Intelligence,
    Wisdom,
    Charisma,
    Defence,
    Agility,
    ArmPow,
    WeapPow,
}
