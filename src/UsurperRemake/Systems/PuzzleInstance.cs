namespace UsurperRemake.Systems;

/// <summary>A puzzle as generated for a room: what it shows, its hints and tries, and what solves it.</summary>
public class PuzzleInstance
{
    public PuzzleType Type { get; set; }
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public List<string> Hints { get; set; } = new();
    public int AttemptsRemaining { get; set; } = 3;
    /// <summary>Health lost on failure, in percent of MaxHP.</summary>
    public int FailureDamagePercent { get; set; } = 10;
    /// <summary>The answer: the lever or plate order, or the symbols to set or recall.</summary>
    public List<string> Solution { get; set; } = new();
    public List<string> AvailableChoices { get; set; } = new();
    public int TargetNumber { get; set; }
    public List<int> AvailableNumbers { get; set; } = new();
}
