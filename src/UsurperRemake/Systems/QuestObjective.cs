namespace UsurperRemake.Systems;

/// <summary>One thing a quest asks for, and how far along it is.</summary>
public class QuestObjective
{
    public QuestObjectiveType Type { get; set; }
    /// <summary>What it is about: a GameLocation name, an NPC's name, a floor number or a hunted target's name.</summary>
    public string Target { get; set; } = "";
    /// <summary>The dungeon floor a hunted target waits on.</summary>
    public int Floor { get; set; }
    public int RequiredProgress { get; set; } = 1;
    public int CurrentProgress { get; set; }
    public bool IsComplete => CurrentProgress >= RequiredProgress;

    public string GetDisplayDescription() => Loc.Get($"quests.kind_{Type.ToString().ToLowerInvariant()}", Target, Floor);
}
