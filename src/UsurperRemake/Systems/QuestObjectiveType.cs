/*
 * Names the kinds of goal a quest can ask the player to meet.
 */
namespace UsurperRemake.Systems;

public enum QuestObjectiveType
{
    VisitLocation,
    TalkToNPC,
    SlayTarget,
    ReachFloor,
    ClearFloor,
}
