namespace UsurperRemake.Systems;

/// <summary>A step an NPC affair reached in one attempt.</summary>
public enum AffairMilestone
{
    None,
}
