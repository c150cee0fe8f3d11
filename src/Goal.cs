using UsurperRemake.Systems;

/// <summary>Something an NPC is working towards, perhaps about another character.</summary>
public class Goal
{
    public string Name { get; set; } = "";
    public GoalType Type { get; set; }
    public string TargetCharacter { get; set; } = "";
    public float Priority { get; set; }
    public GoalStatus Status { get; set; }
}
