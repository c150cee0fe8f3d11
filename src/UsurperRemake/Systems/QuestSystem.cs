namespace UsurperRemake.Systems;

/// <summary>Quest progress: the game reports what the player does, and objectives move on.</summary>
public static class QuestSystem
{
    public static void OnLocationVisited(Character player, GameLocation location)
        => Advance(player, QuestObjectiveType.VisitLocation, location.ToString());

    public static void OnNPCTalkedTo(Character player, string npcName)
        => Advance(player, QuestObjectiveType.TalkToNPC, npcName);

    /// <summary>Moves every matching objective on; a quest with all objectives met is completed and paid.</summary>
    private static void Advance(Character player, QuestObjectiveType type, string target)
    {
        foreach (var quest in player.Quests.Where(q => q.Status == QuestStatus.Active))
        {
            bool moved = false;
            foreach (var objective in quest.Objectives.Where(o => o.Type == type && !o.IsComplete
                         && o.Target.Equals(target, StringComparison.OrdinalIgnoreCase)))
            {
                objective.Progress++;
                moved = true;
            }
            if (!moved || !quest.Objectives.All(o => o.IsComplete)) continue;
            quest.Status = QuestStatus.Completed;
            player.Gold += quest.RewardGold;
            player.Experience += quest.RewardExperience;
            GameEngine.PendingNotifications.Enqueue(Loc.Get("quest.completed", quest.Title, quest.RewardGold, quest.RewardExperience));
        }
    }
}
