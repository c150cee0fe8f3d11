using System.Threading.Tasks;

namespace UsurperRemake;

/// <summary>
/// Pauses that let a player read a message. They wait only in an interactive console:
/// with redirected input or under test there is nobody to read, so they return at once.
/// </summary>
public static class Pacing
{
    /// <summary>Set when input is redirected or a terminal over a script is made.</summary>
    internal static bool Skip = Console.IsInputRedirected;

    public static Task Wait(int ms) => Skip || ms <= 0 ? Task.CompletedTask : Task.Delay(ms);
}
