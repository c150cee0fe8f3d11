/*
 * Enumerates mental bands, daily sources, descent replies and wards, numbered from 0.
 */
namespace UsurperRemake.Systems;

public enum MentalBand
{
    Stable,
    Strained,
    Shaken,
    Breaking,
    Broken,
}

/// <summary>
/// Each source is its own bit, so a day's sources combine with |; InnTable | Spouse gives 5, and
/// HasFlag tests one source.
/// </summary>
[Flags]
public enum MentalDailySource
{
    None = 0,
    InnTable = 1,
    InnFriend = 2,
    Spouse = 4,
    TemplePrayer = 8,
    Confession = 16,
    FriendTalk = 32,
    Wilderness = 64,
    Learning = 128,
    WitnessLoss = 256,
    HomeRest = 512,
    HomeSleep = 1024,
}

public enum MentalDescent
{
    Allowed,
    AskTwice,
    Refused,
}

public enum MentalWard
{
    None,
    Grief,
    Death,
    Witness,
    Strain,
    Boss,
    OldGod,
    NearDeath,
    Withdrawal,
    DrugCrash,
    Flee,
    Fear,
}
