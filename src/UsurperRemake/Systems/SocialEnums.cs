/*
 * Names the option sets for conversations, dialogue tone, encounters, intimacy, relationships,
 * memories, goals, grief, teammate stance and quests. Each enum numbers from 0, so its first
 * member is its default.
 */
namespace UsurperRemake.Systems;

public enum ConversationType
{
    Chat,
    Personal,
    Flirt,
    Compliment,
    Confess,
    Intimate,
    Proposition,
    Propose,
    Provoke,
    AskToLeave,
    AcceptQuest,
}

public enum DialogueTone
{
    Neutral,
    Friendly,
    Aggressive,
    Suspicious,
    Humble,
    Defiant,
    Wise,
    Greedy,
    Romantic,
}

public enum EncounterType
{
    Solo,
    Threesome,
    Group,
    Voyeur,
    BeingWatched,
}

public enum IntimacyMood
{
    Tender,
    Passionate,
    Rough,
    Playful,
    Kinky,
    Romantic,
    Quick,
}

public enum RelationshipStructure
{
    Monogamous,
    OpenRelationship,
    Polyamorous,
    CasualOnly,
    FriendsWithBenefits,
    DontAsk,
}

/// <summary>
/// None is 0, so an unset romance relation reads as None.
/// </summary>
public enum RomanceRelationType
{
    None,
    Spouse,
    Lover,
    FWB,
    Ex,
}

public enum MemoryEventType
{
    FirstMeeting,
    WasHelped,
    WasHarmed,
    WitnessedCombat,
    ReceivedGift,
    WasRobbed,
    SawDeath,
    SharedMeal,
    Conversation,
    Trade,
    Romance,
    Betrayal,
    Alliance,
    Rivalry,
}

public enum GoalStatus
{
    Active,
    Completed,
    Failed,
    Paused,
    Abandoned,
}

public enum GoalType
{
    Survival,
    Wealth,
    Power,
    Love,
    Revenge,
    Knowledge,
    Protection,
    Exploration,
    Social,
    Religious,
    Combat,
    Personal,
}

/// <summary>
/// None is 0 ahead of the five stages, so Denial is 1 and Acceptance 5; comparisons follow that
/// order.
/// </summary>
public enum GriefStage
{
    None,
    Denial,
    Anger,
    Bargaining,
    Depression,
    Acceptance,
}

public enum TeammateStance
{
    Balanced,
    Aggressive,
    Cautious,
}

/// <summary>
/// There is no Paused here, so Abandoned is 3 rather than 4 as in GoalStatus, and an int cast
/// between the two types does not match Abandoned.
/// </summary>
public enum QuestStatus
{
    Active,
    Completed,
    Failed,
    Abandoned,
}
