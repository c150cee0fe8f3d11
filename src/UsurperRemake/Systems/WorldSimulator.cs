namespace UsurperRemake.Systems;

/// <summary>The town living on: each tick some townspeople go about their day somewhere else.</summary>
public class WorldSimulator
{
    public static WorldSimulator Instance { get; } = new();

    /// <summary>Chance in percent that a townsperson moves on in a tick.</summary>
    public const int MoveChance = 20;

    /// <summary>The places townspeople spend their days.</summary>
    public static readonly string[] TownPlaces = { "Main Street", "The Inn" };

    internal Random Random { get; set; } = new();

    public Task RunWorldSimulationTick()
    {
        foreach (var npc in NPCSpawnSystem.Instance.ActiveNPCs.Where(n => n.IsAlive && !n.IsDead && !n.IsSpecialNPC && !n.IsInConversation))
            if (Random.Next(100) < MoveChance)
                npc.CurrentLocation = TownPlaces[Random.Next(TownPlaces.Length)];
        return Task.CompletedTask;
    }

    public static List<string> GetSleepingNPCsAt(string place)
        => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
