// Stand-in for the multi-user server, which this program does not contain. It never runs:
// Instance is null and there is no broadcast, so the code's server-only branches are skipped.
using System.Collections.Concurrent;

namespace UsurperRemake.Server;

public class MudServer
{
    public static MudServer? Instance => null;
    public static string? ActiveBroadcast => null;

    public ConcurrentDictionary<string, PlayerSession> ActiveSessions { get; } = new();

    public void SendToPlayerLocalized(string username, Func<string, string> message) { }
}
