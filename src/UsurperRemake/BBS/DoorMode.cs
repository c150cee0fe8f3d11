namespace UsurperRemake.BBS;

/// <summary>
/// How this process was started: single player, or online mode where the server runs one
/// process for each player on a shared database (--online --user NAME).
/// </summary>
public static class DoorMode
{
    /// <summary>Online mode: saves and shared state live in one SQLite database.</summary>
    public static bool IsOnlineMode { get; set; }

    /// <summary>The account this online process plays for.</summary>
    public static string OnlineUsername { get; set; } = "";

    /// <summary>Door mode proper (a drop file from a BBS); this program starts none.</summary>
    public static bool IsInDoorMode => false;

    /// <summary>The multi-user server mode; this program contains no such server.</summary>
    public static bool IsMudServerMode => false;

    /// <summary>Set when the player's input has ended.</summary>
    public static bool IsDisconnected { get; set; }

    /// <summary>The player's name as the start knows it, or empty when it knows none.</summary>
    public static string GetPlayerName() => IsOnlineMode ? OnlineUsername : "";
}
