namespace UsurperRemake.Systems;

/// <summary>Game-wide settings and the small rules many places share.</summary>
public static class GameConfig
{
    /// <summary>Plain text for screen readers: no art, no colour codes, numbered menus.</summary>
    public static bool ScreenReaderMode { get; set; }

    /// <summary>Only English ships.</summary>
    public static string Language { get; set; } = "en";

    /// <summary>Potions heal at least 20% of MaxHP (PotionBonus).</summary>
    public static bool ScaledPotionsEnabled { get; set; } = true;

    /// <summary>The online server the client dials; the official host unless a start option sets it.</summary>
    public static string OnlineServerAddress { get; set; } = OfficialHostKeys.Host;
    public static int OnlineServerPort { get; set; } = OfficialHostKeys.Port;

    /// <summary>A yes: Y or YES, any case.</summary>
    public static bool IsAffirmative(string? answer)
        => answer?.Trim().ToUpperInvariant() is "Y" or "YES";

    public static string GetLocalizedRaceName(CharacterRace race) => Loc.Get($"race.{race.ToString().ToLowerInvariant()}");

    public static string GetLocalizedClassName(CharacterClass cls) => Loc.Get($"class.{cls.ToString().ToLowerInvariant()}");
}
