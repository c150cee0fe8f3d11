using UsurperRemake.Systems;

/// <summary>What an NPC is working towards.</summary>
public class NPCGoals
{
    public List<Goal> Goals { get; set; } = new();

    /// <summary>The active goal that matters most, or null.</summary>
    public Goal? GetPriorityGoal()
        => Goals.Where(g => g.Status == GoalStatus.Active).OrderByDescending(g => g.Priority).FirstOrDefault();
}
