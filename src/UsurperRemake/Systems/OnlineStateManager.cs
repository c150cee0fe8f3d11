namespace UsurperRemake.Systems;

/// <summary>Online mode's shared presence and state.</summary>
public class OnlineStateManager
{
    public static OnlineStateManager Instance { get; } = new();

    /// <summary>Running only in online mode, once started.</summary>
    public static bool IsActive { get; private set; }

    public string OnlineKey => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public void UpdateLocation(string location) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public Task<List<OnlinePlayerInfo>> GetOnlinePlayers() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public Task SaveAllSharedState() => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public void AddNews(string text, string category) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
