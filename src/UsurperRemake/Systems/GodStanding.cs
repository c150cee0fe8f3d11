namespace UsurperRemake.Systems;

/// <summary>A god's standing for one week: its followers, less the disfavor its pledges cost it.</summary>
public sealed record GodStanding(string God, int Standing);
