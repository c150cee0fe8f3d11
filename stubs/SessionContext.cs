// Stand-in for the multi-user server's per-connection session, which this program does not
// contain. There is never a session: Current is null and IsActive false, so the code's
// session-only branches are skipped.
namespace UsurperRemake.Server;

public class SessionContext
{
    public static SessionContext? Current => null;
    public static bool IsActive => false;

    public GameEngine? Engine { get; set; }
    public string Username { get; set; } = "";
    public string ConnectionType { get; set; } = "";
    public bool IsScreenReader { get; set; }
    public string Language { get; set; } = "en";
}
