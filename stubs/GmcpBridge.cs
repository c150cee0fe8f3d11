// Stand-in for the multi-user server's GMCP bridge to web clients, which this program does
// not contain. No web client is ever attached, so nothing is sent.
namespace UsurperRemake.Server;

public static class GmcpBridge
{
    public static bool IsWebClientActive { get; internal set; }

    public static void EmitWebClient(string package, object payload) { }

    public static void EmitVitalsIfChanged(Character player) { }
    public static void EmitStatusIfChanged(Character player) { }
    public static void EmitSkillsList(Character player) { }
    public static void EmitVitalsToFollower(Character follower) { }
}
