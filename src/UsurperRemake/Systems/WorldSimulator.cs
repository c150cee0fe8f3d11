namespace UsurperRemake.Systems;

/// <summary>
/// The town living on. Each tick townspeople go about their day somewhere else, grow closer
/// to those they spend it with, pass on what they have heard of the player, marry, now and
/// then die (to come back some days on), and set themselves goals about the player; the news
/// records the rest.
/// </summary>
public class WorldSimulator
{
    public static WorldSimulator Instance { get; } = new();

    public const int MoveChance = 20;
    public const int BondChance = 20;
    public const int GossipChance = 20;
    public const int MarriageChance = 10;
    /// <summary>Chance, in tenths of a percent, that a townsperson dies in a tick.</summary>
    public const int DeathChancePerMille = 2;
    /// <summary>Game days until a townsperson the world's tick took is back in town.</summary>
    public const int ReturnDays = 3;
    /// <summary>How fond two townspeople must be of each other to marry.</summary>
    public const int MarriageBond = 60;

    /// <summary>The places townspeople spend their days.</summary>
    public static readonly string[] TownPlaces = { "Main Street", "The Inn" };

    internal Random Random { get; set; } = new();

    public Task RunWorldSimulationTick()
    {
        var player = GameEngine.Instance.CurrentPlayer;
        // No one takes the place of the dead, so those the tick took come back; the murdered do not.
        foreach (var npc in NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.IsDead && n.DiedOnDay > 0
            && DailySystemManager.Instance.CurrentDay - n.DiedOnDay >= ReturnDays))
        {
            npc.IsDead = false;
            npc.DiedOnDay = 0;
            npc.HP = npc.MaxHP;
        }
        var town = NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.IsAlive && !n.IsDead && !n.IsSpecialNPC && !n.IsInConversation).ToList();
        foreach (var npc in town.Where(_ => Random.Next(100) < MoveChance))
            npc.CurrentLocation = TownPlaces[Random.Next(TownPlaces.Length)];
        foreach (var group in town.GroupBy(n => n.CurrentLocation))
        {
            var here = group.ToList();
            for (int i = 0; i < here.Count; i++)
                for (int j = i + 1; j < here.Count; j++)
                    Meet(here[i], here[j], player);
        }
        foreach (var npc in town.Where(_ => Random.Next(1000) < DeathChancePerMille).ToList())
            Die(npc, player);
        if (player != null)
            foreach (var npc in town.Where(n => !n.IsDead)) SetGoalAbout(npc, player);
        return Task.CompletedTask;
    }

    /// <summary>Two townspeople in the same place: a bond grows, gossip passes, and the fondest marry.</summary>
    private void Meet(NPC a, NPC b, Character? player)
    {
        if (Random.Next(100) < BondChance)
        {
            RelationshipSystem.UpdateRelationship(a, b, 1, 1, silent: true);
            RelationshipSystem.UpdateRelationship(b, a, 1, 1, silent: true);
        }
        if (player != null && Random.Next(100) < GossipChance)
        {
            PassGossip(a, b, player.Name2);
            PassGossip(b, a, player.Name2);
        }
        if (!a.IsMarried && !b.IsMarried && RelationshipSystem.GetRelationshipStatus(a, b) >= MarriageBond
            && RelationshipSystem.GetRelationshipStatus(b, a) >= MarriageBond && Random.Next(100) < MarriageChance)
        {
            a.SpouseName = b.Name2;
            b.SpouseName = a.Name2;
            NPCMarriageRegistry.Instance.RegisterMarriage(a.ID, b.ID, a.Name2, b.Name2);
            NewsSystem.Instance.Newsy(Loc.Get("world.married", a.Name2, b.Name2));
        }
    }

    /// <summary>What one has seen or heard of the player reaches the other, a little weaker.</summary>
    private static void PassGossip(NPC teller, NPC listener, string playerName)
    {
        var strongest = teller.Brain.Memory.GetMemoriesAboutCharacter(playerName).OrderByDescending(m => Math.Abs(m.EmotionalImpact)).FirstOrDefault();
        if (strongest == null || Math.Abs(strongest.EmotionalImpact) < 0.3f
            || listener.Brain.Memory.GetMemoriesAboutCharacter(playerName).Any(m => m.Type == MemoryType.HeardGossip)) return;
        listener.Brain.Memory.Remember(new MemoryEvent
        {
            Type = MemoryType.HeardGossip, Timestamp = DateTime.Now, InvolvedCharacter = playerName, Location = listener.CurrentLocation,
            Description = $"{teller.Name2}: {strongest.Description}", EmotionalImpact = strongest.EmotionalImpact * 0.8f, Importance = strongest.Importance,
        });
    }

    /// <summary>
    /// A townsperson dies, for a while: the marriage ends, the news tells it, and a friend of the
    /// player's leaves last words; in <see cref="ReturnDays"/> days they are back.
    /// </summary>
    public void Die(NPC npc, Character? player)
    {
        npc.IsDead = true;
        npc.DiedOnDay = DailySystemManager.Instance.CurrentDay;
        npc.HP = 0;
        if (npc.IsMarried)
        {
            if (NPCSpawnSystem.Instance.GetNPCByName(npc.SpouseName) is { } spouse) spouse.SpouseName = "";
            npc.SpouseName = "";
            NPCMarriageRegistry.Instance.EndMarriage(npc.ID);
        }
        NewsSystem.Instance.Newsy(Loc.Get("world.died", npc.Name2));
        if (player != null && RelationshipSystem.GetRelationshipStatus(npc, player) >= 30)
        {
            if (!NPCPetitionSystem.DyingMessages.TryGetValue(npc.Name2, out var words))
                NPCPetitionSystem.DyingMessages[npc.Name2] = words = new();
            words.Add((player.Name2, Loc.Get("world.last_words")));
        }
    }

    /// <summary>A townsperson who has come to hate the player means to fight them; one who likes them seeks their friendship.</summary>
    private static void SetGoalAbout(NPC npc, Character player)
    {
        float impression = npc.Brain.Memory.GetCharacterImpression(player.Name2);
        npc.Brain.Goals.Goals.RemoveAll(g => g.TargetCharacter == player.Name2);
        if (impression <= -0.5f)
            npc.Brain.Goals.Goals.Add(new Goal { Name = "Revenge", Type = GoalType.Combat, TargetCharacter = player.Name2, Priority = -impression });
        else if (impression >= 0.5f)
            npc.Brain.Goals.Goals.Add(new Goal { Name = "Befriend", Type = GoalType.Social, TargetCharacter = player.Name2, Priority = impression });
    }

    public static List<string> GetSleepingNPCsAt(string place)
    {
        // Only at night; a sleeper's place is named short ("inn"), a townsperson's in full ("The Inn").
        if (DailySystemManager.TimePeriod(DailySystemManager.Instance.MinuteOfDay) != "night") return new();
        return NPCSpawnSystem.Instance.ActiveNPCs
            .Where(n => n.IsAlive && !n.IsDead && !n.IsSpecialNPC
                && (n.CurrentLocation.Equals(place, StringComparison.OrdinalIgnoreCase) || n.CurrentLocation.Equals("The " + place, StringComparison.OrdinalIgnoreCase)))
            .Select(n => n.Name2).ToList();
    }
}
