namespace UsurperRemake.Systems;

/// <summary>The server's verdict on one login line, and what came in behind it.</summary>
internal sealed class OnlineAuthReply
{
    internal enum ReplyKind { None, Ok, Err, Unknown }

    public ReplyKind Kind { get; set; }
    /// <summary>Text after the OK line, for the game loop; null when nothing followed.</summary>
    public string? Leftover { get; set; }
    public string ErrText { get; set; } = "";
    /// <summary>The ERR line said the remembered token was refused.</summary>
    public bool TokenRefused { get; set; }
    /// <summary>Characters received, for the log.</summary>
    public int Length { get; set; }
}
