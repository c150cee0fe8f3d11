namespace UsurperRemake.Systems;

/// <summary>The world boss all online players fight together.</summary>
public class WorldBossSystem
{
    public static WorldBossSystem Instance { get; } = new();

    public (bool Active, long HP) Snapshot => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public string? TownLine() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public Task ShowWorldBossUI(Character player, TerminalEmulator terminal) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
