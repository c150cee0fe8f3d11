namespace UsurperRemake.Systems;

/// <summary>A companion about to die, how, and why.</summary>
public sealed record CompanionDeathRisk(CompanionId? TriggeredCompanion, DeathType? TriggerType, string? TriggerReason);
