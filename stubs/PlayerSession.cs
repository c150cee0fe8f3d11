// Stand-in for one connected player of the multi-user server, which this program does not
// contain. No session is ever created.
namespace UsurperRemake.Server;

public class PlayerSession
{
    public System.Collections.Concurrent.ConcurrentQueue<string> IncomingMessages { get; } = new();
    public SessionContext? Context { get; set; }

    public void EnqueueMessage(string message) => IncomingMessages.Enqueue(message);
}
