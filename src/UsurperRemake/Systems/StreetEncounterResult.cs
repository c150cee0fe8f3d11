namespace UsurperRemake.Systems;

/// <summary>Whether an encounter happened on arrival.</summary>
public sealed record StreetEncounterResult(bool EncounterOccurred);
