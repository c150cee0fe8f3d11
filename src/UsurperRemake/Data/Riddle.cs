namespace UsurperRemake.Data;

/// <summary>A riddle: its text key, the answers accepted, and how hard it is.</summary>
public sealed record Riddle(string Id, int Difficulty, string[] Answers);
