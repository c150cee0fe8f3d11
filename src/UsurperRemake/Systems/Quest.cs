namespace UsurperRemake.Systems;

/// <summary>A task a character has taken on, with its objectives and reward.</summary>
public class Quest
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public QuestStatus Status { get; set; }
    public List<QuestObjective> Objectives { get; set; } = new();
    public long RewardGold { get; set; }
    public long RewardExperience { get; set; }

    public string GetDisplayTitle() => Title;

    public string GetTargetDescription() => string.Join(", ", Objectives.Select(o => o.GetDisplayDescription()));
}
