// Stand-in for the multi-user server's dungeon groups, which this program does not contain.
// There is no group system (Instance is null) and no player session to find, so a player
// always walks the dungeon alone with NPC teammates.
namespace UsurperRemake.Server;

public class GroupSystem
{
    public static GroupSystem? Instance => null;

    public DungeonGroup? GetGroupFor(string username) => null;

    public static PlayerSession? GetSession(string username) =>
        MudServer.Instance?.ActiveSessions.TryGetValue(username, out var session) == true ? session : null;

    /// <summary>Grouped players far below the highest level present earn less: 5% less a level past a gap of five, down to a quarter.</summary>
    public static float GetGroupXPMultiplier(int level, int highestLevel) =>
        Math.Max(0.25f, 1f - Math.Max(0, highestLevel - level - 5) * 0.05f);
}
