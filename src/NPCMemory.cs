using System;
using System.Collections.Generic;
using System.Linq;
using UsurperRemake.Systems;

/// <summary>What an NPC remembers of events and the people in them.</summary>
public class NPCMemory
{
    public const int MaxMemories = 50;
    public List<MemoryEvent> Memories { get; set; } = new();

    /// <summary>Keeps a memory; the least important go first when memory is full.</summary>
    public void Remember(MemoryEvent memory)
    {
        Memories.Add(memory);
        if (Memories.Count > MaxMemories)
            Memories.Remove(Memories.OrderBy(m => m.Importance).ThenBy(m => m.Timestamp).First());
    }

    /// <summary>The feeling about a character, -1 to 1: the mean emotional impact of what is remembered of them.</summary>
    public float GetCharacterImpression(string name)
    {
        var about = GetMemoriesAboutCharacter(name).ToList();
        return about.Count == 0 ? 0f : Math.Clamp(about.Average(m => m.EmotionalImpact), -1f, 1f);
    }

    public IEnumerable<MemoryEvent> GetMemoriesAboutCharacter(string name)
        => Memories.Where(m => m.InvolvedCharacter.Equals(name, StringComparison.OrdinalIgnoreCase));
}
