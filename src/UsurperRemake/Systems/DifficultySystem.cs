namespace UsurperRemake.Systems;

/// <summary>The chosen difficulty and how it is shown.</summary>
public static class DifficultySystem
{
    public static DifficultyMode CurrentDifficulty { get; set; } = DifficultyMode.Normal;

    /// <summary>Damage the monsters deal, in percent of the usual, by difficulty.</summary>
    public static int MonsterDamagePercent(DifficultyMode mode) => mode switch
    {
        DifficultyMode.Easy => 75,
        DifficultyMode.Hard => 125,
        DifficultyMode.Nightmare => 150,
        _ => 100,
    };

    /// <summary>Experience earned, in percent of the usual, by difficulty: harder foes teach more.</summary>
    public static long ApplyExperienceMultiplier(long xp) => xp * MonsterDamagePercent(CurrentDifficulty) / 100;

    public static string GetColor(DifficultyMode mode) => mode switch
    {
        DifficultyMode.Easy => "bright_green",
        DifficultyMode.Normal => "white",
        DifficultyMode.Hard => "yellow",
        _ => "bright_red",
    };

    public static string GetLocalizedName(DifficultyMode mode) => Loc.Get($"difficulty.{mode.ToString().ToLowerInvariant()}");

    public static string GetLocalizedDescription(DifficultyMode mode) => Loc.Get($"difficulty.{mode.ToString().ToLowerInvariant()}_desc");
}
