namespace UsurperRemake.Systems;

/// <summary>One thing a quest asks for, and how far along it is.</summary>
public class QuestObjective
{
    public QuestObjectiveType Type { get; set; }
    /// <summary>What it is about: a GameLocation name or an NPC's name.</summary>
    public string Target { get; set; } = "";
    public int Required { get; set; } = 1;
    public int Progress { get; set; }
    public bool IsComplete => Progress >= Required;
}
