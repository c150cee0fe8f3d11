namespace UsurperRemake.Systems;

/// <summary>Chat between online players.</summary>
public class OnlineChatSystem
{
    public static OnlineChatSystem Instance { get; } = new();

    /// <summary>Running only in online mode, once started.</summary>
    public static bool IsActive { get; private set; }

    public Task<bool> TryProcessCommand(string input, TerminalEmulator terminal) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
    public void DisplayPendingMessages(TerminalEmulator terminal) => throw new NotImplementedException("Online mode: a shared database, bounties, auctions, sleepers, mail, trade, chat, the world boss and account email");
}
