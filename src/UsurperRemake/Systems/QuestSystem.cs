namespace UsurperRemake.Systems;

/// <summary>Quest progress: the game reports what the player does, and objectives move on.</summary>
public static class QuestSystem
{
    public static void OnLocationVisited(Character player, GameLocation location)
        => Advance(player, QuestObjectiveType.VisitLocation, location.ToString());

    public static void OnNPCTalkedTo(Character player, string npcName)
        => Advance(player, QuestObjectiveType.TalkToNPC, npcName);

    /// <summary>
    /// An errand a townsperson offers: carry word to another townsperson, paid by the giver's
    /// level. One errand per giver at a time; null when there is no one to carry word to.
    /// </summary>
    public static Quest? OfferErrand(Character player, NPC giver)
    {
        string id = "errand_" + giver.ID;
        if (player.Quests.Any(q => q.Id == id && q.Status == QuestStatus.Active)) return null;
        var others = NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n != giver && n.IsAlive && !n.IsDead && !n.IsSpecialNPC).ToList();
        if (others.Count == 0) return null;
        var target = others[Math.Abs(HashCode.Combine(giver.ID, DailySystemManager.Instance.CurrentDay)) % others.Count];
        return new Quest
        {
            Id = id, Title = Loc.Get("quest.errand_title", giver.Name2, target.Name2), RewardGold = 20 + giver.Level * 10, RewardExperience = 25 + giver.Level * 15,
            Objectives = { new QuestObjective { Type = QuestObjectiveType.TalkToNPC, Target = target.Name2 } },
        };
    }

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
