using System;
using System.Collections.Generic;

/// <summary>
/// Types of memories that characters can have
/// </summary>
public enum MemoryType
{
    Observation,    // What they saw
    Interaction,    // What they did
    Achievement,    // What they accomplished
    Loss,           // What they lost
    Fear,           // What scared them
    Joy,            // What made them happy
    Anger,          // What they were angry about
    Learning,       // What they discovered
    Social,         // Social interaction memory
    Combat,         // Combat-related memory
    Economic,       // Money/trade related memory
    Religious,      // Divine/spiritual memory
    Political,      // Political event memory
    Weather,        // Weather/environment memory
    Other,
    HeardGossip     // Heard talk about someone
}

/// <summary>
/// Represents a memory event that a character can remember
/// </summary>
public class MemoryEvent
{
    public MemoryType Type { get; set; }
    public DateTime Timestamp { get; set; }
    public string Description { get; set; } = "";
    public string InvolvedCharacter { get; set; } = ""; // Who was involved
    public string Location { get; set; } = ""; // Where it happened
    public float Importance { get; set; } = 0.5f; // How important this memory is (0.0-1.0)
    public float EmotionalImpact { get; set; } = 0.0f; // Positive/negative emotional impact
    public Dictionary<string, object> Details { get; set; } = new();
    
    /// <summary>
    /// Measured against the local clock, so a UTC Timestamp is off by the zone offset; a future
    /// Timestamp gives a negative age.
    /// </summary>
    public TimeSpan GetAge() => DateTime.Now - Timestamp;
    
    /// <summary>
    /// The bound is inclusive, and a negative age always counts as recent.
    /// </summary>
    public bool IsRecent(int hours = 24) => GetAge().TotalHours <= hours;
    
    public override string ToString()
    {
        // Age under 24 hours shows rounded hours, else rounded days, e.g. 40 hours is 1.67 days,
        // printed "2d ago". Each GetAge call rereads the clock.
        var age = GetAge().TotalHours < 24 ? $"{GetAge().TotalHours:F0}h ago" : $"{GetAge().TotalDays:F0}d ago";
        return $"[{age}] {Description} (Importance: {Importance:F2})";
    }
}
