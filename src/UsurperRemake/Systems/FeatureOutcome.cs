namespace UsurperRemake.Systems;

/// <summary>What examining a room feature brought: gold, experience, lore, harm or insight.</summary>
public class FeatureOutcome
{
    public long GoldGained { get; set; }
    public long ExperienceGained { get; set; }
    public bool LoreDiscovered { get; set; }
    public long DamageTaken { get; set; }
    public bool OceanInsightGained { get; set; }
}
