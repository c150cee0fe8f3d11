/// <summary>What an NPC wants and what it remembers.</summary>
public class NPCBrain
{
    public NPCGoals Goals { get; set; } = new();
    public NPCMemory Memory { get; set; } = new();
}
