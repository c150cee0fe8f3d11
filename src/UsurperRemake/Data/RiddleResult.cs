namespace UsurperRemake.Data;

/// <summary>How a riddle went.</summary>
public sealed record RiddleResult(bool Solved, int Attempts);
