using UsurperRemake.Procedural;

namespace UsurperRemake.Systems;

/// <summary>Quest progress: the game reports what the player does, and objectives move on.</summary>
public static class QuestSystem
{
    public static void OnLocationVisited(Character player, GameLocation location)
        => Advance(player, QuestObjectiveType.VisitLocation, location.ToString());

    public static void OnNPCTalkedTo(Character player, string npcName)
        => Advance(player, QuestObjectiveType.TalkToNPC, npcName);

    public static void OnDungeonFloorReached(Character player, int floor)
        => Advance(player, QuestObjectiveType.ReachFloor, floor.ToString());

    public static void OnDungeonFloorCleared(Character player, int floor)
        => Advance(player, QuestObjectiveType.ClearFloor, floor.ToString());

    public static void OnMonsterKilled(Character player, Monster monster)
        => Advance(player, QuestObjectiveType.SlayTarget, monster.Name);

    public static List<Quest> GetActiveQuestsForPlayer(string playerName)
    {
        var player = GameEngine.Instance?.CurrentPlayer;
        return player != null && player.Name2 == playerName
            ? player.Quests.Where(q => q.Status == QuestStatus.Active).ToList() : new List<Quest>();
    }

    /// <summary>The active hunt whose target waits on this dungeon floor, if any.</summary>
    public static (Quest, QuestObjective)? FindPlacedTarget(Character player, int floor)
    {
        foreach (var quest in player.Quests.Where(q => q.Status == QuestStatus.Active))
            foreach (var objective in quest.Objectives.Where(o => o.Type == QuestObjectiveType.SlayTarget && o.Floor == floor && !o.IsComplete))
                return (quest, objective);
        return null;
    }

    /// <summary>The room a hunted target keeps to: the same one on every visit, never the entrance.</summary>
    public static string PlacedTargetRoomId(DungeonFloor floor, Quest quest)
    {
        var rooms = floor.Rooms.Where(r => r.Id != floor.EntranceRoomId && !r.IsBossRoom).ToList();
        if (rooms.Count == 0) return floor.EntranceRoomId;
        return rooms[quest.Id.Sum(c => c) % rooms.Count].Id;
    }

    public static string PlacedTargetName(QuestObjective objective) => objective.Target;

    public static Monster CreatePlacedTargetMonster(Quest quest, QuestObjective objective, Random random)
    {
        var monster = MonsterGenerator.GenerateMonster(objective.Floor, false, true, random);
        monster.Name = objective.Target;
        monster.IsProperName = true;
        return monster;
    }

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
        int pick = Math.Abs(HashCode.Combine(giver.ID, DailySystemManager.Instance.CurrentDay));
        // Once the player has been below, every other giver asks for a hunt on a floor they have reached.
        if (player.Statistics.DeepestDungeonLevel > 0 && pick % 2 == 1)
        {
            int floor = 1 + pick / 2 % player.Statistics.DeepestDungeonLevel;
            string prey = MonsterGenerator.GenerateMonster(floor, false, true, new Random(pick)).Name;
            string targetName = Loc.Get("quest.hunt_target", prey, giver.Name2);
            return new Quest
            {
                Id = id, Title = Loc.Get("quest.hunt_title", targetName, floor), RewardGold = 50 + floor * 25, RewardExperience = 50 + floor * 40,
                Objectives = { new QuestObjective { Type = QuestObjectiveType.SlayTarget, Target = targetName, Floor = floor } },
            };
        }
        var target = others[pick % others.Count];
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
                objective.CurrentProgress++;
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
