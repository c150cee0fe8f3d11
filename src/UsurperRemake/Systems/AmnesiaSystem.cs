namespace UsurperRemake.Systems;

/// <summary>The player's lost memories, and those recovered so far.</summary>
public class AmnesiaSystem
{
    public static AmnesiaSystem Instance { get; set; } = new();

    public HashSet<MemoryFragment> RecoveredMemories { get; set; } = new();

    public bool RecoverMemory(MemoryFragment memory) => RecoveredMemories.Add(memory);
}
