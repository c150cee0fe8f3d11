// Stand-in for the multi-user server's chat, which this program does not contain. It takes
// no command and holds no hints; online chat between processes is OnlineChatSystem.
namespace UsurperRemake.Server;

public static class MudChatSystem
{
    public static Task<bool> TryProcessCommand(string input, TerminalEmulator terminal) => Task.FromResult(false);

    public static string? TakeRedrawHint(string username) => null;
}
