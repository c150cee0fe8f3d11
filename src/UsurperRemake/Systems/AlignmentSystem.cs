/*
 * Keeps chivalry and darkness as two separate totals that never go below zero, and reads tiers
 * from them. Alignment comes from their difference, dread from darkness alone, and renown from
 * chivalry alone.
 */
namespace UsurperRemake.Systems;

/// <summary>Good and evil: chivalry against darkness, and the fear or renown they bring.</summary>
public class AlignmentSystem
{
    public enum AlignmentType { Holy, Good, Neutral, Dark, Evil }

    public static AlignmentSystem Instance { get; } = new();

    /// <summary>
    /// Chivalry 1500 with darkness 400 gives a difference of 1100, which is Holy; any difference
    /// from -199 to 199 is Neutral.
    /// </summary>
    public AlignmentType GetAlignment(Character c) => (c.Chivalry - c.Darkness) switch
    {
        >= 1000 => AlignmentType.Holy,
        >= 200 => AlignmentType.Good,
        <= -1000 => AlignmentType.Evil,
        <= -200 => AlignmentType.Dark,
        _ => AlignmentType.Neutral,
    };

    /// <summary>Adds chivalry for a good deed or darkness for a dark one.</summary>
    public void ChangeAlignment(Character c, int amount, bool good, string reason)
    {
        // The amount is added as given, so a negative amount lowers the total, but never below
        // zero.
        if (good) c.Chivalry = Math.Max(0, c.Chivalry + amount);
        else c.Darkness = Math.Max(0, c.Darkness + amount);
        // The format prints the amount's sign: +50, -50 or 0.
        DebugLogger.Instance.LogInfo("ALIGNMENT", $"{c.DisplayName}: {(good ? "chivalry" : "darkness")} {amount:+#;-#;0} ({reason})");
    }

    /// <summary>
    /// Darkness 1500 is Feared; anything under 300 carries no dread.
    /// </summary>
    public DreadTier GetDreadTier(Character c) => c.Darkness switch
    {
        >= 2000 => DreadTier.Dreaded,
        >= 1000 => DreadTier.Feared,
        >= 300 => DreadTier.Unsettling,
        _ => DreadTier.None,
    };

    public RenownTier GetRenownTier(Character c) => c.Chivalry switch
    {
        >= 2000 => RenownTier.Celebrated,
        >= 1000 => RenownTier.Respected,
        >= 300 => RenownTier.Known,
        _ => RenownTier.None,
    };
}
