namespace UsurperRemake.Systems;

/// <summary>A player of the shared world: account and character.</summary>
public sealed record PlayerSummary(string Username, string DisplayName, int Level);
