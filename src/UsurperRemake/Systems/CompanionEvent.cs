namespace UsurperRemake.Systems;

/// <summary>Something that happened between the player and a companion ("recruited", "gift", ...).</summary>
public sealed record CompanionEvent(DateTime Timestamp, string Kind, string Detail);
