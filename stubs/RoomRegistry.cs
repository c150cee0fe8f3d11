// Stand-in for the multi-user server's room registry, which this program does not contain.
// There is no registry (Instance is null) and no room shows other players.
namespace UsurperRemake.Server;

public class RoomRegistry
{
    public static RoomRegistry? Instance => null;

    public static bool ShowsCoPresence(GameLocation location) => false;

    public List<string> GetPlayerNamesAt(GameLocation location, string? exceptUsername) => new();
}
