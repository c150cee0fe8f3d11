namespace UsurperRemake.Utils;

/// <summary>Colour escape codes for text built in advance, such as party broadcasts.</summary>
public static class AnsiColors
{
    public const string Reset = "\x1b[0m";
    public const string BrightRed = "\x1b[91m";
    public const string BrightYellow = "\x1b[93m";
}
