namespace UsurperRemake.Data;

/// <summary>How a riddle went: answered or not, and after how many tries.</summary>
public sealed record RiddleResult(bool Solved, int Attempts);
